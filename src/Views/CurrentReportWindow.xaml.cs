/*
 * Shows a report of which currently employed staff are present or absent, using a local RDLC
 * report in a report viewer. When the window loads, it checks the CurrentReport claim and fills
 * the employee and business unit filters, each headed by an Id 0 "all" entry. The viewer's first
 * Load registers a header data source and a shared items data source. The Show button refills that
 * shared source through GetItems, and CSV export reads from it. GetItems judges each employee's
 * presence from their latest non-removed regular entrance and exit, through CheckCurrentPresence.
 * One database context serves the whole window and is disposed when the window closes.
 */
using log4net;
using Microsoft.Reporting.WinForms;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using WorkingHours.DAL;
using WorkingHours.Models;
using WorkingHours.Resources;
using WorkingHours.Services;
using WorkingHours.ValueConverters;
using WorkingHours.ViewModels;

namespace WorkingHours.Views
{
    /// <summary>
    /// Interaction logic for CurrentReportWindow.xaml
    /// </summary>
    public partial class CurrentReportWindow : Window
    {
        private readonly LoggerService log = new LoggerService(LogManager.GetLogger("CurrentReportWindow"));
        /// <summary>
        /// Set after the first successful Report_Load, so that a repeated viewer Load does not add
        /// the data sources a second time. A repeated Load only logs a warning.
        /// </summary>
        private bool isReportLoaded;
        /// <summary>
        /// Shared by the filter lists and every GetItems call for as long as the window is open, so
        /// queries made after Closed would hit a disposed context.
        /// </summary>
        private readonly WorkingHoursDBContext db = new WorkingHoursDBContext();

        /// <summary>
        /// This same instance is registered with the viewer in Report_Load and reassigned in
        /// ShowButton_Click. Replacing its Value and refreshing therefore updates the report
        /// without re-registering it. ExportToCSV_Click reads its Value back.
        /// </summary>
        private readonly ReportDataSource reportItemsDataSource = new ReportDataSource();


