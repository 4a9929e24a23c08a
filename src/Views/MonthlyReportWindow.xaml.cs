/*
 * Builds a WPF window that shows a monthly attendance report in a ReportViewer, driven by filter
 * choices the user makes. The constructor creates the filter model for the current month, along
 * with the lookup lists. Report_Load registers the datasets and the subreport handler once.
 * ShowButton_Click re-queries the matching employees into the shared employees list, replaces the
 * dataset values and refreshes. For each subreport, SetSubDataSource supplies either the month's
 * employee rows or one employee's 31 day rows. GetEmployeeMonthData builds those rows by pairing
 * each day's entrance and exit events and subtracting private absences and extra breaks through
 * CalculateTotal.
 */
using Microsoft.Reporting.WinForms;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using WorkingHours.DAL;
using WorkingHours.Models;
using WorkingHours.Services;
using WorkingHours.ViewModels;

namespace WorkingHours.Views
{
    public partial class MonthlyReportWindow : Window
    {
        /// <summary>
        /// Guards Report_Load so that a repeated Load event does not add the data sources or the
        /// SubreportProcessing handler a second time; it is set only after every step of the first
        /// load has succeeded.
        /// </summary>
        private bool isReportLoaded;

        private readonly LoggerService log = new LoggerService(log4net.LogManager.GetLogger(nameof(MonthlyReportWindow)));

        /// <summary>
        /// Created in the constructor and bound to the filter controls; the other handlers
        /// dereference it with "!", so they rely on the constructor having reached the assignment.
        /// </summary>
        private MonthlyReportFiltersViewModel? filters;
        /// <summary>
        /// Employee rows shared between handlers: ShowButton_Click fills the list, and
        /// SetSubDataSource hands the same list to every month subreport, so each month lists the
        /// same employees.
        /// </summary>
        private List<MonthlySubreportItemViewModel>? employees;
        /// <summary>
        /// Both data source objects are added to LocalReport.DataSources once, in Report_Load;
        /// later refreshes only replace their Value, so the report keeps reading from these same
        /// instances.
        /// </summary>
        private ReportDataSource reportDataSource = new ReportDataSource();
        private ReportDataSource reportItemsDataSource = new ReportDataSource();

        /// <summary>
        /// Abbreviated day names from the default thread culture, indexed by DayOfWeek with Sunday
        /// as 0; GetEmployeeMonthData appends them to the day number, giving "5Mon" for a Monday
        /// the 5th in an English culture.
        /// </summary>
        private static string[] weekDayNames = System.Globalization.CultureInfo.DefaultThreadCurrentCulture.DateTimeFormat.AbbreviatedDayNames!;

        public MonthlyReportWindow()
        {
            try
            {
                InitializeComponent();
                // Without the monthly report licence, the window is closed and a warning is
                // logged.
                if (!AppLicenceService.hasMonthlyReport)
                {
                    Close();
                    log.Warn(nameof(MonthlyReportWindow), UserService.username, null, "License does not include");
                }

                using (var context = new WorkingHoursDBContext())
                {
                    // The default range covers the whole current month: From is day 1 and To is
                    // the last day, so a 30-day month gives days 1 to 30.
                    DateTime now = DateTime.Now;
                    filters = new MonthlyReportFiltersViewModel
                    {
                        From = new DateTime(now.Year, now.Month, 1),
                        To = new DateTime(now.Year, now.Month, DateTime.DaysInMonth(now.Year, now.Month)),
                        WorkPositions = context.WorkPositions.ToList(),
                        BusinessUnits = context.BusinessUnits.ToList(),
                        Employees = context.Employees.OrderBy(em => em.Name).ThenBy(em => em.Surname).ToList(),
                        Unemployed = false
                    };

                    // Each lookup list gets an entry with Id 0 at the top to stand for "all";
                    // ShowButton_Click skips a filter whose selected id is 0. The employee entry's
                    // PersonalNumber is the count of real employees, because Count is read before
                    // Insert runs.
                    filters.BusinessUnits.Insert(0, new BusinessUnit { Id = 0, Name = WorkingHours.Resources.Reports.MonthlyReport_Filter_AllBusinessUnits });
                    filters.WorkPositions.Insert(0, new WorkPosition { Id = 0, Name = WorkingHours.Resources.Reports.MonthlyReport_Filter_AllWorkPositions });
                    filters.Employees.Insert(0, new Employee { Id = 0, Name = WorkingHours.Resources.Reports.MonthlyReport_Filter_AllEmployees, PersonalNumber = filters.Employees.Count});
                    // Subscribed here so that Report_Load runs when the viewer loads, and can read
                    // the filters created above.
                    Report_rv.Load += Report_Load;
                }
                log.Info(nameof(MonthlyReportWindow), UserService.username, $"Filters:{filters}", "Success");
            }
            catch (Exception ex)
            {
                log.Error(nameof(MonthlyReportWindow), UserService.username, $"Filters:{filters}", exception: ex);
                Close();
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // A user without the MonthlyReport claim gets the window closed before any filter
                // is bound.
                if (!UserService.Claims.Contains(UserClaimType.MonthlyReport)) 
                {
                    Close();
                    log.Warn(nameof(Window_Loaded), UserService.username, null, "Unauthorized");
                    return;
                }   
                // Both pickers start on the filter's months in Year mode, so a click picks a whole
                // month; the labels show the chosen dates, and the DataContext binds the remaining
                // filter controls to the model.
                FromInfo_lb.Content = From_mp.DisplayDate = filters!.From;
                ToInfo_lb.Content = To_mp.DisplayDate = filters.To;
                From_mp.DisplayMode = To_mp.DisplayMode = CalendarMode.Year;
                Filters_gr.DataContext = filters;
                log.Info(nameof(MonthlyReportWindow), UserService.username, $"Filters:{filters}", "Success");
            }
            catch (Exception ex)
            {
                log.Error(nameof(CumulativeReportWindow), UserService.username, $"Filters:{filters}", exception: ex);
            }
        }

