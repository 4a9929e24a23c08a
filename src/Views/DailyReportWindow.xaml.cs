/*
 * Builds a daily attendance report. Each employed person is marked present or absent for a chosen
 * date, depending on whether they have a non-removed regular-entrance event that day, and the list
 * can be saved as CSV. The constructor sets the date and hooks the viewer's Load event.
 * Window_Loaded checks the user's claim and fills the two filter lists, each with an "all" entry
 * of Id 0. Report_Load registers the two named data sources and the embedded RDLC once. The Show
 * button then edits and replaces their contents in place, and the export handlers read whatever
 * item list is currently bound.
 */
using Microsoft.Reporting.WinForms;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using WorkingHours.Models;
using WorkingHours.Resources;
using WorkingHours.Services;
using WorkingHours.ViewModels;

namespace WorkingHours.Views
{
    /// <summary>
    /// Interaction logic for DailyReportWindow.xaml
    /// </summary>
    public partial class DailyReportWindow : Window
    {
        private readonly LoggerService log = new LoggerService(log4net.LogManager.GetLogger("DailyReportWindow"));
        /// <summary>
        /// One context serves every query the window makes, across all clicks, and is disposed only
        /// when the window closes.
        /// </summary>
        private DAL.WorkingHoursDBContext db = new DAL.WorkingHoursDBContext();
        /// <summary>
        /// Guards Report_Load so the data sources and report definition are registered with the
        /// viewer only on its first Load.
        /// </summary>
        private bool isReportLoaded;
        /// <summary>
        /// This same instance stays registered with the viewer, so later refreshes only swap its
        /// Value and the exports read the rows last shown.
        /// </summary>
        private ReportDataSource reportItemsDataSource = new ReportDataSource();
        /// <summary>
        /// Created in Report_Load. ShowButton_Click casts it and edits its first element, so before
        /// the first Load it is null and the click ends in the catch block.
        /// </summary>
        private ReportDataSource reportHeaderDataSource;

        public DailyReportWindow()
        {
            try
            {
                InitializeComponent();
                Closed += (sender, e) => db.Dispose();
                // Set before the viewer loads, because Report_Load reads SelectedDate.Value for
                // the header date.
                Date_dp.SelectedDate = DateTime.Now;
                Report_rv.Load += Report_Load;
                log.Info(nameof(DailyReportWindow), UserService.username, $"Selected date:{Date_dp.SelectedDate}", customisedMessage: "Success");
            }
            catch (Exception ex)
            {
                log.Error(nameof(DailyReportWindow), UserService.username, $"Selected date:{Date_dp.SelectedDate}", "", ex);
            }
          
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Without the DailyReport claim the window closes and returns before any filter
                // data is queried.
                if (!UserService.Claims.Contains(UserClaimType.DailyReport))
                {
                    Close();
                    log.Warn(nameof(Window_Loaded), UserService.username, customisedMessage: "Unauthorized");
                    return;
                }

                // AsEnumerable moves the projection into memory so the "Name Surname,
                // PersonalNumber" text is built client-side. The list is then sorted by that text.
                var employees = db.Employees.Where(em => em.Employed).AsEnumerable().Select(em => new SelectListItem<int, string>(em.Id , em.Name + " " + em.Surname + ", " + em.PersonalNumber))
               .OrderBy(em => em.FullNameAndPersonalNumber).ToList();
                // Id 0 is the "all employees" choice; GetItems treats employeeId 0 as no employee
                // filter.
                employees.Insert(0, new SelectListItem<int, string>(0, Reports.DailyReport_Filter_AllEmployees));
                Employee_sl.ItemsSource = employees;
                Employee_sl.SelectedIndex = 0;

                // As with employees, the Id 0 entry stands for "all business units" and means no
                // unit filter in GetItems.
                var businessUnits = new List<BusinessUnit>
                {
                    new BusinessUnit(){Id = 0, Name = Reports.DailyReport_Filter_AllBusinessUnits }
                };
                businessUnits.AddRange(db.BusinessUnits.ToList());
                BusinessUnit_sl.ItemsSource = businessUnits;
                BusinessUnit_sl.SelectedIndex = 0;

                log.Info(nameof(Window_Loaded), UserService.username, customisedMessage: "Success");
            }
            catch (Exception ex)
            {
                log.Error(nameof(Window_Loaded), UserService.username, "", "", ex);
            }
        }