        public CurrentReportWindow()
        {
            try
            {
                InitializeComponent();
                // Ties the context's lifetime to the window.
                Closed += (sender, e) => db.Dispose();
                // Report data sources are set up only when the viewer raises Load, not in the
                // constructor.
                Report_rv.Load += Report_Load;
                log.Info(nameof(CurrentReportWindow), UserService.username);
            }
            catch (Exception ex)
            {
                log.Error(nameof(CurrentReportWindow), UserService.username, null, "", ex);
            }
        }
        #region Handlers
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Without the claim the window closes at once, and the return skips filling the
                // filter lists.
                if (!UserService.Claims.Contains(Services.UserClaimType.CurrentReport))
                {
                    Close();
                    log.Warn(nameof(Window_Loaded), UserService.username, null, "Unauthorized");
                    return;
                }
                var employees = db.Employees.Where(em => em.Employed);
                var employeesAsPairs = employees.Select(em => new { em.Id, FullNameAndPersonalNumber = em.Name + " " + em.Surname + ", " + em.PersonalNumber }).OrderBy(em => em.FullNameAndPersonalNumber).ToList();
                // Id 0 is a sentinel that GetItems treats as "no employee filter". It goes first,
                // after the real entries have been sorted by their display text.
                employeesAsPairs.Insert(0, new { Id = 0, FullNameAndPersonalNumber = Reports.CurrentReport_Filter_AllEmployees });
                Employee_sl.ItemsSource = employeesAsPairs;
                Employee_sl.SelectedIndex = 0;
                // The business unit placeholder also uses Id 0, meaning "no business unit filter".
                // Real units follow in database order.
                var businessUnits = new List<BusinessUnit> { new BusinessUnit { Id = 0, Name = Reports.CurrentReport_Filter_AllBusinessUnits } };
                businessUnits.AddRange(db.BusinessUnits.ToList());
                BusinessUnit_sl.ItemsSource = businessUnits;
                BusinessUnit_sl.SelectedIndex = 0;
                log.Info(nameof(Window_Loaded), UserService.username);
            }
            catch (Exception ex)
            {
                log.Error(nameof(Window_Loaded), UserService.username, null, "", ex);
            }
        }
        private void ShowButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // An unchecked or indeterminate checkbox counts as false. With both unchecked,
                // GetItems returns an empty list and the report shows no rows.
                reportItemsDataSource.Value =
                    GetItems(Present_cb.IsChecked.GetValueOrDefault(), Absent_cb.IsChecked.GetValueOrDefault(), (int)Employee_sl.SelectedValue, (int)BusinessUnit_sl.SelectedValue);
                // The data source object itself is unchanged, so the viewer only picks up the new
                // Value after a refresh.
                Report_rv.RefreshReport();
                log.Info(nameof(ShowButton_Click), UserService.username,
                    $"Present:{ Present_cb.IsChecked};Absent:{ Absent_cb.IsChecked};EmployeeId:{ (int)Employee_sl.SelectedValue};BusinessUnitId:{ (int)BusinessUnit_sl.SelectedValue}");
            }
            catch (Exception ex)
            {
                // The values are logged here without the int cast, so a selection that made the
                // cast throw can still be written to the log.
                log.Error(nameof(ShowButton_Click), UserService.username,
                    $"Present:{ Present_cb.IsChecked};Absent:{ Absent_cb.IsChecked};EmployeeId:{ Employee_sl.SelectedValue};BusinessUnitId:{ BusinessUnit_sl.SelectedValue}",
                    "", ex);
            }
        }
        private void Report_Load(object sender, EventArgs e)
        {
            try
            {
                if (!isReportLoaded)
                {
                    // The dataset names must match those declared in the embedded RDLC. The header
                    // source is a single row carrying the localized column captions.
                    var reportHeaderdataSource = new ReportDataSource()
                    {
                        Name = "CurrentReportDataset",
                        Value = new List<CurrentReportHeaderViewModel>{
                        new CurrentReportHeaderViewModel()
                        {
                            TableHeaderFullName = Reports.CurrentReport_TableHeader_FullName,
                            TableHeaderPersonalNumber = Reports.CurrentReport_TableHeader_PersonalNumber,
                            TableHeaderPresence = Reports.CurrentReport_TableHeader_Present,
                            TableHeaderLastEvent = Reports.CurrentReport_TableHeader_lastEvent
                        }
                    }
                    };
                    reportItemsDataSource.Name = "CurrentReportItemDataset";
                    // The first load ignores the combo box selections and uses the default 0 ids,
                    // so it shows all employees and units for the checked presence states.
                    reportItemsDataSource.Value = GetItems(Present_cb.IsChecked.GetValueOrDefault(), Absent_cb.IsChecked.GetValueOrDefault());
                    Report_rv.LocalReport.DataSources.Add(reportHeaderdataSource);
                    Report_rv.LocalReport.DataSources.Add(reportItemsDataSource);
                    // The report definition is read from an assembly resource.
                    Report_rv.LocalReport.ReportEmbeddedResource = "WorkingHours.Reports.CurrentReport.rdlc";
                    Report_rv.RefreshReport();
                    isReportLoaded = true;
                    log.Info(nameof(Report_Load), UserService.username);
                }
                else
                {
                    log.Warn(nameof(Report_Load), UserService.username, null, "Report already loaded");
                }
            }
            catch (Exception ex)
            {
                log.Error(nameof(Report_Load), UserService.username, null, "", ex);
            }
        }
        private void ExportToCSV_Click(object sender, EventArgs e)
        {
            try
            {
                var str = new StringBuilder();
                // The cast assumes Value holds the list built by GetItems. Anything else throws,
                // and the catch below shows the save error.
                foreach (CurrentReportItemViewModel vm in (List<CurrentReportItemViewModel>)reportItemsDataSource.Value)
                {
                    // Each field is wrapped in quotes, with embedded quotes doubled, e.g. Ann "Jo"
                    // Lee becomes "Ann ""Jo"" Lee". PersonalNumber is not escaped. LastEvent is
                    // not exported, and no header row is written.
                    var newLine = $"\"{vm.FullName.Replace("\"", "\"\"")}\",\"{vm.PersonalNumber}\",\"{vm.Presence.Replace("\"", "\"\"")}\"";
                    str.AppendLine(newLine);
                }
                string pathToSaveReport;
                var sFD = new Microsoft.Win32.SaveFileDialog
                {
                    FileName = "Current report",
                    DefaultExt = ".csv",
                };
                // ShowDialog returns bool?, so both false and null count as cancel, which shows
                // the save error and logs it.
                if (sFD.ShowDialog() == true)
                    pathToSaveReport = sFD.FileName;
                else
                {
                    MessageBox.Show(Reports.CurrentReport_Save_Error);
                    log.Error(nameof(ExportToCSV_Click), UserService.username, null, "Result is false", null);
                    return;
                }
                // Overwrites any existing file at the chosen path.
                File.WriteAllText(pathToSaveReport, str.ToString());

                log.Info(nameof(ExportToCSV_Click), UserService.username);
            }
            catch (Exception ex)
            {
                log.Error(nameof(ExportToCSV_Click), UserService.username, null, "", ex);
                _ = MessageBox.Show(Reports.CurrentReport_Save_Error);
            }
        }
        #endregion
        #region Methods
        /// <summary>
        /// Not trust the value of property of Event.IsPresent since it can be outdated
        /// </summary>
        private List<CurrentReportItemViewModel> GetItems(bool present, bool absent, int employeeId = 0, int businessUnitId = 0)
        {
            try
            {
                // Builds one row per matching employee, computing presence from event history
                // rather than any stored flag.
                var output = new List<CurrentReportItemViewModel>();
                // Returns early without touching the database when neither state is requested.
                if (!present && !absent)
                    return output;
                var employees = db.Employees.Where(em => em.Employed);
                // Both filters combine with AND. An employee outside the chosen business unit
                // yields an empty list.
                if (employeeId != 0)
                    employees = employees.Where(em => em.Id == employeeId);
                if (businessUnitId != 0)
                    employees = employees.Where(em => em.BusinessUnitId == businessUnitId);
                // Sorted by Name then Surname, which differs from the combo box order, sorted by
                // the combined text.
                var filteredEmployees = employees.OrderBy(em => em.Name).ThenBy(em => em.Surname).ToList();
                foreach (var employee in filteredEmployees)
                {
                    // Latest non-removed entrance and exit by Created. Either is null when the
                    // employee has no such event.
                    var regularEntrance = employee.Events.Where(ev => !ev.Removed && ev.Type == EventType.RegularEntrance)
                        .OrderByDescending(ev => ev.Created).FirstOrDefault();
                    var regularExit = employee.Events.Where(ev => !ev.Removed && ev.Type == EventType.RegularExit)
                        .OrderByDescending(ev => ev.Created).FirstOrDefault();
                    var isPresent = CheckCurrentPresence(regularEntrance, regularExit);
                    // The most recent non-removed event of any type, shown as "type: short date
                    // and time" in the current culture.
                    var lastEvent = employee.Events.Where(ev => !ev.Removed).OrderByDescending(ev => ev.Created)
                        .Select(ev => new { ev.Type, ev.Created }).FirstOrDefault();
                    // An employee lands in at most one branch. Those whose state was not requested
                    // are skipped.
                    if (present && isPresent)
                    {
                        if (lastEvent != null)
                            output.Add(new CurrentReportItemViewModel { FullName = employee.FullName, PersonalNumber = employee.PersonalNumber, Presence = Reports.CurrentReport_IsPresent, LastEvent = $"{EventTypeToStringConverter.ConvertFromCode(lastEvent.Type)}: {lastEvent.Created.ToString("g")}" });
                        else
                            output.Add(new CurrentReportItemViewModel { FullName = employee.FullName, PersonalNumber = employee.PersonalNumber, Presence = Reports.CurrentReport_IsPresent });
                    }
                    else if (absent && !isPresent)
                    {
                        if (lastEvent != null)
                            output.Add(new CurrentReportItemViewModel { FullName = employee.FullName, PersonalNumber = employee.PersonalNumber, Presence = Reports.CurrentReport_IsAbsent, LastEvent = $"{EventTypeToStringConverter.ConvertFromCode(lastEvent.Type)}: {lastEvent.Created.ToString("g")}" });
                        else
                            output.Add(new CurrentReportItemViewModel { FullName = employee.FullName, PersonalNumber = employee.PersonalNumber, Presence = Reports.CurrentReport_IsAbsent });
                    }
                }
                log.Info(nameof(GetItems), UserService.username,
                    $"Present:{present};Absent:{absent};EmployeeId:{employeeId};BusinessUnitId:{businessUnitId}");
                return output;
            }
            catch (Exception ex)
            {
                log.Error(nameof(GetItems), UserService.username,
                    $"Present:{present};Absent:{absent};EmployeeId:{employeeId};BusinessUnitId:{businessUnitId}",
                    "", ex);
                // Logged here and then rethrown, so the calling handler's catch logs it again.
                throw ex;
            }
        }
        private bool CheckCurrentPresence(Event regularEntrance, Event regularExit)
        {
            try
            {
                // An employee is present only when they have an entrance with no exit, or their
                // latest entrance is later than their latest exit, and either their schedule is
                // Flexible or fewer than ClosingHours hours have passed since that entrance. For
                // example, with ClosingHours 9 and an entrance at 08:00, they are present at 16:30
                // (8.5 h) and absent at 17:30 (9.5 h).
                var result = false;
                if (regularEntrance != null)
                {
                    // An entrance with the same Created time as the exit gives CompareTo 0, so the
                    // result stays false. The entrance's WorkingSchedule is dereferenced, so a
                    // missing schedule throws into the catch.
                    if (regularExit == null)
                        result = regularEntrance.WorkingSchedule.Type == Services.WorkingHourType.Flexible ||
                    DateTime.Now.Subtract(regularEntrance.Created).TotalHours < regularEntrance.WorkingSchedule.ClosingHours;
                    else if (regularEntrance.Created.CompareTo(regularExit.Created) > 0)
                        result = regularEntrance.WorkingSchedule.Type == Services.WorkingHourType.Flexible ||
                        DateTime.Now.Subtract(regularEntrance.Created).TotalHours < regularEntrance.WorkingSchedule.ClosingHours;
                }

                // Traces the inputs and the verdict for each employee at debug level.
                log.Debug(nameof(CheckCurrentPresence), UserService.username,
                    $"Entrance:{regularEntrance?.ToString()};Exit:{regularExit?.ToString()}:Result:{result}");
                return result;
            }
            catch (Exception ex)
            {
                log.Error(nameof(CheckCurrentPresence), UserService.username,
                    $"EntranceId:{regularEntrance?.Id};EntranceCreated:{regularEntrance?.Created};ExitId:{regularExit?.Id};ExitCreated:{regularExit?.Created}",
                    "", ex);
                throw ex;
            }
        }
        #endregion
    }
}
