/*
 * Shows a cumulative working-hours report for employees over a date range in a WinForms
 * ReportViewer hosted in a WPF window. The constructor builds the filter view model and loads its
 * lookup lists from the database. Window_Loaded checks the user's claim and binds the filters. The
 * viewer's Load event attaches the header dataset, subscribes to subreport processing and selects
 * the embedded RDLC. Each subreport render calls SetSubDataSource, which supplies an empty list
 * until ShowButton_Click has run once. After that, GetItems selects the matching employees and
 * GetEmployeeData computes each one's totals from paired entrance and exit events. The model, the
 * two ReportDataSource fields and two flags carry state between these steps.
 */
using Microsoft.Reporting.WinForms;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Windows;
using WorkingHours.DAL;
using WorkingHours.Models;
using WorkingHours.Resources;
using WorkingHours.Services;
using WorkingHours.ViewModels;

namespace WorkingHours.Views
{
    /// <summary>
    /// Interaction logic for CumulativeReportWindow.xaml
    /// </summary>
    public partial class CumulativeReportWindow : Window
    {
        /// <summary>
        /// Filter values bound to Filters_gr. They are read by every report step and by the
        /// database queries, so edits in the filters take effect on the next refresh.
        /// </summary>
        private CumulativeReportFiltersViewModel model;
        private readonly LoggerService log = new LoggerService(log4net.LogManager.GetLogger("CumulativeReportWindow"));
        /// <summary>
        /// Main dataset with a single header row. This same instance is added to the LocalReport
        /// once, and later only its Value is replaced.
        /// </summary>
        private ReportDataSource reportDataSource = new ReportDataSource();
        /// <summary>
        /// Reused subreport dataset instance whose Name and Value are set again on each subreport
        /// processing event.
        /// </summary>
        private ReportDataSource reportItemsDataSource = new ReportDataSource();
        /// <summary>
        /// Guards Report_Load so the dataset and the SubreportProcessing handler are attached only
        /// once if the viewer raises Load again. Without it the handler would be subscribed twice
        /// and the dataset added twice.
        /// </summary>
        private Boolean isReportLoaded = false;
        /// <summary>
        /// Stays false until the first valid Show click, so the initial render shows an empty table
        /// instead of querying every employee.
        /// </summary>
        private Boolean isAfterFirstTime = false;

        public CumulativeReportWindow()
        {
            try
            {
                // The context is only used for the lookup lists, which ToList materializes before
                // the context is disposed.
                using(var context = new WorkingHoursDBContext())
                {
                    InitializeComponent();
                    // Defaults select yesterday for both ends of the range. The overtime, holiday,
                    // Sunday, night-time and leave figures are enabled, and the breaks, official
                    // and private leave columns are disabled.
                    model = new CumulativeReportFiltersViewModel()
                    {
                        From = DateTime.Today.AddDays(-1),
                        To = DateTime.Today.AddDays(-1),
                        WorkPositions = context.WorkPositions.ToList(),
                        BusinessUnits = context.BusinessUnits.ToList(),
                        Overtime = true,
                        Holiday = true,
                        Sunday = true,
                        NightTime = true,
                        Break = false,
                        Official = false,
                        Private = false,
                        Leaves = true
                    };
                    // Entries with Id 0 serve as "all" choices, and inserting them at index 0 puts
                    // them first in the lists. GetItems skips the business unit or work position
                    // filter when the selected id is 0.
                    model.BusinessUnits.Insert(0, new BusinessUnit() { Id = 0, Name = Reports.Cumulative_Filter_AllBusinessUnits });
                    model.WorkPositions.Insert(0, new WorkPosition() { Id = 0, Name = Reports.Cumulative_Filter_AllWorkPositions });
                    // Subscribed before the window is shown, so Report_Load runs when the hosted
                    // viewer loads.
                    Report_rv.Load += Report_Load;
                }
                log.Info("CumulativeReportWindow", UserService.username);
            }catch(Exception e)
            {
                // A failure while loading lookups is logged and the window is closed.
                log.Error("CumulativeReportWindow", UserService.username, exception: e);
                Close();
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // A user without the CumulativeReport claim gets the window closed before the
                // filters are ever bound.
                if (!UserService.Claims.Contains(UserClaimType.CumulativeReport))
                {
                    Close();
                    log.Warn("Window_Loaded", UserService.username, null, "Unauthorized");
                    return;
                }
                // Binding here rather than in the constructor means the filters only become usable
                // after the claim check passes.
                Filters_gr.DataContext = model;
                log.Info("Window_Loaded", UserService.username, "Model:" + model.ToString());
            }
            catch (Exception ex)
            {
                log.Error("Window_Loaded", UserService.username, "Model:" + model.ToString(), exception: ex);
            }
        }

