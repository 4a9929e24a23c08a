/*
 * Hosts a report viewer that renders an embedded report definition from two data sources supplied
 * by the caller. The constructor stores the resource name and both sources, then subscribes to the
 * viewer's Load event. Report_Load attaches the sources, sets the embedded resource and refreshes
 * the viewer. A flag limits this to one run, so a repeated Load only logs a warning. Exceptions in
 * either step are logged, not rethrown.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using WorkingHours.Services;

namespace WorkingHours.Views
{
    /// <summary>
    /// Interaction logic for DataGridReportWindow.xaml
    /// </summary>
    public partial class DataGridReportWindow : Window
    {
        private LoggerService log = new LoggerService(log4net.LogManager.GetLogger("DataGridReportWindow"));

        /// <summary>
        /// Both data source initializers are replaced by the constructor arguments before anything
        /// reads them.
        /// </summary>
        private Microsoft.Reporting.WinForms.ReportDataSource reportHeadersDataSource = new Microsoft.Reporting.WinForms.ReportDataSource();
        private Microsoft.Reporting.WinForms.ReportDataSource reportItemsDataSource = new Microsoft.Reporting.WinForms.ReportDataSource();

        /// <summary>
        /// Set only after a first load succeeds; it keeps the two data sources from being added to
        /// LocalReport.DataSources again when the viewer raises Load a second time.
        /// </summary>
        private bool isReportLoaded;
        private string reportResourceFullName;
        public object items;

        public DataGridReportWindow(string reportResourceFullName, Microsoft.Reporting.WinForms.ReportDataSource reportHeadersDataSource, Microsoft.Reporting.WinForms.ReportDataSource reportItemsDataSource)
        {
            try
            {
                this.reportResourceFullName = reportResourceFullName;
                this.reportHeadersDataSource = reportHeadersDataSource;
                this.reportItemsDataSource = reportItemsDataSource;

                InitializeComponent();

                // The handler is hooked after InitializeComponent because Report_rv is created
                // there. If the constructor throws before this line, the report never loads and
                // the error is only logged.
                Report_rv.Load += Report_Load;
                log.Info("DataGridReportWindow", UserService.username, null, "Success");
            }
            catch (Exception ex)
            {
                log.Error("DataGridReportWindow", UserService.username, null, "", ex);
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            { 
                log.Info("Window_Loaded", UserService.username, null, "Success");
            }
            catch (Exception ex)
            {
                log.Error("Window_Loaded", UserService.username, null, "", ex);
            }
        }

        private void Report_Load(object sender, EventArgs e)
        {
            try
            {
                if (isReportLoaded == false)
                {
                    // The sources and the embedded resource must all be set before RefreshReport,
                    // which renders with whatever is configured at that moment.
                    Report_rv.LocalReport.DataSources.Add(reportHeadersDataSource);
                    Report_rv.LocalReport.DataSources.Add(reportItemsDataSource);
                    Report_rv.LocalReport.ReportEmbeddedResource = reportResourceFullName;
                    Report_rv.RefreshReport();
                    // Set last, so a failure in an earlier step leaves the flag false and a later
                    // Load tries again.
                    isReportLoaded = true;
                    log.Info("Report_Load", UserService.username, null, "Success");
                }
                else
                {
                    log.Warn("Report_Load", UserService.username, null, "Report already loaded");
                }
            }
            catch (Exception ex)
            {
                log.Error("Report_Load", UserService.username, null, "", ex);
            }
        }
    }
}