        private void ShowButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A To date earlier than From produces an information dialog and stops here; no
                // query runs.
                if(filters!.To < filters.From)
                {
                    InformationWindow.Show(new InformationViewModel
                    {
                        Title = WorkingHours.Resources.Reports.MonthlyReport_Modal_ToBeforeFrom_Title,
                        Content = WorkingHours.Resources.Reports.MonthlyReport_Modal_ToBeforeFrom_Content,
                        Confirm = WorkingHours.Resources.Reports.MonthlyReport_Modal_ToBeforeFrom_Btn,
                    });
                    log.Warn(nameof(ShowButton_Click), UserService.username, $"Filters:{filters}", "To before from");
                    return;
                }

                if (filters.IsValid)
                {
                    using (var context = new WorkingHoursDBContext())
                    {
                        // The Employed flag must equal the inverse of Unemployed, so the default
                        // (false) lists only employed staff and true lists only staff who are not
                        // employed; the id filters are added only when their selection is not the
                        // Id 0 "all" entry.
                        var query = context.Employees.Where(em => em.Employed == !filters.Unemployed);
                        if (filters.EmployeeId != 0)
                        {
                            query = query.Where(em => em.Id == filters.EmployeeId);
                        }
                        if (filters.BusinessUnitId != 0)
                        {
                            query = query.Where(em => em.BusinessUnitId == filters.BusinessUnitId);
                        }
                        if (filters.WorkPositionId != 0)
                        {
                            query = query.Where(em => em.WorkPositionId == filters.WorkPositionId);
                        }

                        // Each row holds "Name Surname" and is sorted by that full name;
                        // SetSubDataSource reads this list for every month subreport.
                        employees = query.Select(em => new MonthlySubreportItemViewModel
                        {
                            EmployeeId = em.Id,
                            EmployeeFullName = em.Name + " " + em.Surname,
                            EmployeePersonalNumber = em.PersonalNumber,
                        }).OrderBy(em => em.EmployeeFullName).ToList();


                        // The header dataset is rebuilt from the localized resource strings, with
                        // the same content Report_Load uses.
                        reportDataSource.Value = new List<MonthlyReportViewModel>
                        {
                            new MonthlyReportViewModel
                            {
                                TableHeaderInfo = WorkingHours.Resources.Reports.Monthly_TableHeader_Info,
                                TableHeaderEntrance = WorkingHours.Resources.Reports.Monthly_TableHeader_Entrance,
                                TableHeaderExit = WorkingHours.Resources.Reports.Monthly_TableHeader_Exit,
                                TableHeaderDayTotal = WorkingHours.Resources.Reports.Monthly_TableHeader_DayTotal,
                                TableHeaderTotal = WorkingHours.Resources.Reports.Monthly_TableHeader_Total,
                            }
                        };
                        // One item per month in the range; RefreshReport then makes the engine
                        // raise SubreportProcessing again for each month and employee.
                        reportItemsDataSource.Value = GetMonthsBetween(filters.From, filters.To);
                        Report_rv.RefreshReport();
                    }
                    log.Info(nameof(ShowButton_Click), UserService.username, $"Filters:{filters}", "Success");
                }
                else
                {
                    // An invalid model is only logged; the report keeps showing its previous data.
                    log.Error(nameof(ShowButton_Click), UserService.username, $"Filters:{filters}", "Not valid model");
                }
            }
            catch (Exception ex)
            {
                log.Error(nameof(ShowButton_Click), UserService.username, $"Filters:{filters}", exception: ex);
            }
        }

        private void Report_Load(object? sender, EventArgs e)
        {
            try
            {
                if (!isReportLoaded)
                {
                    // An empty list makes the first rendering show months with no employee rows
                    // and no title.
                    employees = new List<MonthlySubreportItemViewModel>();

                    // The dataset names must match those in the embedded report definition, or the
                    // report cannot bind them.
                    reportDataSource.Name = "MonthlyReportDataset";
                    reportDataSource.Value = new List<MonthlyReportViewModel>
                    {
                        new MonthlyReportViewModel
                        {
                            TableHeaderInfo = WorkingHours.Resources.Reports.Monthly_TableHeader_Info,
                            TableHeaderEntrance = WorkingHours.Resources.Reports.Monthly_TableHeader_Entrance,
                            TableHeaderExit = WorkingHours.Resources.Reports.Monthly_TableHeader_Exit,
                            TableHeaderDayTotal = WorkingHours.Resources.Reports.Monthly_TableHeader_DayTotal,
                            TableHeaderTotal = WorkingHours.Resources.Reports.Monthly_TableHeader_Total,
                        }
                    };
                    Report_rv.LocalReport.DataSources.Add(reportDataSource);
                    
                    reportItemsDataSource.Name = "MonthlyReportItemDataset";
                    // The first rendering uses the default range from the constructor, which is
                    // the current month.
                    reportItemsDataSource.Value = GetMonthsBetween(filters!.From, filters.To);
                    Report_rv.LocalReport.DataSources.Add(reportItemsDataSource);
                    
                    // The report is loaded from an embedded resource, and the subreport handler is
                    // attached before the refresh, so subreports receive data on the first render.
                    Report_rv.LocalReport.ReportEmbeddedResource = "WorkingHours.Reports.MonthlyReport.rdlc";
                    Report_rv.LocalReport.SubreportProcessing += SetSubDataSource;
                    Report_rv.RefreshReport();
                    isReportLoaded = true;
                    log.Info(nameof(Report_Load), UserService.username, $"Filters:{filters}", "Success");
                }
            }
            catch (Exception ex)
            {
                log.Error(nameof(Report_Load), UserService.username, $"Filters:{filters}", exception: ex);
            }
        }

        /// <summary>
        /// Called by the report engine for each subreport instance it renders. Every subreport must
        /// pass From and To parameters; a missing one makes First throw, and the error is logged.
        /// Subreport names not listed in the switch get no data sources.
        /// </summary>
        public void SetSubDataSource(object? sender, SubreportProcessingEventArgs e)
        {
            try
            {
                DateTime from = DateTime.Parse(e.Parameters.First(p => p.Name == "From").Values.First());
                DateTime to = DateTime.Parse(e.Parameters.First(p => p.Name == "To").Values.First());

                // The thread culture is set to the application defaults here; the dates above are
                // already parsed, and ToShortDateString below formats the title in this culture.
                System.Threading.Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.DefaultThreadCurrentCulture!;
                System.Threading.Thread.CurrentThread.CurrentUICulture = System.Globalization.CultureInfo.DefaultThreadCurrentUICulture!;

                switch (e.ReportPath)
                {
                    case "MonthlySubreport":
                        ReportDataSource subReportDataSource = new ReportDataSource();
                        ReportDataSource itemsSubReportDataSource = new ReportDataSource();

                        subReportDataSource.Name = "MonthlySubreportDataset";
                        var mToShow = new MonthlySubreportViewModel();
                        // The title and MonthYear are filled only when there are employees;
                        // otherwise an empty model is shown. MonthYear has no leading zero, so
                        // March gives "3/" followed by the year.
                        if (employees!.Any())
                        {
                            mToShow.Title = WorkingHours.Resources.Reports.Monthly_TableHeader_Month_Part1 + from.ToShortDateString() + WorkingHours.Resources.Reports.Monthly_TableHeader_Month_Part2 + to.ToShortDateString();
                            mToShow.MonthYear = from.Month.ToString() + '/' + from.Year.ToString();
                        }
                        subReportDataSource.Value = new List<MonthlySubreportViewModel>
                        {
                            mToShow   
                        };
                        e.DataSources.Add(subReportDataSource);

                        itemsSubReportDataSource.Name = "MonthlySubreportItemDataset";
                        itemsSubReportDataSource.Value = employees;
                        e.DataSources.Add(itemsSubReportDataSource);
                        break;
                    case "MonthlyEmployeeSubreport":
                        // The employee id is read from the first parameter, not by name, so it
                        // must be the first parameter the employee subreport passes.
                        int employeeId = int.Parse(e.Parameters.First().Values.First()!);

                        ReportDataSource itemSubReportDataSource = new ReportDataSource();
                            
                        itemSubReportDataSource.Name = "MonthlyEmployeeSubreportDataset";

                        // The day rows and the month total come from one call; the subreport
                        // receives a single item that wraps both.
                        List<MonthlyEmployeeSubreportDayViewModel> employeeDays = GetEmployeeMonthData(employeeId, from, to, out TimeSpan monthTotal);
                        itemSubReportDataSource.Value = new List<MonthlyEmployeeSubreportItemViewModel>
                        {
                            new MonthlyEmployeeSubreportItemViewModel(employeeDays, monthTotal)
                        };
                        e.DataSources.Add(itemSubReportDataSource);
                        break;
                }
                log.Info(nameof(SetSubDataSource), UserService.username, $"From:{from};To:{to}", "Success");
            }
            catch (Exception ex)
            {
                log.Error(nameof(SetSubDataSource), UserService.username, $"Subreport:{e.ReportPath}", exception: ex);
            }
        }

        /// <summary>
        /// Typing a personal number selects the matching employee. Empty text becomes 0, and when
        /// no employee matches, FirstOrDefault returns id 0, which selects the "all employees"
        /// entry.
        /// </summary>
        private void PersonalNumber_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                string textInput = ((TextBox)sender).Text;
                int personalNumber = !string.IsNullOrEmpty(textInput) ? int.Parse(textInput) : 0;

                using (var context = new WorkingHoursDBContext())
                {
                    Employee_sl.SelectedValue = context.Employees.Where(em => em.PersonalNumber == personalNumber).Select(em => em.Id).FirstOrDefault();   
                }
            }
            catch(Exception ex)
            {
                log.Error(nameof(CumulativeReportWindow), UserService.username, null, exception: ex);
            }
        }

        /// <summary>
        /// Builds the text as it would look after the keystroke (the selection removed, the typed
        /// text inserted at the caret) and cancels the input when it fails IsNumber; typing "a"
        /// after "12" tests "12a" and is blocked.
        /// </summary>
        private void Number_tb_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            e.Handled = !IsNumber(textBox!.Text.Remove(textBox.SelectionStart, textBox.SelectionLength).Insert(textBox.SelectionStart, e.Text), textBox.Tag.ToString()!);
        }

        /// <summary>
        /// Same check as for typing, applied to pasted text; a paste that contains no string is
        /// always cancelled.
        /// </summary>
        private void Number_tb_Pasting(object sender, DataObjectPastingEventArgs e)
        {
            TextBox? textBox = sender as TextBox;
            if (e.DataObject.GetDataPresent(typeof(string)))
            {
                string text = (string)e.DataObject.GetData(typeof(string));
                if (!IsNumber(textBox!.Text.Remove(textBox.SelectionStart, textBox.SelectionLength).Insert(textBox.SelectionStart, text), textBox.Tag.ToString()!)) 
                { 
                    e.CancelCommand(); 
                }
            }
            else 
            { 
                e.CancelCommand(); 
            }
        }

        /// <summary>
        /// The regex finds any run of non-digits, so a plain field accepts only digits, and an
        /// empty string passes. The "personal" tag also requires a value from 1 to 99999: "00042"
        /// passes as 42, while "0", "100000" and "" fail.
        /// </summary>
        private static bool IsNumber(string text, string tag)
        {
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(@"[^0-9]+");
            if (tag == "personal")
            {
                return !regex.IsMatch(text) && int.TryParse(text, out int number) && number > 0 && number < 100000;
            }
            return !regex.IsMatch(text);
        }

        /// <summary>
        /// Clicking a month in the Year-mode calendar switches it to Month mode and raises this
        /// event. The handler stores day 1 of the displayed month as From and returns to Year mode;
        /// the event raised by that switch finds Year mode and does nothing.
        /// </summary>
        private void From_mp_DisplayModeChanged(object sender, RoutedEventArgs e)
        {
            try
            {
                if (From_mp.DisplayMode != CalendarMode.Year)
                {
                    FromInfo_lb.Content = filters!.From = new DateTime(From_mp.DisplayDate.Year, From_mp.DisplayDate.Month, 1);
                    From_mp.DisplayMode = CalendarMode.Year;
                }
            }
            catch(Exception ex)
            {
                log.Error(nameof(CumulativeReportWindow), UserService.username, null, exception: ex);
            }
        }

         /// <summary>
         /// Resets the displayed date to the chosen From, so browsing to other years without
         /// picking a month does not leave the picker on a date that was not chosen.
         /// </summary>
         private void From_mp_MouseLeave(object sender, RoutedEventArgs e)
        {
            From_mp.DisplayDate = filters!.From;
        }

         private void To_mp_DisplayModeChanged(object sender, RoutedEventArgs e)
         {
            try
            {
                if (To_mp.DisplayMode != CalendarMode.Year)
                {
                    // To becomes the last day of the chosen month, e.g. 29 for February in a leap
                    // year and 31 for January.
                    ToInfo_lb.Content = filters!.To = new DateTime(To_mp.DisplayDate.Year, To_mp.DisplayDate.Month, DateTime.DaysInMonth(To_mp.DisplayDate.Year, To_mp.DisplayDate.Month));
                    To_mp.DisplayMode = CalendarMode.Year;
                }
            }
            catch (Exception ex)
            {
                log.Error(nameof(CumulativeReportWindow), UserService.username, null, exception: ex);
            }
        }

        private void To_mp_MouseLeave(object sender, RoutedEventArgs e)
        {
            To_mp.DisplayDate = filters!.To;
        }

        /// <summary>
        /// Returns one item per month, from each month's start to its last day, while to is later
        /// than from. Day 1 of January to March 31 gives January, February and March; from then
        /// becomes April 1 and the loop ends. When from equals to, the list is empty. The log
        /// records the advanced from.
        /// </summary>
        private List<MonthlyReportItemViewModel> GetMonthsBetween(DateTime from, DateTime to)
        {
            try
            {
                List<MonthlyReportItemViewModel> reports = new List<MonthlyReportItemViewModel>();
                while (to.CompareTo(from) > 0)
                {
                    reports.Add(new MonthlyReportItemViewModel
                    {
                        From = from,
                        To = new DateTime(from.Year, from.Month, DateTime.DaysInMonth(from.Year, from.Month)),
                    });
                    from = from.AddMonths(1);
                }
                log.Info(nameof(CumulativeReportWindow), UserService.username, $"From:{from};To:{to}", "Success");
                return reports;
            }
            catch (Exception ex) 
            {
                log.Error(nameof(CumulativeReportWindow), UserService.username, $"From:{from};To:{to}", exception: ex);
                throw ex;
            }
        }

        private List<MonthlyEmployeeSubreportDayViewModel> GetEmployeeMonthData(int employeeId, DateTime from, DateTime to, out TimeSpan monthTotal)
        {
            try
            {
                // All dates from from to to inclusive: day 1 to day 30 gives 30 dates.
                List<DateTime> monthDates = Enumerable.Range(0, 1 + to.Subtract(from).Days)
                    .Select(offset => from.AddDays(offset))
                    .ToList();

                monthTotal = new TimeSpan();
                List<MonthlyEmployeeSubreportDayViewModel> days = new List<MonthlyEmployeeSubreportDayViewModel>();
                // Always 31 rows, indexed by day of month minus one; days the month lacks, such as
                // 29 to 31 in a short February, keep an empty header and null times.
                for(int i = 0; i < 31; i++)
                {
                    days.Add(new MonthlyEmployeeSubreportDayViewModel
                    {
                        TableHeader = "",
                        Entrance = null,
                        Exit = null,
                        Total = null,
                    });
                }
                using (var context = new WorkingHoursDBContext())
                {
                    foreach (DateTime monthDate in monthDates)
                    {
                        DateTime nextDay = monthDate.AddDays(1);
                        int day = monthDate.Day - 1;
                        TimeSpan total = new TimeSpan();
                        Event? currentEntrance = null;
                        Event? currentExit = null;

                        days[day].TableHeader = $"{monthDate.Day}{weekDayNames[(int)monthDate.DayOfWeek]}";

                        // Events count for a day only when strictly after its midnight and before
                        // the next one; removed events are excluded, and both lists are sorted by
                        // time.
                        List<Event> entrances = context.Events
                            .Where(ev => !ev.Removed && ev.EmployeeId == employeeId && ev.Type == EventType.RegularEntrance && ev.Created > monthDate && ev.Created < nextDay)
                            .OrderBy(ev => ev.Created).ToList();
                        List<Event> exits = context.Events
                            .Where(ev => !ev.Removed && ev.EmployeeId == employeeId && ev.Type == EventType.RegularExit && ev.Created > monthDate && ev.Created < nextDay)
                            .OrderBy(ev => ev.Created).ToList();

                        Event? entrance = null;
                        Event? exit = null;
                        bool isNotWorkingOrHoliday = false;
                        // Simple case: one entrance followed by one later exit gives one interval.
                        // A non-working day or holiday flags all three notices.
                        if(entrances.Count == 1 && exits.Count == 1 && exits.First().Created.CompareTo(entrances.First().Created) > 0)
                        {
                            entrance = entrances.First();
                            exit = exits.First();
                            isNotWorkingOrHoliday = IsNotWorkingOrHolyday(entrance);

                            days[day].Entrance = entrance.Created.TimeOfDay;
                            days[day].EntranceNotice = isNotWorkingOrHoliday || CheckEntranceNotice(entrance);
                            days[day].Exit = exit.Created.TimeOfDay;
                            days[day].ExitNotice = isNotWorkingOrHoliday || CheckExitNotice(exit);
                            days[day].Total = CalculateTotal(entrance, exit, employeeId);
                            days[day].TotalNotice = isNotWorkingOrHoliday || CheckTotalNotice(entrance, exit, (TimeSpan)days[day].Total!);
                            monthTotal = monthTotal.Add((TimeSpan)days[day].Total!);
                            continue;
                        }

                        if (entrances.Any() || exits.Any())
                        {
                            // Exits with no entrance: only the last exit is shown, and the day
                            // gets no total.
                            if (!entrances.Any())
                            {
                                exit = exits.Last();
                                isNotWorkingOrHoliday = IsNotWorkingOrHolyday(exit);

                                days[day].Exit = exit.Created.TimeOfDay;
                                days[day].ExitNotice = isNotWorkingOrHoliday || CheckExitNotice(exit);
                            }
                            else
                            {
                                // Exits at or before the first entrance are discarded; if none
                                // remain, only the entrance is shown and no total is added.
                                exits.Where(ex => ex.Created <= entrances.First().Created).ToList().ForEach(ex => exits.Remove(ex));
                                if (!exits.Any())
                                {
                                    entrance = entrances.First();
                                    isNotWorkingOrHoliday = IsNotWorkingOrHolyday(entrance);

                                    days[day].Entrance = entrance.Created.TimeOfDay;
                                    days[day].EntranceNotice = isNotWorkingOrHoliday || CheckEntranceNotice(entrance);
                                }
                                else
                                {
                                    // The row shows the first entrance and the last exit, but the
                                    // total adds up separate entrance–exit pairs, and the notices
                                    // use the schedule of that first entrance.
                                    entrance = entrances.First();
                                    exit = exits.Last();
                                    isNotWorkingOrHoliday = IsNotWorkingOrHolyday(entrance);

                                    days[day].Entrance = entrance.Created.TimeOfDay;
                                    days[day].EntranceNotice = isNotWorkingOrHoliday || CheckEntranceNotice(entrance);
                                    days[day].Exit = exit.Created.TimeOfDay;
                                    days[day].ExitNotice = isNotWorkingOrHoliday || CheckExitNotice(exit);
                                    // Each pass pairs the earliest entrance with the earliest
                                    // exit, drops entrances inside that interval, then drops exits
                                    // not after the next remaining entrance. Entrances 8:00 and
                                    // 12:30 with exits 12:00 and 16:00 give the pairs 8:00–12:00
                                    // and 12:30–16:00; entrances 8:00 and 9:00 with one exit at
                                    // 17:00 give a single pair, 8:00–17:00.
                                    while (entrances.Count > 0 && exits.Count > 0)
                                    {
                                        currentEntrance = entrances.First();
                                        currentExit = exits.First();

                                        entrances.Remove(currentEntrance);
                                        exits.Remove(currentExit);

                                        entrances.Where(en => en.Created >= currentEntrance.Created && en.Created <= currentExit.Created).ToList().ForEach(en => entrances.Remove(en));

                                        foreach (Event ex in exits.ToList())
                                        {
                                            Event? nextEnt = entrances.FirstOrDefault();
                                            if (nextEnt == null || ex.Created <= nextEnt.Created)
                                            {
                                                exits.Remove(ex);
                                            }
                                        }
                                        total = total.Add(CalculateTotal(currentEntrance, currentExit, employeeId));
                                    }
                                    days[day].Total = total;
                                    days[day].TotalNotice = isNotWorkingOrHoliday || CheckTotalNotice(entrance, exit, total);
                                    monthTotal = monthTotal.Add(total);
                                    log.Debug(nameof(CumulativeReportWindow), UserService.username, $"Data:{days[day]}", "Success");
                                }
                            }
                        }
                    }
                }
                log.Info(nameof(CumulativeReportWindow), UserService.username, $"Employee id:{employeeId};From:{from};To:{to}", "Success");
                return days;
            }
            catch (Exception ex)
            {
                log.Error(nameof(CumulativeReportWindow), UserService.username, $"Employee id:{employeeId};From:{from};To:{to}", exception: ex);
                throw ex;
            }
        }

        /// <summary>
        /// Flexible schedules are never flagged. An entrance that EarlyRegularEntrance reports is
        /// flagged. Otherwise a Fixed schedule is flagged when LateRegularEntrance is true; other
        /// types are flagged only with the offset licence and UseOffsetEntrance, when the lateness
        /// exceeds OffsetEntrance. A start of 8:00, an entrance at 8:20 and an offset of 15 give 20
        /// &gt; 15, so the entrance is flagged.
        /// </summary>
        private bool CheckEntranceNotice(Event entrance)
        {
            if(entrance.WorkingSchedule.Type == WorkingHourType.Flexible)
            {
                return false;
            }
            if (!EventService.EarlyRegularEntrance(entrance, entrance.WorkingSchedule.Type == WorkingHourType.Fixed))
            {
                if (entrance.WorkingSchedule.Type != WorkingHourType.Fixed)
                {
                    if (AppLicenceService.hasOffsetEntrancePartlyFlexible && entrance.WorkingSchedule.UseOffsetEntrance && EventService.LateRegularEntrance(entrance))
                    {
                        var late = entrance.Created.TimeOfDay.Subtract(new TimeSpan((int)entrance.WorkingSchedule.StartHour!, (int)entrance.WorkingSchedule.StartMinute!, 0)).TotalMinutes;
                        return late > (int)entrance.WorkingSchedule.OffsetEntrance!;
                    }
                    return false;
                }
                return EventService.LateRegularEntrance(entrance);
            }
            return true;
        }

        private bool CheckExitNotice(Event exit)
        {
            if (exit.WorkingSchedule.Type == WorkingHourType.Flexible)
            {
                return false;
            }
            // For Fixed schedules both an early and a late exit are flagged; for other
            // non-flexible types only LateRegularExit counts, called with false.
            return (exit.WorkingSchedule.Type == WorkingHourType.Fixed && EventService.EarlyRegularExit(exit)) ||
                EventService.LateRegularExit(exit, exit.WorkingSchedule.Type == WorkingHourType.Fixed);
        }

        /// <summary>
        /// Returns the minutes from entrance to exit, minus the private absences inside that span.
        /// A PrivateExit counts only when the employee's next event of any type is a
        /// PrivateEntrance, and the gap between them is subtracted.
        /// </summary>
        private TimeSpan CalculateTotal(Event entrance, Event exit, int employeeId)
        {
            double workCorrection = 0;

            using (var context = new WorkingHoursDBContext())
            {
                List<Event> privateExits = context.Events
                .Where(ev => !ev.Removed && ev.EmployeeId == employeeId && ev.Type == EventType.PrivateExit && ev.Created > entrance.Created && ev.Created < exit.Created).ToList();
                foreach (Event privateExit in privateExits)
                {
                    Event? nextEvent = context.Events.Where(ev => !ev.Removed && ev.EmployeeId == employeeId && ev.Created > privateExit.Created && ev.Id != privateExit.Id)
                        .OrderBy(ev => ev.Created).FirstOrDefault();
                    if (nextEvent != null && nextEvent.Type == EventType.PrivateEntrance)
                    {
                        workCorrection += nextEvent.Created.Subtract(privateExit.Created).TotalMinutes;
                    }
                }
            }

            // With the licence and the setting both on, breaks beyond the schedule's BreakTotal
            // are also subtracted. For 8:00–16:00 (480 minutes), a 30-minute private absence and
            // 45 minutes of breaks against a BreakTotal of 30: 480 − 30 − 15 = 435 minutes.
            int additionalBreaks = 0;
            if (AppLicenceService.hasAdditionalBreaksMinusTotal && AppSettings.additionalBreaksMinusTotal)
            {
                int breaks = GetBreaksInMinutes(entrance.EmployeeId, entrance.Created, exit.Created);
                if(entrance.WorkingSchedule.BreakTotal != null) { 
                    additionalBreaks = Math.Max(0, breaks - (int)entrance.WorkingSchedule.BreakTotal);
                }
            }

            return TimeSpan.FromMinutes(exit.Created.Subtract(entrance.Created).TotalMinutes - workCorrection - additionalBreaks);
        }

        /// <summary>
        /// Only PartlyFlexible schedules can be flagged: overtime is the total minus TotalHours ×
        /// 60, and the day is flagged when overtime exceeds OffsetOvertime, with null read as 0.
        /// </summary>
        private bool CheckTotalNotice(Event entrance, Event exit, TimeSpan total)
        {
            if(entrance.WorkingSchedule!.Type == WorkingHourType.PartlyFlexible)
            {
                var overtime = total.TotalMinutes - ((double)entrance.WorkingSchedule.TotalHours! * 60);
                // When CalculateTotal has not already removed extra breaks, they are subtracted
                // here and the result is clamped at 0. For an 8-hour schedule, 8h40 worked gives
                // 40 minutes; 50 minutes of breaks against a BreakTotal of 30 leaves 20, which
                // exceeds an offset of 15.
                if (!AppLicenceService.hasAdditionalBreaksMinusTotal || !AppSettings.additionalBreaksMinusTotal)
                {
                    int? breakTotal = entrance.WorkingSchedule.BreakTotal;
                    int additionalBreaks = 0;

                    int breaks = GetBreaksInMinutes(entrance.EmployeeId, entrance.Created, exit.Created);
                    if (breakTotal != null)
                    {
                        additionalBreaks = Math.Max(0, breaks - (int)entrance.WorkingSchedule.BreakTotal);
                    }

                    overtime -= additionalBreaks;
                    overtime = overtime < 0 ? 0 : overtime;
                }
                return overtime > (entrance.WorkingSchedule.OffsetOvertime ?? 0);
            }
            return false;
        }


        /// <summary>
        /// Sums each PauseExit inside the span up to the employee's next event, counted only when
        /// that event is a PauseEntrance. The sum is cut to whole minutes by the int cast, so 29.9
        /// minutes becomes 29.
        /// </summary>
        private int GetBreaksInMinutes(int employeeId, DateTime entrance, DateTime exit)
        {
            using (var context = new WorkingHoursDBContext())
            {
                List<Event> breakExits = context.Events
                .Where(ev => !ev.Removed && ev.EmployeeId == employeeId && ev.Type == EventType.PauseExit && ev.Created > entrance && ev.Created < exit)
                .OrderBy(ev => ev.Created).ToList();
                double totalMinutes = 0;
                foreach (Event breakExit in breakExits)
                {
                    Event? breakEntrance = context.Events.Where(ev => !ev.Removed && ev.EmployeeId == employeeId && ev.Created > breakExit.Created && ev.Id != breakExit.Id)
                            .OrderBy(ev => ev.Created).FirstOrDefault();
                    if (breakEntrance != null && breakEntrance.Type == EventType.PauseEntrance)
                    {
                        TimeSpan breakTime = breakEntrance.Created.Subtract(breakExit.Created);
                        totalMinutes += breakTime.TotalMinutes;
                    }
                }
                return (int)totalMinutes;
            }
        }

        /// <summary>
        /// True when the schedule is marked as not working, or when a holiday falls on the event's
        /// calendar date; TruncateTime makes the database compare dates without their time of day.
        /// </summary>
        private bool IsNotWorkingOrHolyday(Event entrance)
        {
            using (var context = new WorkingHoursDBContext())
            {
                return !entrance.WorkingSchedule.Working || context.Holidays.FirstOrDefault(h => DbFunctions.TruncateTime(h.Date) == entrance.Created.Date) != null;
            }
        }
    }
}