        private void Report_Load(object sender, EventArgs e)
        {
            try
            {
                if (!isReportLoaded)
                {
                    reportDataSource.Name = "CumulativeReportDataset";
                    // A one-row list carries the date range, the localized column headers and the
                    // flags for optional columns. The report finds it by the dataset name set
                    // above, which has to match the dataset name in the RDLC.
                    reportDataSource.Value = new List<CumulativeReportViewModel>()
                    {
                        new CumulativeReportViewModel()
                        {
                            // .Value assumes both dates are set, which the constructor defaults
                            // ensure on first load.
                            From = model.From.Value.ToLongDateString(),
                            To = model.To.Value.ToLongDateString(),
                            TableHeaderFullname = Reports.Cumulative_TableHeader_Employee,
                            TableHeaderPersonalNumber = Reports.Cumulative_TableHeader_PersonalNumber,
                            TableHeaderTotal = Reports.Cumulative_TableHeader_Regular,
                            TableHeaderOvertime = Reports.Cumulative_TableHeader_Overtime,
                            TableHeaderHoliday = Reports.Cumulative_TableHeader_Holiday,
                            TableHeaderSunday = Reports.Cumulative_TableHeader_Sunday,
                            TableHeaderNightTime = Reports.Cumulative_TableHeader_NightTime,
                            TableHeaderBreaks = Reports.Cumulative_TableHeader_Breaks,
                            TableHeaderOfficialLeaves = Reports.Cumulative_TableHeader_OfficialLeaves,
                            TableHeaderPrivateLeaves = Reports.Cumulative_TableHeader_PrivateLeaves,
                            Breaks = model.Break,
                            OfficialLeaves = model.Official,
                            PrivateLeaves = model.Private,
                            Overtime = model.Overtime,
                            Holiday = model.Holiday,
                            Sunday = model.Sunday,
                            NightTime = model.NightTime
                        }
                    };
                    Report_rv.LocalReport.DataSources.Add(reportDataSource);
                    // Attached before RefreshReport so that subreports in the very first render
                    // already receive a dataset.
                    Report_rv.LocalReport.SubreportProcessing += SetSubDataSource;
                    Report_rv.LocalReport.ReportEmbeddedResource = "WorkingHours.Reports.CumulativeReport.rdlc";
                    // This first render runs with isAfterFirstTime false, so the subreport
                    // receives an empty list.
                    Report_rv.RefreshReport();
                    isReportLoaded = true;
                    log.Info("Report_Load", UserService.username,"Model:"+model.ToString());
                }
                else
                {
                    log.Warn("Report_Load", UserService.username, "Model:" + model.ToString(), "Report already loaded");
                }
            }
            catch(Exception ex)
            {
                log.Error("Report_Load", UserService.username, "Model:" + model.ToString(), exception: ex);
            }
        }