        private void ShowButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ((List<DailyReportHeaderViewModel>)reportHeaderDataSource.Value)[0].Date = (Date_dp.SelectedDate ?? DateTime.Today).ToLongDateString();
                // The header row is changed on the list object the data source already holds, so
                // RefreshReport shows the new date. Both filters are applied only here; the first
                // load passes the defaults of 0.
                reportItemsDataSource.Value = GetItems(Date_dp.SelectedDate ?? DateTime.Today, Working_cb.IsChecked ?? false, NotWorking_cb.IsChecked ?? false, (int)Employee_sl.SelectedValue, (int)BusinessUnit_sl.SelectedValue);
                Report_rv.RefreshReport();
                log.Info(nameof(ShowButton_Click), UserService.username, $"Date:{Date_dp.SelectedDate ?? DateTime.Today};Working:{Working_cb.IsChecked ?? false};NotWorking:{NotWorking_cb.IsChecked ?? false};EmployeeId:{Employee_sl.SelectedValue};BusinessUnitId:{BusinessUnit_sl.SelectedValue}", customisedMessage: "Success");
            }
            catch (Exception ex)
            {

                log.Error(nameof(ShowButton_Click), UserService.username, $"Date:{Date_dp.SelectedDate ?? DateTime.Today};Working:{Working_cb.IsChecked ?? false};NotWorking:{NotWorking_cb.IsChecked ?? false};EmployeeId:{Employee_sl.SelectedValue};BusinessUnitId:{BusinessUnit_sl.SelectedValue}", "", ex);
            }
        }

        private void Report_Load(object sender, EventArgs e)
        {
            try
            {
                if (!isReportLoaded)
                {
                    reportHeaderDataSource = new ReportDataSource
                    {
                        Name = "DailyReportDataset",
                        Value = new List<DailyReportHeaderViewModel>() {
                        new DailyReportHeaderViewModel() {
                            // SelectedDate was set in the constructor.
                            Date = Date_dp.SelectedDate.Value.ToLongDateString(),
                            TableHeaderFullName = Reports.DailyReport_TableHeader_FullName,
                            TableHeaderPersonalNumber = Reports.DailyReport_TableHeader_PersonalNumber,
                            TableHeaderWorking = Reports.DailyReport_TableHeader_HasEntered
                        }
                    }
                    };

                    // These names must match the dataset names defined in the RDLC, or the report
                    // finds no data.
                    reportItemsDataSource.Name = "DailyReportItemDataset";
                    // The first load applies the date and the two check boxes but no employee or
                    // business-unit filter.
                    reportItemsDataSource.Value = GetItems(Date_dp.SelectedDate ?? DateTime.Today, Working_cb.IsChecked ?? false, NotWorking_cb.IsChecked ?? false);

                    Report_rv.LocalReport.DataSources.Add(reportHeaderDataSource);
                    Report_rv.LocalReport.DataSources.Add(reportItemsDataSource);
                    Report_rv.LocalReport.ReportEmbeddedResource = "WorkingHours.Reports.DailyReport.rdlc";

                    Report_rv.RefreshReport();

                    isReportLoaded = true;
                    log.Info(nameof(Report_Load), UserService.username, customisedMessage: "Success");
                }
                else
                {
                    log.Warn(nameof(Report_Load), UserService.username, customisedMessage: "Report already loaded");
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
                StringBuilder sb = new StringBuilder();
                // Exports exactly the rows last produced by GetItems, not a new query for the
                // current filter controls.
                var data = (List<DailyReportItemViewModel>)reportItemsDataSource.Value;
                DateTime date = Date_dp.SelectedDate ?? DateTime.Today;

                foreach (var item in data)
                {
                    // Each field is wrapped in quotes, and quotes inside a name or status are
                    // doubled. For example, the name A "B" C becomes "A ""B"" C". The personal
                    // number is written as is.
                    string newLine = $"\"{item.FullName.Replace("\"", "\"\"")}\",\"{item.PersonalNumber}\",\"{item.Working.Replace("\"", "\"\"")}\"";
                    sb.AppendLine(newLine);
                }

                SaveFileDialog saveFileDialog = new SaveFileDialog();
                // The suggested name ends with the short date. DefaultExt adds .csv when the user
                // types a name without an extension.
                saveFileDialog.FileName = "Daily report - " + date.ToShortDateString();
                saveFileDialog.DefaultExt = ".csv";

                string filename;

                // ShowDialog returns a nullable bool. Cancel or close gives false, which shows the
                // save error, logs it and writes no file.
                if (saveFileDialog.ShowDialog() == true)
                    filename = saveFileDialog.FileName;
                else
                {
                    _ = MessageBox.Show(Reports.DailyReport_Save_Error);
                    log.Error(nameof(ExportToCSV_Click), UserService.username, customisedMessage: "Result is false");
                    return;
                }

                // WriteAllText creates the file or overwrites an existing one.
                System.IO.File.WriteAllText(filename, sb.ToString());
                log.Info(nameof(ExportToCSV_Click), UserService.username, customisedMessage: "Success");
            }
            catch (Exception ex)
            {
                log.Error(nameof(ExportToCSV_Click), UserService.username, null, "", ex);
                _ = MessageBox.Show(Reports.DailyReport_Save_Error);
            }           
        }

        private void ExportToCSVwithDate_Click(object sender, EventArgs e)
        {
            try
            {
                StringBuilder sb = new StringBuilder();
                var data = (List<DailyReportItemViewModel>)reportItemsDataSource.Value;
                DateTime date = Date_dp.SelectedDate ?? DateTime.Today;

                // The only difference from ExportToCSV is this first line holding the short date
                // above the rows.
                sb.AppendLine(date.ToShortDateString());
                foreach (var item in data)
                {
                    string newLine = $"\"{item.FullName.Replace("\"", "\"\"")}\",\"{item.PersonalNumber}\",\"{item.Working.Replace("\"", "\"\"")}\"";
                    sb.AppendLine(newLine);
                }

                SaveFileDialog saveFileDialog = new SaveFileDialog();
                saveFileDialog.FileName = "Daily report - " + date.ToShortDateString();
                saveFileDialog.DefaultExt = ".csv";

                string filename;

                if (saveFileDialog.ShowDialog() == true)
                    filename = saveFileDialog.FileName;
                else
                {
                    _ = MessageBox.Show(Reports.DailyReport_Save_Error);
                    log.Error(nameof(ExportToCSVwithDate_Click), UserService.username, customisedMessage: "Result is false");
                    return;
                }

                System.IO.File.WriteAllText(filename, sb.ToString());
                log.Info(nameof(ExportToCSVwithDate_Click), UserService.username, customisedMessage: "Success");
            }
            catch (Exception ex)
            {
                log.Error(nameof(ExportToCSVwithDate_Click), UserService.username, null, "", ex);
                _ = MessageBox.Show(Reports.DailyReport_Save_Error);
            }  
        }

        /// <summary>
        /// Returns one row per matching employed person, sorted by name then surname, each tagged
        /// present or absent. With both flags false, it returns an empty list without touching the
        /// database. An employeeId or businessUnitId of 0 adds no filter, and non-zero values
        /// narrow the query together. For example, working=true and notWorking=false lists only the
        /// people who entered that day.
        /// </summary>
        private List<DailyReportItemViewModel> GetItems(DateTime selectedDate, bool working, bool notWorking, int employeeId = 0, int businessUnitId = 0)
        {
            try
            {
                var items = new List<DailyReportItemViewModel>();

                if (!working && !notWorking)
                    return items;

                // The filters only compose the query; it runs once at ToList in the foreach below.
                var employees = db.Employees.Where(em => em.Employed);

                if (employeeId != 0)
                    employees = employees.Where(em => em.Id == employeeId);

                if (businessUnitId != 0)
                    employees = employees.Where(em => em.BusinessUnitId == businessUnitId);

                foreach (var employee in employees.OrderBy(em => em.Name).ThenBy(em => em.Surname).ToList())
                {
                    bool isPresent = CheckDatePresence(employee, selectedDate);
                    
                    // An employee who matches neither flag, such as an absent one when only
                    // working is set, produces no row.
                    if(working && isPresent)
                    {
                        items.Add(new DailyReportItemViewModel()
                        {
                            FullName = employee.FullName,
                            PersonalNumber = employee.PersonalNumber,
                            Working = Reports.DailyReport_IsPresent
                        });
                    }
                    else if (notWorking && !isPresent)
                    {
                        items.Add(new DailyReportItemViewModel()
                        {
                            FullName = employee.FullName,
                            PersonalNumber = employee.PersonalNumber,
                            Working = Reports.DailyReport_IsAbsent
                        });
                    }
                }
                log.Info(nameof(GetItems), UserService.username, $"Date:{selectedDate};Working:{working};NotWorking:{notWorking};EmployeeId:{employeeId};BusinessUnitId:{businessUnitId}", customisedMessage:"Success");
                return items;
            }
            catch (Exception ex)
            {
                log.Error(nameof(GetItems), UserService.username, $"Date:{selectedDate};Working:{working};NotWorking:{notWorking};EmployeeId:{employeeId};BusinessUnitId:{businessUnitId}", "", ex);
                // Rethrown so the caller's catch also logs and the bound item data is left
                // unchanged.
                throw ex;
            }
        }

        private bool CheckDatePresence(Employee employee, DateTime selectedDate)
        {
            try
            {
                // Only the calendar day is compared, so the time of day is ignored. An entrance at
                // 23:50 on the previous day does not count, and removed events or other event
                // types never make someone present.
                bool result = employee.Events.Any(ev => !ev.Removed && ev.Created.Date == selectedDate.Date && ev.Type == EventType.RegularEntrance);
                // Written once per employee checked, so one report produces as many debug entries
                // as employees listed.
                log.Debug(nameof(CheckDatePresence), UserService.username, $"EmployeeId:{employee.Id};EmployeeData:{employee.FullNameAndPersonalNumber};Date:{selectedDate}", customisedMessage: "Success");
                return result;
            }
            catch (Exception ex)
            {
                log.Error(nameof(CheckDatePresence), UserService.username, $"EmployeeId:{employee.Id};EmployeeData:{employee.FullNameAndPersonalNumber};Date:{selectedDate}", "", ex);
                throw ex;
            }
        }
    }
}