        /// <summary>
        /// Raised by the LocalReport for each subreport it renders, so the data source has to be
        /// added to e.DataSources on every call.
        /// </summary>
        public void SetSubDataSource(object sender, SubreportProcessingEventArgs e)
        {
            try
            {
                reportItemsDataSource.Name = "CumulativeSubreportItemDataset";
                // Before the first Show click an empty list is returned. After it, every call runs
                // GetItems, which means fresh database queries for each employee.
                reportItemsDataSource.Value = isAfterFirstTime ? GetItems() : new List<CumulativeReportItemViewModel>();
                e.DataSources.Add(reportItemsDataSource);
                log.Info("SetSubDataSource", UserService.username, "Model:" + model.ToString());
            }
            catch (Exception ex)
            {
                log.Error("SetSubDataSource", UserService.username, "Model:" + model.ToString(), exception: ex);
            }
        }

        private void ShowButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Invalid filters are only logged, and the displayed report is left unchanged.
                if (model.IsValid)
                {
                    // Replacing Value on the already registered data source is enough, because
                    // Report_Load added that instance to the LocalReport.
                    reportDataSource.Value = new List<CumulativeReportViewModel>()
                    {
                        new CumulativeReportViewModel()
                        {
                            From = model.From.Value.ToLongDateString(),
                            To = model.To.Value.ToLongDateString(),
                            TableHeaderFullname = Reports.Cumulative_TableHeader_Employee,
                            TableHeaderPersonalNumber = Reports.Cumulative_TableHeader_PersonalNumber,
                            TableHeaderTotal = Reports.Cumulative_TableHeader_Regular,
                            TableHeaderOvertime = Reports.Cumulative_TableHeader_Overtime,
                            TableHeaderHoliday = Reports.Cumulative_TableHeader_Holiday,
                            TableHeaderSunday = Reports.Cumulative_TableHeader_Sunday,
                            TableHeaderNightTime = Reports.Cumulative_TableHeader_NightTime,
                            TableHeaderBreaks = Reports.Cumulative_TableHeader_Breaks,
                            TableHeaderOfficialLeaves = Reports.Cumulative_TableHeader_OfficialLeaves,
                            TableHeaderPrivateLeaves = Reports.Cumulative_TableHeader_PrivateLeaves,
                            Breaks = model.Break,
                            OfficialLeaves = model.Official,
                            PrivateLeaves = model.Private,
                            Overtime = model.Overtime,
                            Holiday = model.Holiday,
                            Sunday = model.Sunday,
                            NightTime = model.NightTime
                        }
                    };
                    // Set before RefreshReport so the subreport processing triggered by this
                    // refresh loads real data.
                    isAfterFirstTime = true;
                    Report_rv.RefreshReport();
                    log.Info("ShowButton_Click", UserService.username, "Model:" + model.ToString());
                }
                else
                {
                    log.Error("ShowButton_Click", UserService.username, "Model:" + model.ToString(), "Not valid model");
                }
            }
            catch(Exception ex)
            {
                log.Error("ShowButton_Click", UserService.username, "Model:" + model.ToString(), exception: ex);
            }
        }

        private List<CumulativeReportItemViewModel> GetItems()
        {
            try
            {
                using (var context = new WorkingHoursDBContext())
                {
                    List<CumulativeReportItemViewModel> result = new List<CumulativeReportItemViewModel>();
                    // With Unemployed false this keeps employees whose Employed flag is true, and
                    // with Unemployed true it keeps those whose flag is false.
                    var queryable = context.Employees.Where(em => em.Employed != model.Unemployed);
                    if (model.BusinessUnitId != 0)
                    {
                        queryable = queryable.Where(em => em.BusinessUnitId == model.BusinessUnitId);
                    }
                    if (model.WorkPositionId != 0)
                    {
                        queryable = queryable.Where(em => em.WorkPositionId == model.WorkPositionId);
                    }
                    // Projects only id, personal number and "Name Surname" and sorts by that full
                    // name in the query, so report rows come out in name order.
                    var employees = queryable.Select(em => new { Id = em.Id, PersonalNumber = em.PersonalNumber, Fullname = em.Name + " " + em.Surname}).OrderBy(em => em.Fullname).ToList();

                    // One GetEmployeeData call per employee. Each call opens its own context and
                    // runs several queries per entrance.
                    foreach (var em in employees)
                    {
                        result.Add(GetEmployeeData(em.Id, em.Fullname, em.PersonalNumber));
                    }
                    log.Info("GetItems", UserService.username, "Model:" + model.ToString());
                    return result;
                }
            }
            catch (Exception e)
            {
                // The error is logged and rethrown, so SetSubDataSource's catch logs it again and
                // no dataset is added for that render.
                log.Error("GetItems", UserService.username, "Model:" + model.ToString(), exception: e);
                throw e;
            }
        }

        /// <summary>
        /// Accumulates minutes per category over all regular entrances in the range, adds leave
        /// hours if enabled, and formats each total as hours:minutes.
        /// </summary>
        private CumulativeReportItemViewModel GetEmployeeData(int employeeId, string employeeFullname, int personalNumber)
        {
            try
            {
                using (var context = new WorkingHoursDBContext())
                {
                    // All running totals below are in minutes.
                    double total = 0.0;
                    double overtimeTotal = 0.0;
                    double holidayTotal = 0.0;
                    double sundayTotal = 0.0;
                    double nightTime = 0.0;
                    double breakTime = 0.0;
                    double officialTime = 0.0;
                    double privateTime = 0.0;
                    // An entrance is taken if it is strictly after From and strictly before the
                    // day after To, so all of the To day is included. Include loads the working
                    // schedule that the rules below depend on.
                    foreach (var entrance in context.Events.Include(ev => ev.WorkingSchedule).Where(ev => !ev.Removed && ev.EmployeeId == employeeId && ev.Type == EventType.RegularEntrance && ev.Created > model.From && ev.Created < DbFunctions.AddDays(model.To, 1)).OrderBy(ev => ev.Created).ToList())
                    {
                        Event exit;
                        // The next regular entrance caps the exit search, so an exit is matched
                        // only to the latest entrance before it.
                        var nextEntrance = context.Events.Where(ev => !ev.Removed && ev.EmployeeId == employeeId && ev.Type == EventType.RegularEntrance && ev.Created > entrance.Created && ev.Id != entrance.Id).OrderBy(ev => ev.Created).FirstOrDefault();
                        if (nextEntrance == null)
                        {
                            // With no later entrance, the first exit after this one is used,
                            // whatever day it falls on.
                            exit = context.Events.Where(ev => !ev.Removed && ev.EmployeeId == employeeId && ev.Type == EventType.RegularExit && ev.Created > entrance.Created).OrderBy(ev => ev.Created).FirstOrDefault();
                        }
                        else
                        {
                            exit = context.Events.Where(ev => !ev.Removed && ev.EmployeeId == employeeId && ev.Type == EventType.RegularExit && ev.Created > entrance.Created && ev.Created < nextEntrance.Created).OrderBy(ev => ev.Created).FirstOrDefault();
                        }
                        // An entrance with no matching exit adds nothing to any total.
                        if (exit != null)
                        {
                            // Holiday and Sunday status come from the entrance's date, so a shift
                            // crossing midnight is classed by the day it started.
                            Boolean holiday = context.Holidays.Where(h => DbFunctions.TruncateTime(h.Date) == entrance.Created.Date).FirstOrDefault() != null;
                            Boolean isWorking = entrance.WorkingSchedule.Working;
                            Boolean sunday = entrance.Created.Date.DayOfWeek == DayOfWeek.Sunday;
                            double holidayExtra = 0;
                            double sundayExtra = 0;
                            double overtime = 0;
                            double breakTotal = 0;
                            double privateTotal = 0;
                            // Early and late checks apply only on working, non-flexible schedules,
                            // and the Fixed flag is passed to the checks that take it. Entrance
                            // checks use the entrance's schedule, while exit checks use the exit's
                            // own schedule.
                            Boolean earlyRegularEntrance = isWorking && entrance.WorkingSchedule.Type != WorkingHourType.Flexible ? EventService.EarlyRegularEntrance(entrance, entrance.WorkingSchedule.Type == WorkingHourType.Fixed) : false;
                            Boolean lateRegularEntrance = isWorking && entrance.WorkingSchedule.Type != WorkingHourType.Flexible ? EventService.LateRegularEntrance(entrance) : false;
                            Boolean earlyRegularExit = exit.WorkingSchedule.Working && exit.WorkingSchedule.Type != WorkingHourType.Flexible ? EventService.EarlyRegularExit(exit) : false;
                            Boolean lateRegularExit = exit.WorkingSchedule.Working && exit.WorkingSchedule.Type != WorkingHourType.Flexible ? EventService.LateRegularExit(exit, exit.WorkingSchedule.Type == WorkingHourType.Fixed) : false;
                            // A break counts only if the very next event of any type after the
                            // pause exit is a pause entrance. For example, exit at 12:00 and
                            // entrance at 12:30 adds 30 minutes, but any other event in between
                            // drops that break.
                            foreach (var breakExit in context.Events.Where(ev => !ev.Removed && ev.EmployeeId == employeeId && ev.Type == EventType.PauseExit && ev.Created > entrance.Created && ev.Created < exit.Created).ToList())
                            {
                                var breakEntrance = context.Events.Where(ev => !ev.Removed && ev.EmployeeId == employeeId && ev.Created > breakExit.Created && ev.Id != breakExit.Id).OrderBy(ev => ev.Created).FirstOrDefault();
                                if (breakEntrance != null && breakEntrance.Type == EventType.PauseEntrance)
                                {
                                    breakTotal += (breakEntrance.Created.Subtract(breakExit.Created)).TotalMinutes;
                                }
                            }
                            // Official absences are summed only when that option is on, and they
                            // are never subtracted from worked time.
                            if (model.Official)
                            {
                                foreach (var officialExit in context.Events.Where(ev => !ev.Removed && ev.EmployeeId == employeeId && ev.Type == EventType.OfficialExit && ev.Created > entrance.Created && ev.Created < exit.Created).ToList())
                                {
                                    var officialEntrance = context.Events.Where(ev => !ev.Removed && ev.EmployeeId == employeeId && ev.Created > officialExit.Created && ev.Id != officialExit.Id).OrderBy(ev => ev.Created).FirstOrDefault();
                                    if (officialEntrance != null && officialEntrance.Type == EventType.OfficialEntrance)
                                    {
                                        officialTime += (officialEntrance.Created.Subtract(officialExit.Created)).TotalMinutes;
                                    }
                                }
                            }
                            // Private absences are always computed because they are subtracted
                            // from the shift's worked time. They are added to the private total
                            // only when that option is on.
                            foreach (var privateExit in context.Events.Where(ev => !ev.Removed && ev.EmployeeId == employeeId && ev.Type == EventType.PrivateExit && ev.Created > entrance.Created && ev.Created < exit.Created).ToList())
                            {
                                var privateEntrance = context.Events.Where(ev => !ev.Removed && ev.EmployeeId == employeeId && ev.Created > privateExit.Created && ev.Id != privateExit.Id).OrderBy(ev => ev.Created).FirstOrDefault();
                                if (privateEntrance != null && privateEntrance.Type == EventType.PrivateEntrance)
                                {
                                    privateTotal += (privateEntrance.Created.Subtract(privateExit.Created)).TotalMinutes;
                                }
                            }
                            if (model.Private)
                            {
                                privateTime += privateTotal;
                            }
                            // Start and end default to the actual punch times.
                            DateTime? additionStart = entrance.Created;
                            DateTime? additionEnd = exit.Created;
                            double temp = 0;
                            // On a fixed-schedule working day that is not a holiday, with neither
                            // early nor late entrance, the start snaps to the scheduled start. For
                            // example, a punch at 08:03 with an 08:00 start counts from 08:00.
                            if (isWorking && !holiday && !earlyRegularEntrance && !lateRegularEntrance && entrance.WorkingSchedule.Type == WorkingHourType.Fixed)
                            {
                                additionStart = new DateTime(additionStart.Value.Year, additionStart.Value.Month, additionStart.Value.Day, entrance.WorkingSchedule.StartHour.Value, entrance.WorkingSchedule.StartMinute.Value, 0);
                            }
                            if (isWorking && !holiday && !earlyRegularExit && !lateRegularExit && entrance.WorkingSchedule.Type == WorkingHourType.Fixed)
                            {
                                // The end snaps the same way, using the exit's date with the
                                // entrance schedule's end time.
                                additionEnd = new DateTime(additionEnd.Value.Year, additionEnd.Value.Month, additionEnd.Value.Day, entrance.WorkingSchedule.EndHour.Value, entrance.WorkingSchedule.EndMinute.Value, 0);
                            }
                            // temp is the shift length minus private absences. For example, 08:00
                            // to 16:30 with 20 private minutes gives 510 − 20 = 490.
                            temp = additionEnd.Value.Subtract(additionStart.Value).TotalMinutes - privateTotal;
                            int regularTime = 0;
                            double nightHour = 0;
                            // On a working day that is neither holiday nor Sunday, the shift is
                            // split into night, overtime and regular minutes. Otherwise the whole
                            // shift goes to a single extra category.
                            if (isWorking && !holiday && !sunday)
                            {
                                // Night time is computed from the times of day only, not the
                                // dates.
                                nightHour = EventService.CalculateNightTime(additionStart.Value.TimeOfDay, additionEnd.Value.TimeOfDay);
                                if (entrance.WorkingSchedule.Type != WorkingHourType.Flexible)
                                {
                                    if (earlyRegularEntrance)
                                    {
                                        // Minutes between arrival and scheduled start, wrapped
                                        // across midnight. For example, start 00:30 and arrival
                                        // 23:50 gives −1400, plus 1440 = 40.
                                        double startingHour = (new TimeSpan(entrance.WorkingSchedule.StartHour.Value, entrance.WorkingSchedule.StartMinute.Value, 0).Subtract(entrance.Created.TimeOfDay)).TotalMinutes;
                                        if (startingHour < 0)
                                        {
                                            startingHour += 1440;
                                        }
                                        overtime += startingHour;
                                    }
                                    if (lateRegularExit)
                                    {
                                        // Minutes past the scheduled end, wrapped the same way.
                                        // For example, exit 00:20 with end 23:50 gives −1410, plus
                                        // 1440 = 30.
                                        double endingTime = (exit.Created.TimeOfDay).Subtract(new TimeSpan(exit.WorkingSchedule.EndHour.Value, exit.WorkingSchedule.EndMinute.Value, 0)).TotalMinutes;
                                        if (endingTime < 0)
                                        {
                                            endingTime += 1440;
                                        }
                                        overtime += endingTime;
                                    }
                                    // Overtime is capped at the shift's net minutes.
                                    if (overtime > temp)
                                    {
                                        overtime = temp;
                                    }
                                    // regularTime here holds break minutes above the schedule's
                                    // allowance, floored at zero. For example, 45 minutes of
                                    // breaks with 30 allowed gives 15.
                                    if (entrance.WorkingSchedule.BreakTotal != null)
                                    {
                                        regularTime = Math.Max(0, (int)breakTotal - entrance.WorkingSchedule.BreakTotal.Value);
                                    }
                                    // For partly flexible schedules, net time beyond TotalHours
                                    // becomes overtime. For example, an 8-hour schedule (480) with
                                    // temp 540 and no other overtime gives sum 540 and 60 overtime
                                    // minutes.
                                    if (entrance.WorkingSchedule.Type == WorkingHourType.PartlyFlexible)
                                    {
                                        int regularHours = entrance.WorkingSchedule.TotalHours.Value * 60;
                                        double sum = (temp - overtime - regularTime);
                                        if (sum >= regularHours)
                                        {
                                            overtime += (sum - regularHours);
                                        }
                                    }
                                }
                                // Regular time excludes overtime and night minutes. Excess breaks
                                // are also deducted, but only when both the licence and the
                                // setting allow it.
                                temp -= (overtime + nightHour);
                                if (AppLicenceService.hasAdditionalBreaksMinusTotal && AppSettings.additionalBreaksMinusTotal)
                                {
                                    temp -= regularTime;
                                }
                            }
                            else
                            {
                                // Holiday takes precedence over Sunday, and a non-working weekday
                                // counts wholly as overtime. temp is then zeroed so none of it
                                // reaches the regular total.
                                if (holiday)
                                {
                                    holidayExtra = temp;
                                }
                                else if (sunday)
                                {
                                    sundayExtra = temp;
                                }
                                else
                                {
                                    overtime = temp;
                                }
                                temp = 0;
                            }
                            // Break minutes are accumulated whatever kind of day it is.
                            sundayTotal += sundayExtra;
                            overtimeTotal += overtime;
                            holidayTotal += holidayExtra;
                            nightTime += nightHour;
                            total += temp;
                            breakTime += breakTotal;
                        }
                    }
                    // Leave days in the range add their TotalHours, converted to minutes, to the
                    // regular total. The cast to double? makes Sum yield null when there are no
                    // rows, and ?? turns that into 0. Dates are compared as whole days with both
                    // ends inclusive.
                    if (model.Leaves)
                    {
                        total += (context.LeaveDays.Where(l => l.Leave.EmployeeId == employeeId && DbFunctions.TruncateTime(l.Date) >= model.From && DbFunctions.TruncateTime(l.Date) <= model.To).Sum(l => (double?)l.TotalHours) ?? 0)*60;
                    }
                    // Each total is formatted as whole hours and two-digit minutes, with fractions
                    // truncated. For example, 490.7 minutes becomes "8:10".
                    CumulativeReportItemViewModel item = new CumulativeReportItemViewModel()
                    {
                        Fullname = employeeFullname,
                        PersonalNumber = personalNumber,
                        Total = ((int)(total / 60)).ToString() + ":" + ((int)(total % 60)).ToString("00"),
                        Overtime = ((int)(overtimeTotal / 60)).ToString() + ":" + ((int)(overtimeTotal % 60)).ToString("00"),
                        HolidayTime = ((int)(holidayTotal / 60)).ToString() + ":" + ((int)(holidayTotal % 60)).ToString("00"),
                        SundayTime = ((int)(sundayTotal / 60)).ToString() + ":" + ((int)(sundayTotal % 60)).ToString("00"),
                        NightTime = ((int)(nightTime / 60)).ToString() + ":" + ((int)(nightTime % 60)).ToString("00"),
                        Breaks = ((int)(breakTime / 60)).ToString() + ":" + ((int)(breakTime % 60)).ToString("00"),
                        OfficialLeaves = ((int)(officialTime / 60)).ToString() + ":" + ((int)(officialTime % 60)).ToString("00"),
                        PrivateLeaves = ((int)(privateTime / 60)).ToString() + ":" + ((int)(privateTime % 60)).ToString("00")
                    };
                    log.Debug("GetEmployeeData", UserService.username, "Item:" + item.ToString());
                    return item;
                }
            }
            catch (Exception e)
            {
                // Logs the employee's identity and rethrows, so GetItems' catch logs the same
                // failure as well.
                log.Error("GetEmployeeData", UserService.username, String.Format("Employee id:{0};Employee name:{1};Employee personal number:{2}",employeeId, employeeFullname, personalNumber), exception: e);
                throw e;
            }
        }
    }
}
