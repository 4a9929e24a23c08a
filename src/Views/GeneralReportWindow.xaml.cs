/*
 * Builds a per-employee working-hours report in a WPF window that hosts a WinForms ReportViewer.
 * The constructor loads filter lists into a shared filter model, and Window_Loaded binds it to the
 * filter grid after a rights check. Report_Load registers the two top-level data sources and the
 * subreport handler once; ShowButton_Click later refills those same data sources and refreshes.
 * During rendering, SetSubDataSource calls CreateContainer for each employee's subreport. It then
 * serves the break and leave subreports from the shared subreportContainer by row index.
 * GetBreaks, GetOfficialLeaves and GetPrivateLeaves fill each day row and return the minute totals
 * that CreateContainer sums.
 */
using Microsoft.Reporting.WinForms;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using WorkingHours.DAL;
using WorkingHours.Models;
using WorkingHours.Resources;
using WorkingHours.Services;
using WorkingHours.ValueConverters;
using WorkingHours.ViewModels;

namespace WorkingHours.Views
{
    /// <summary>
    /// Interaction logic for GeneralReportWindow.xaml
    /// </summary>
    public partial class GeneralReportWindow : Window
    {
        /// <summary>
        /// Every handler writes its outcome here with the method name, the current user name and a
        /// dump of the filter model, so failures swallowed by the catch blocks still leave a trace.
        /// </summary>
        private readonly LoggerService log = new LoggerService(log4net.LogManager.GetLogger("GeneralReportWindow"));

        //Report fields
        private bool isReportLoaded;
        /// <summary>
        /// Filter state shared by the whole window: bound to the filter grid in Window_Loaded, read
        /// by ShowButton_Click for the top-level query and by CreateContainer for every
        /// per-employee calculation.
        /// </summary>
        private GeneralReportFiltersViewModel model;
        /// <summary>
        /// Result for the employee most recently processed by the GeneralSubreport case; the break
        /// and leave subreport cases index into its Items, so it must be rebuilt before those cases
        /// run for that employee.
        /// </summary>
        private GeneralSubreportContainerViewModel subreportContainer;
        /// <summary>
        /// Registered with the local report once in Report_Load under the name
        /// GeneralReportDataset; later runs only replace its Value, so the registration and the
        /// report's dataset name must stay in step.
        /// </summary>
        private ReportDataSource reportDataSource = new ReportDataSource();
        /// <summary>
        /// Holds the employee rows (GeneralReportItemDataset); starts empty in Report_Load and is
        /// replaced with the filtered employee list on each Show click.
        /// </summary>
        private ReportDataSource reportItemsDataSource = new ReportDataSource();

        /// <summary>
        /// Constructor of <see cref="GeneralReportWindow"/>. Creates new <see cref="GeneralReportFiltersViewModel"/> with default filter values.
        /// </summary>
        public GeneralReportWindow()
        {
            // Any failure here is logged and the window closes, so a database error while loading
            // the filter lists never leaves a half-built window open.
            try
            {
                // Must run first so Report_rv and the other named XAML elements exist before the
                // Load handler is attached below.
                InitializeComponent();

                //Create new model
                using (WorkingHoursDBContext db = new WorkingHoursDBContext())
                {
                    // Both dates default to the previous day. The lists are materialised with
                    // ToList while the context is open, so the combo boxes hold plain in-memory
                    // lists that outlive the using block and accept the Insert calls below.
                    model = new GeneralReportFiltersViewModel()
                    {
                        From = DateTime.Today.AddDays(-1),
                        To = DateTime.Today.AddDays(-1),
                        WorkPositions = db.WorkPositions.ToList(),
                        BusinessUnits = db.BusinessUnits.ToList(),
                        Employees = db.Employees.OrderBy(em => em.Name).ThenBy(em => em.Surname).ToList(),
                        Overtime = true,
                        Holiday = true,
                        Sunday = true,
                        NightTime = true,
                        EntranceEarlyLate = true,
                        ExitEarlyLate = true,
                        Break = false,
                        Official = false,
                        Private = false,
                        Description = false,
                        EmptyDays = true,
                        Leaves = true,
                    };
                    // Each list gets a placeholder with Id 0 at the top; ShowButton_Click treats
                    // an Id of 0 as "no filter", so picking the placeholder includes every
                    // business unit, work position or employee.
                    model.BusinessUnits.Insert(0, new BusinessUnit()
                    {
                        Id = 0,
                        Name = Reports.GeneralReport_Filter_AllBusinessUnits
                    });
                    // Same Id-0 convention as for business units: selecting this entry skips the
                    // work-position filter.
                    model.WorkPositions.Insert(0, new WorkPosition()
                    {
                        Id = 0,
                        Name = Reports.GeneralReport_Filter_AllWorkPositions,
                    });
                    // The object initializer runs before Insert, so PersonalNumber receives the
                    // count of real employees only. PersonalNumber_TextChanged selects Id 0 when
                    // no employee matches, which lands on this entry.
                    model.Employees.Insert(0, new Employee()
                    {
                        Id = 0,
                        Name = Reports.GeneralReport_Filter_AllEmployees,
                        PersonalNumber = model.Employees.Count
                    });

                    //Set report load
                    Report_rv.Load += Report_Load;
                }
                // Logged only after the model and the Load subscription are complete; the catch
                // path logs with model?. because the model may never have been assigned.
                log.Info("GeneralReportWindow", UserService.username, $"Model:{model.ToString()}", "Success");
            }
            catch (Exception ex)
            {
                // Uses the null-conditional call because the exception may come from the database
                // queries before model was assigned.
                log.Error("GeneralReportWindow", UserService.username, $"Model:{model?.ToString()}", "", ex);
                // Closing here ends the window when initialisation fails instead of showing an
                // empty filter form.
                Close();
            }
        }

        //// WINDOW METHODS ///////////////////////////////////////////////////////////////////////////////////////////

        /// <summary>
        /// Window loaded method.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs after construction: checks the GeneralReport claim, and only then binds the
            // filter model to the filter grid. Without the claim the window closes before any
            // binding happens.
            try
            {
                //Check user rights
                if (!UserService.Claims.Contains(UserClaimType.GeneralReport))
                {
                    // Close is followed by the warning and a return, so the DataContext assignment
                    // below is never reached for a user without the claim.
                    Close();
                    log.Warn("Window_Loaded", UserService.username, null, "Unauthorized");
                    return;
                }

                // Binding here, rather than in the constructor, ties the filter controls to the
                // same model instance that every query later reads.
                Filters_gr.DataContext = model;
                log.Info("Window_Loaded", UserService.username, $"Model:{model.ToString()}", "Success");
            }
            catch (Exception ex)
            {
                log.Error("Window_Loaded", UserService.username, $"Model:{model.ToString()}", "", ex);
            }
        }

        /// <summary>
        /// Show report.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ShowButton_Click(object sender, RoutedEventArgs e)
        {
            // Rebuilds both top-level data sources from the current filters and refreshes the
            // viewer; per-employee detail is produced later, during rendering, through
            // SetSubDataSource. An invalid model is only logged and nothing is refreshed.
            try
            {
                // The query below dereferences From and To and uses every filter value, so nothing
                // runs unless the model reports itself valid.
                if (model.IsValid)
                {
                    // One context serves this whole click; the employee query is materialised with
                    // ToList inside it before it is disposed.
                    using (WorkingHoursDBContext db = new WorkingHoursDBContext())
                    {
                        //Set data sources
                        reportDataSource.Value = new List<GeneralReportViewModel>() { new GeneralReportViewModel()
                    {
                        // The header row carries the formatted period, the localized column
                        // captions and every column-visibility flag, including Cumulative; the
                        // report reads it as a one-row dataset, hence the single-item list.
                        From = model.From.Value.ToLongDateString(),
                        To = model.To.Value.ToLongDateString(),
                        TableHeaderRegular = Reports.GeneralReport_TableHeader_Regular,
                        TableHeaderBreaks = Reports.GeneralReport_TableHeader_Breaks,
                        TableHeaderOfficialLeaves = Reports.GeneralReport_TableHeader_OfficialLeaves,
                        TableHeaderPrivateLeaves = Reports.GeneralReport_TableHeader_PrivateLeaves,
                        TableHeaderDate = Reports.GeneralReport_TableHeader_Date,
                        TableHeaderEntrance = Reports.GeneralReport_TableHeader_Entrance,
                        TableHeaderExit = Reports.GeneralReport_TableHeader_Exit,
                        TableHeaderEarlyLate = Reports.GeneralReport_TableHeader_EarlyLate,
                        TableHeaderNotice = Reports.GeneralReport_TableHeader_Notice,
                        TableHeaderOvertime = Reports.GeneralReport_TableHeader_Overtime,
                        TableHeaderHoliday = Reports.GeneralReport_TableHeader_Holiday,
                        TableHeaderSunday = Reports.GeneralReport_TableHeader_Sunday,
                        TableHeaderNightTime = Reports.GeneralReport_TableHeader_NightTime,
                        TableHeaderTotal = Reports.GeneralReport_TableHeader_Total,
                        TableFooterBreaks = Reports.GeneralReport_TableFooter_Breaks,
                        TableFooterOfficialLeaves = Reports.GeneralReport_TableFooter_OfficialLeaves,
                        TableFooterPrivateLeaves = Reports.GeneralReport_TableFooter_PrivateLeaves,
                        TableHeaderDescription = Reports.GeneralReport_TableHeader_Description,
                        Breaks = model.Break,
                        OfficialLeaves = model.Official,
                        PrivateLeaves = model.Private,
                        EntranceEarlyLate = model.EntranceEarlyLate,
                        ExitEarlyLate = model.ExitEarlyLate,
                        Overtime = model.Overtime,
                        Holiday = model.Holiday,
                        Sunday = model.Sunday,
                        NightTime = model.NightTime,
                        Description = model.Description,
                        Cumulative = model.Cumulative,
                    } };

                        // Employed must equal the negation of Unemployed: with Unemployed
                        // unchecked only employed staff are listed, with it checked only those no
                        // longer employed.
                        IQueryable<Employee> result = db.Employees.Where(em => em.Employed == !model.Unemployed);

                        #region Count active days for each employee
                        // With EmptyDays on, no attendance filter is applied, so employees without
                        // any entrance in the period still get a (possibly empty) section.
                        if (!model.EmptyDays)
                        {
                            // The period test is Created > From and Created < To + 1 day, which
                            // covers the whole of the To day; From is compared with a strict
                            // greater-than.
                            if (!model.OnlyHolidays)
                            {
                                // Keeps only employees who have at least one non-removed regular
                                // entrance inside the period.
                                result = result.Where(em => em.Events.Any(ev => !ev.Removed && ev.EmployeeId == em.Id && ev.Type == EventType.RegularEntrance && ev.Created > model.From && ev.Created < DbFunctions.AddDays(model.To, 1)));
                            }
                            else
                            {
                                // Same test as above, plus the entrance's calendar day must match
                                // a Holidays row (both sides truncated to the date), so only
                                // employees who entered on a holiday remain.
                                result = result
                                    .Where(em => em.Events.Any(ev => !ev.Removed && ev.EmployeeId == em.Id && ev.Type == EventType.RegularEntrance && ev.Created > model.From && ev.Created < DbFunctions.AddDays(model.To, 1)
                                    && db.Holidays.Any(h => DbFunctions.TruncateTime(h.Date) == DbFunctions.TruncateTime(ev.Created))));
                            }
                        }
                        #endregion
                        #region Add new filters
                        // Id 0 is the "all" placeholder inserted in the constructor, so the
                        // employee filter only applies to a real selection.
                        if (model.EmployeeId != 0)
                        {
                            result = result.Where(em => em.Id == model.EmployeeId);
                        }
                        // Same placeholder rule: BusinessUnitId 0 means every business unit.
                        if (model.BusinessUnitId != 0)
                        {
                            result = result.Where(em => em.BusinessUnitId == model.BusinessUnitId);
                        }
                        // Same placeholder rule: WorkPositionId 0 means every work position.
                        if (model.WorkPositionId != 0)
                        {
                            result = result.Where(em => em.WorkPositionId == model.WorkPositionId);
                        }
                        #endregion

                        // Projects each employee to the id, "Name Surname" and personal number;
                        // EmployeeId is what each GeneralSubreport later hands back to
                        // SetSubDataSource. Sorting is by the concatenated name, and ToList runs
                        // the query before the context is disposed.
                        reportItemsDataSource.Value = result
                            .Select(em => new GeneralReportItemViewModel()
                            {
                                EmployeeId = em.Id,
                                EmployeeName = em.Name + " " + em.Surname,
                                EmployeePersonalNumber = em.PersonalNumber,
                            })
                            .OrderBy(em => em.EmployeeName)
                            .ToList();

                        // Re-renders with the new values; while rendering, the viewer raises
                        // SubreportProcessing, which builds each employee's detail in
                        // SetSubDataSource.
                        Report_rv.RefreshReport();
                    }

                    // Success is logged only when the model was valid; the else branch logs the
                    // same model as an error without an exception.
                    log.Info("ShowButton_Click", UserService.username, $"Model:{model.ToString()}", "Success");
                }
                else
                {
                    // Nothing is refreshed in this case, so the viewer keeps showing the previous
                    // result.
                    log.Error("ShowButton_Click", UserService.username, $"Model:{model.ToString()}", "Not valid model", null);
                }
            }
            catch (Exception ex)
            {
                // Any query or report error is swallowed after logging, leaving the previous
                // report on screen.
                log.Error("ShowButton_Click", UserService.username, $"Model:{model.ToString()}", "", ex);
            }
        }

        //// REPORT METHODS ///////////////////////////////////////////////////////////////////////////////////////////

        private void Report_Load(object sender, EventArgs e)
        {
            // Handler for the viewer's Load event. On the first call it names and fills both data
            // sources with a header row and an empty item list, registers them and the subreport
            // handler, sets the embedded RDLC and renders. isReportLoaded stops a later Load from
            // registering everything a second time.
            try
            {
                // Without this guard a repeated Load would add the data sources and the
                // SubreportProcessing handler again, so each subreport would be filled twice.
                if (!isReportLoaded)
                {
                    //Create empty source
                    reportDataSource.Name = "GeneralReportDataset";
                    // Built from the constructor's default filters so the empty report can show
                    // its headers before the first Show click; unlike ShowButton_Click this
                    // version does not set Cumulative.
                    reportDataSource.Value = new List<GeneralReportViewModel>() { new GeneralReportViewModel()
                    {
                        From = model.From.Value.ToLongDateString(),
                        To = model.To.Value.ToLongDateString(),
                        TableHeaderRegular = Reports.GeneralReport_TableHeader_Regular,
                        TableHeaderBreaks = Reports.GeneralReport_TableHeader_Breaks,
                        TableHeaderOfficialLeaves = Reports.GeneralReport_TableHeader_OfficialLeaves,
                        TableHeaderPrivateLeaves = Reports.GeneralReport_TableHeader_PrivateLeaves,
                        TableHeaderDate = Reports.GeneralReport_TableHeader_Date,
                        TableHeaderEntrance = Reports.GeneralReport_TableHeader_Entrance,
                        TableHeaderExit = Reports.GeneralReport_TableHeader_Exit,
                        TableHeaderEarlyLate = Reports.GeneralReport_TableHeader_EarlyLate,
                        TableHeaderNotice = Reports.GeneralReport_TableHeader_Notice,
                        TableHeaderOvertime = Reports.GeneralReport_TableHeader_Overtime,
                        TableHeaderHoliday = Reports.GeneralReport_TableHeader_Holiday,
                        TableHeaderSunday = Reports.GeneralReport_TableHeader_Sunday,
                        TableHeaderNightTime = Reports.GeneralReport_TableHeader_NightTime,
                        TableHeaderTotal = Reports.GeneralReport_TableHeader_Total,
                        TableFooterBreaks = Reports.GeneralReport_TableFooter_Breaks,
                        TableFooterOfficialLeaves = Reports.GeneralReport_TableFooter_OfficialLeaves,
                        TableFooterPrivateLeaves = Reports.GeneralReport_TableFooter_PrivateLeaves,
                        TableHeaderDescription = Reports.GeneralReport_TableHeader_Description,
                        Breaks = model.Break,
                        OfficialLeaves = model.Official,
                        PrivateLeaves = model.Private,
                        EntranceEarlyLate = model.EntranceEarlyLate,
                        ExitEarlyLate = model.ExitEarlyLate,
                        Description = model.Description,
                        Overtime = model.Overtime,
                        Holiday = model.Holiday,
                        Sunday = model.Sunday,
                        NightTime = model.NightTime,
                    } };
                    // These Name values must match the dataset names in GeneralReport.rdlc;
                    // ShowButton_Click only swaps Value and relies on these names.
                    reportItemsDataSource.Name = "GeneralReportItemDataset";
                    // An empty list makes the first render show headers with no employee sections.
                    reportItemsDataSource.Value = new List<GeneralReportItemViewModel>();

                    //Subscribe
                    Report_rv.LocalReport.DataSources.Add(reportDataSource);
                    // Subscribed only here, guarded by isReportLoaded, so each subreport request
                    // reaches SetSubDataSource exactly once.
                    Report_rv.LocalReport.SubreportProcessing += new SubreportProcessingEventHandler(SetSubDataSource);
                    // The order of data sources in the collection does not matter; the report
                    // binds them by Name.
                    Report_rv.LocalReport.DataSources.Add(reportItemsDataSource);
                    // Loads the report definition from the assembly's embedded resources, so the
                    // resource name must follow the project's default namespace and folder.
                    Report_rv.LocalReport.ReportEmbeddedResource = "WorkingHours.Reports.GeneralReport.rdlc";
                    // The initial render happens before any Show click, using the placeholder
                    // header and the empty item list.
                    Report_rv.RefreshReport();
                    // Set only after every step succeeded; if an earlier step throws, the flag
                    // stays false and the next Load repeats the setup.
                    isReportLoaded = true;
                    log.Info("Report_Load", UserService.username, $"Model:{model.ToString()}", "Success");
                }
                else
                {
                    // A repeated Load reaches this branch and changes nothing.
                    log.Warn("Report_Load", UserService.username, $"Model:{model.ToString()}", "Report already loaded");
                }
            }
            catch (Exception ex)
            {
                log.Error("Report_Load", UserService.username, $"Model:{model.ToString()}", "", ex);
            }
        }

        /// <summary>
        /// Feeds each subreport with its data sources by ReportPath. GeneralSubreport rebuilds
        /// subreportContainer for the employee id it receives; the break and leave cases read
        /// Items[Index] from that container, so they only work after their parent GeneralSubreport
        /// has run for the same employee. Any exception is logged and the subreport gets no data.
        /// </summary>
        public void SetSubDataSource(object sender, SubreportProcessingEventArgs e)
        {
            try
            {
                // Resets the rendering thread's culture to the application defaults so dates ("g"
                // format) and numbers in this subreport's data match the rest of the application.
                Thread.CurrentThread.CurrentCulture = CultureInfo.DefaultThreadCurrentCulture;
                Thread.CurrentThread.CurrentUICulture = CultureInfo.DefaultThreadCurrentUICulture;

                // An unknown ReportPath falls through the switch without adding data sources.
                switch (e.ReportPath)
                {
                    #region Subreports
                    // Parameter order matters here: the first parameter's first value must be the
                    // employee id as text.
                    case "GeneralSubreport":
                        // int.Parse throws on a missing or non-numeric value; the catch below logs
                        // it and the employee section stays empty.
                        int employeeId = int.Parse(e.Parameters.First().Values.First());
                        var generalSubreportDataSource = new ReportDataSource();
                        var generalSubreportItemDataSource = new ReportDataSource();
                        // Overwrites subreportContainer, so any break or leave subreport requested
                        // afterwards reads this employee's rows.
                        CreateContainer(employeeId);
                        generalSubreportDataSource.Name = "GeneralSubreportDataset";
                        // The summary model is wrapped in a one-item list because a report dataset
                        // needs an enumerable.
                        generalSubreportDataSource.Value = new List<GeneralSubreportViewModel>() { subreportContainer.Model };
                        generalSubreportItemDataSource.Name = "GeneralSubreportItemDataset";
                        // Each item's Index equals its position in Items, which is what the nested
                        // subreports pass back as their "Index" parameter.
                        generalSubreportItemDataSource.Value = subreportContainer.Items;
                        e.DataSources.Add(generalSubreportDataSource);
                        e.DataSources.Add(generalSubreportItemDataSource);
                        break;

                    // Break details for one day row of the current employee.
                    case "BreakSubreport":
                        var breakSubreportDataSource = new ReportDataSource();
                        var breakSubreportItemDataSource = new ReportDataSource();
                        // Looks the parameter up by name; if it is missing the null reaches
                        // int.Parse, which throws and is logged by the catch.
                        int index = int.Parse(e.Parameters.FirstOrDefault(p => p.Name == "Index")?.Values.FirstOrDefault());
                        breakSubreportDataSource.Name = "BreakSubreportDataset";
                        // Relies on Items[i].Index == i, which CreateContainer keeps in every
                        // path, including after the re-sort when empty days are added.
                        breakSubreportDataSource.Value = new List<GeneralSubreportBreakViewModel>() { subreportContainer.Items[index].BreakModel };
                        breakSubreportItemDataSource.Name = "BreakSubreportItemDataset";
                        breakSubreportItemDataSource.Value = subreportContainer.Items[index].BreakItems;
                        e.DataSources.Add(breakSubreportDataSource);
                        e.DataSources.Add(breakSubreportItemDataSource);
                        break;

                    // Official leave details for one day row; filled by GetOfficialLeaves only
                    // when the Official filter is on, otherwise the lists are empty.
                    case "OfficialLeaveSubreport":
                        var officialLeaveSubreportDataSource = new ReportDataSource();
                        var officialLeaveSubreportItemDataSource = new ReportDataSource();
                        // Same named "Index" lookup as the break case.
                        int officialLeaveIndex = int.Parse(e.Parameters.FirstOrDefault(p => p.Name == "Index")?.Values.FirstOrDefault());
                        officialLeaveSubreportDataSource.Name = "OfficialLeaveSubreportDataset";
                        officialLeaveSubreportDataSource.Value = new List<GeneralSubreportLeaveViewModel>() { subreportContainer.Items[officialLeaveIndex].OfficialLeaveModel };
                        officialLeaveSubreportItemDataSource.Name = "OfficialLeaveSubreportItemDataset";
                        officialLeaveSubreportItemDataSource.Value = subreportContainer.Items[officialLeaveIndex].OfficialLeaveItems;
                        e.DataSources.Add(officialLeaveSubreportDataSource);
                        e.DataSources.Add(officialLeaveSubreportItemDataSource);
                        break;

                    // Private leave details for one day row; filled by GetPrivateLeaves only when
                    // the Private filter is on.
                    case "PrivateLeaveSubreport":
                        var privateLeaveSubreportDataSource = new ReportDataSource();
                        var privateLeaveSubreportItemDataSource = new ReportDataSource();
                        // Same named "Index" lookup as the break case.
                        int privateLeaveIndex = int.Parse(e.Parameters.FirstOrDefault(p => p.Name == "Index")?.Values.FirstOrDefault());
                        privateLeaveSubreportDataSource.Name = "PrivateLeaveSubreportDataset";
                        privateLeaveSubreportDataSource.Value = new List<GeneralSubreportLeaveViewModel>() { subreportContainer.Items[privateLeaveIndex].PrivateLeaveModel };
                        privateLeaveSubreportItemDataSource.Name = "PrivateLeaveSubreportItemDataset";
                        privateLeaveSubreportItemDataSource.Value = subreportContainer.Items[privateLeaveIndex].PrivateLeaveItems;
                        e.DataSources.Add(privateLeaveSubreportDataSource);
                        e.DataSources.Add(privateLeaveSubreportItemDataSource);
                        break;
                        #endregion
                }
            }
            catch (Exception ex)
            {
                // Errors from CreateContainer, which rethrows, end up here too and are logged
                // against the subreport path.
                log.Error("SetSubDataSource", UserService.username, $"Subreport:{e.ReportPath}", "", ex);
            }
        }

        /// <summary>
        /// Builds subreportContainer for one employee: one row per regular entrance in the period
        /// with its matched exit, early/late marks, breaks, leaves and the split of worked minutes
        /// into regular, overtime, holiday, Sunday and night time. Leave-day rows and, when
        /// requested, rows for dates without attendance follow. Running sums become the summary
        /// model. Every row's Index matches its list position.
        /// </summary>
        private void CreateContainer(int employeeId)
        {
            try
            {
                using (WorkingHoursDBContext db = new WorkingHoursDBContext())
                {
                    #region Generate entrances (all or only near holidays)
                    // Stays empty unless the empty-days branch fills it, so the later loop over it
                    // adds nothing in other cases.
                    List<DateTime> emptyDates = new List<DateTime>();
                    // Stays empty when OnlyHolidays is set, so no leave rows are added then even
                    // with Leaves on.
                    List<LeaveDay> leaveDays = new List<LeaveDay>();
                    List<Event> entrances;
                    // The entrance queries mirror the employee filter in ShowButton_Click; Include
                    // loads each event's WorkingSchedule, which the loop reads for every entrance.
                    if (!model.OnlyHolidays)
                    {
                        entrances = db.Events.Include(ev => ev.WorkingSchedule).Where(ev => !ev.Removed && ev.EmployeeId == employeeId && ev.Type == EventType.RegularEntrance && ev.Created > model.From && ev.Created < DbFunctions.AddDays(model.To, 1)).OrderBy(ev => ev.Created).ToList();
                    }
                    else
                    {
                        // Keeps only entrances whose calendar day matches a Holidays row; results
                        // are ordered by time, so rows come out chronologically.
                        entrances = db.Events.Include(ev => ev.WorkingSchedule).Where(ev => !ev.Removed && ev.EmployeeId == employeeId && ev.Type == EventType.RegularEntrance && ev.Created > model.From && ev.Created < DbFunctions.AddDays(model.To, 1) && db.Holidays.Any(h => DbFunctions.TruncateTime(h.Date) == DbFunctions.TruncateTime(ev.Created))).OrderBy(ev => ev.Created).ToList();
                    }
                    #endregion
                    #region Generate leave days
                    // Leave days are needed for two reasons: to show them as rows (Leaves) and to
                    // exclude their dates from the empty-day list. Both require OnlyHolidays off,
                    // and the second also requires Cumulative off.
                    if ((model.Leaves && !model.OnlyHolidays) || (model.EmptyDays && !model.OnlyHolidays && !model.Cumulative))
                    {
                        // Compares only the date part, so a leave day on the To date is included:
                        // the range is From to To inclusive.
                        leaveDays = db.LeaveDays.Where(l => l.Leave.EmployeeId == employeeId && DbFunctions.TruncateTime(l.Date) >= model.From && DbFunctions.TruncateTime(l.Date) <= model.To).ToList();
                        // Cumulative or OnlyHolidays reports never list days without attendance.
                        if (model.EmptyDays && !model.OnlyHolidays && !model.Cumulative)
                        {
                            // One date per day from From to To inclusive: for a three-day range To
                            // − From is 2 days, so Range(0, 3) yields offsets 0, 1 and 2.
                            emptyDates = Enumerable.Range(0, 1 + (model.To.Value - model.From.Value).Days).Select(offset => model.From.Value.AddDays(offset)).ToList();
                            // Iterates over a copy because removing from the list being enumerated
                            // would throw.
                            foreach (DateTime date in emptyDates.ToList())
                            {
                                // A date stops counting as empty if it has an entrance or a leave
                                // day, compared by calendar date only.
                                if (entrances.Any(e => e.Created.Date == date.Date) || leaveDays.Any(l => l.Date.Date == date.Date))
                                {
                                    emptyDates.Remove(date);
                                }
                            }
                        }
                    }
                    #endregion

                    // Replaces the shared container for this employee; the break and leave
                    // subreports read it until the next call.
                    subreportContainer = new GeneralSubreportContainerViewModel()
                    {
                        Model = new GeneralSubreportViewModel(),
                        Items = new List<GeneralSubreportItemViewModel>(),
                    };
                    // Running totals across all rows, in minutes. The break sum is an int because
                    // GetBreaks returns whole minutes.
                    double sum = 0;
                    int breakSum = 0;
                    double sumOfficial = 0, sumPrivate = 0;
                    double overtime = 0, holidaySum = 0, sunday = 0, nightTime = 0;
                    // Row position counter; it keeps rising through entrance, leave and empty-date
                    // rows so Index matches list position.
                    int index = 0;
                    #region Fill report
                    // Each entrance produces exactly one row, whether or not a matching exit
                    // exists.
                    foreach (Event entrance in entrances)
                    {
                        // All nested models and lists are created up front so the break and leave
                        // subreports always find non-null data, even for a day without an exit.
                        GeneralSubreportItemViewModel item = new GeneralSubreportItemViewModel()
                        {
                            BreakModel = new GeneralSubreportBreakViewModel(),
                            BreakItems = new List<GeneralSubreportBreakItemViewModel>(),
                            OfficialLeaveModel = new GeneralSubreportLeaveViewModel(),
                            OfficialLeaveItems = new List<GeneralSubreportLeaveItemViewModel>(),
                            PrivateLeaveModel = new GeneralSubreportLeaveViewModel(),
                            PrivateLeaveItems = new List<GeneralSubreportLeaveItemViewModel>(),
                        };
                        // The next entrance is searched without the period limit, so the last
                        // entrance in the range can still be bounded by one after To.
                        Event nextEntrance = db.Events.Where(ev => !ev.Removed && ev.EmployeeId == employeeId && ev.Type == EventType.RegularEntrance && ev.Created > entrance.Created && ev.Id != entrance.Id).OrderBy(ev => ev.Created).FirstOrDefault();
                        // The right-hand date is computed in memory and sent as a constant; the
                        // holiday's date is truncated in the database.
                        Holiday holiday = db.Holidays.FirstOrDefault(h => DbFunctions.TruncateTime(h.Date) == entrance.Created.Date);
                        bool isHoliday = holiday != null;
                        // Taken from the schedule attached to the entrance event, not from the
                        // employee's current schedule.
                        bool isWorkingDay = entrance.WorkingSchedule.Working;
                        // Sunday is decided from the calendar, independently of the schedule.
                        bool isSunday = entrance.Created.Date.DayOfWeek == DayOfWeek.Sunday;

                        // Non-working days still get a row; the notice marks them and the time
                        // goes to the overtime, holiday or Sunday bucket later.
                        if (!isWorkingDay)
                        {
                            item.RegularNotice = Reports.GeneralReport_NotWorkingDay;
                        }
                        // When the day is a working day the notice was null, and concatenating
                        // with null yields just the newline and the holiday text.
                        if (isHoliday)
                        {
                            item.RegularNotice += "\n" + Reports.GeneralReport_Holiday + ": " + holiday.Name;
                        }

                        #region Save entrance
                        // The exit is the earliest regular exit after the entrance; when another
                        // entrance follows, it must also come before that one, so an entrance with
                        // no exit of its own gets "no exit".
                        Event exit;
                        if (nextEntrance == null)
                        {
                            // With no later entrance, any later regular exit is accepted, however
                            // far after the period it lies.
                            exit = db.Events.Where(ev => !ev.Removed && ev.EmployeeId == employeeId && ev.Type == EventType.RegularExit && ev.Created > entrance.Created).OrderBy(ev => ev.Created).FirstOrDefault();
                        }
                        else
                        {
                            exit = db.Events.Where(ev => !ev.Removed && ev.EmployeeId == employeeId && ev.Type == EventType.RegularExit && ev.Created > entrance.Created && ev.Created < nextEntrance.Created).OrderBy(ev => ev.Created).FirstOrDefault();
                        }
                        // These flags record the classification from EventService; they decide
                        // later whether start and finish snap to the schedule and whether overtime
                        // is counted.
                        bool regularEntranceEarly = false;
                        bool regularEntranceLate = false;
                        bool regularExitEarly = false;
                        bool regularExitLate = false;

                        // The DateTime is kept for sorting when empty dates are merged in; the
                        // string is the displayed value in the culture's short date and time ("g")
                        // pattern.
                        item.RegularEntranceDate = entrance.Created;
                        item.RegularEntrance = entrance.Created.ToString("g");
                        // Early/late is only evaluated on working days; on other days the columns
                        // stay empty and the flags stay false.
                        if (isWorkingDay)
                        {
                            // Flexible schedules have no case, so they never get early or late
                            // marks.
                            switch (entrance.WorkingSchedule.Type)
                            {
                                case WorkingHourType.Fixed:
                                    // The second argument distinguishes the fixed case from the
                                    // partly flexible one below; the early/late test itself lives
                                    // in EventService.
                                    if (EventService.EarlyRegularEntrance(entrance, true))
                                    {
                                        if (model.EntranceEarlyLate)
                                        {
                                            // Duration() makes the gap positive: scheduled start
                                            // 8:00 and entrance 7:35 give 0:25, shown as "-0:25".
                                            // The flag is set even when the column is hidden,
                                            // because overtime uses it.
                                            TimeSpan timeSpan = new TimeSpan(entrance.WorkingSchedule.StartHour.Value, entrance.WorkingSchedule.StartMinute.Value, 0).Subtract(entrance.Created.TimeOfDay).Duration();
                                            item.RegularEntranceEarlyLate = "-" + (int)timeSpan.TotalHours + ":" + timeSpan.Minutes.ToString("00");
                                        }
                                        regularEntranceEarly = true;
                                    }
                                    else if (EventService.LateRegularEntrance(entrance))
                                    {
                                        if (model.EntranceEarlyLate)
                                        {
                                            // Entrance minus scheduled start: entrance 8:10
                                            // against 8:00 gives "+0:10".
                                            TimeSpan timeSpan = entrance.Created.TimeOfDay.Subtract(new TimeSpan((int)entrance.WorkingSchedule.StartHour, (int)entrance.WorkingSchedule.StartMinute, 0));
                                            item.RegularEntranceEarlyLate = "+" + (int)timeSpan.TotalHours + ":" + timeSpan.Minutes.ToString("00");
                                        }
                                        regularEntranceLate = true;
                                    }
                                    break;
                                // Partly flexible schedules mark early entrances like fixed ones,
                                // but a late entrance is only shown beyond the allowed offset.
                                case WorkingHourType.PartlyFlexible:
                                    // Early entrance sets regularEntranceEarly, which later adds
                                    // the early minutes to overtime.
                                    if (EventService.EarlyRegularEntrance(entrance, false))
                                    {
                                        if (model.EntranceEarlyLate)
                                        {
                                            TimeSpan timeSpan = new TimeSpan(entrance.WorkingSchedule.StartHour.Value, entrance.WorkingSchedule.StartMinute.Value, 0).Subtract(entrance.Created.TimeOfDay).Duration();
                                            item.RegularEntranceEarlyLate = "-" + (int)timeSpan.TotalHours + ":" + timeSpan.Minutes.ToString("00");
                                        }
                                        regularEntranceEarly = true;
                                    }
                                    else if (AppLicenceService.hasOffsetEntrancePartlyFlexible && EventService.LateRegularEntrance(entrance) && model.EntranceEarlyLate && entrance.WorkingSchedule.UseOffsetEntrance)
                                    {
                                        // Reached only with the licence flag, the schedule's
                                        // UseOffsetEntrance and the column visible; this branch
                                        // never sets regularEntranceLate.
                                        TimeSpan timeSpan = entrance.Created.TimeOfDay.Subtract(new TimeSpan((int)entrance.WorkingSchedule.StartHour, (int)entrance.WorkingSchedule.StartMinute, 0));
                                        // Only lateness past the offset is shown: start 8:00,
                                        // offset 30 and entrance 8:45 give 45 minutes, of which 15
                                        // exceed it.
                                        if (timeSpan.TotalMinutes > (double)entrance.WorkingSchedule.OffsetEntrance)
                                        {
                                            double overTimeSpan = timeSpan.TotalMinutes - (int)entrance.WorkingSchedule.OffsetEntrance;
                                            // Splits whole minutes into hours and minutes: 15
                                            // minutes become "+0:15", 75 would become "+1:15".
                                            item.RegularEntranceEarlyLate = "+" + (int)overTimeSpan / 60 + ":" + ((int)overTimeSpan % 60).ToString("00");
                                        }
                                    }
                                    break;
                            }
                        }
                        // Without an exit the row keeps only its entrance and notice; no time,
                        // breaks or leaves are computed, and nothing is added to the sums.
                        if (exit == null)
                        {
                            // Appended with a newline so it follows any non-working or holiday
                            // notice already set.
                            item.RegularNotice += "\n" + Reports.GeneralReport_NoExit;
                        }
                        else
                        {
                            // The exit's own WorkingSchedule decides its early/late status, which
                            // may differ from the entrance's schedule.
                            item.RegularExit = exit.Created.ToString("g");
                            // Exits on non-working days get no early/late marks.
                            if (exit.WorkingSchedule.Working)
                            {
                                // Flexible schedules have no case here either.
                                switch (exit.WorkingSchedule.Type)
                                {
                                    case WorkingHourType.Fixed:
                                        // Scheduled end minus exit time: end 16:00 and exit 15:40
                                        // give "-0:20".
                                        if (EventService.EarlyRegularExit(exit))
                                        {
                                            if (model.ExitEarlyLate)
                                            {
                                                // No Duration() here; the early test is expected to
                                                // leave this difference positive.
                                                TimeSpan timeSpan = new TimeSpan(exit.WorkingSchedule.EndHour.Value, exit.WorkingSchedule.EndMinute.Value, 0).Subtract(exit.Created.TimeOfDay);
                                                item.RegularExitEarlyLate = "-" + (int)timeSpan.TotalHours + ":" + timeSpan.Minutes.ToString("00");
                                            }
                                            regularExitEarly = true;
                                        }
                                        else if (EventService.LateRegularExit(exit, true))
                                        {
                                            if (model.ExitEarlyLate)
                                            {
                                                // Exit minus scheduled end: exit 16:45 against 16:00
                                                // gives "+0:45".
                                                TimeSpan timeSpan = exit.Created.TimeOfDay.Subtract(new TimeSpan((int)exit.WorkingSchedule.EndHour, (int)exit.WorkingSchedule.EndMinute, 0));
                                                item.RegularExitEarlyLate = "+" + (int)timeSpan.TotalHours + ":" + timeSpan.Minutes.ToString("00");
                                            }
                                            regularExitLate = true;
                                        }
                                        break;
                                    case WorkingHourType.PartlyFlexible:
                                        // Partly flexible exits are only checked for lateness; an
                                        // early exit is not marked.
                                        if (EventService.LateRegularExit(exit, false))
                                        {
                                            if (model.ExitEarlyLate)
                                            {
                                                TimeSpan timeSpan = exit.Created.TimeOfDay.Subtract(new TimeSpan((int)exit.WorkingSchedule.EndHour, (int)exit.WorkingSchedule.EndMinute, 0));
                                                item.RegularExitEarlyLate = "+" + (int)timeSpan.TotalHours + ":" + timeSpan.Minutes.ToString("00");
                                            }
                                            regularExitLate = true;
                                        }
                                        break;
                                }
                            }
                            #endregion
                            #region Count private exits during working hours fo refilling
                            // Minutes spent out on private exits inside this entrance–exit span;
                            // they are subtracted from the day's total whether or not the Private
                            // column is shown.
                            double privateTimeToRefill = 0;
                            // Only private exits strictly between the entrance and the exit are
                            // considered.
                            foreach (Event privateExit in db.Events.Where(ev => !ev.Removed && ev.EmployeeId == employeeId && ev.Type == EventType.PrivateExit && ev.Created > entrance.Created && ev.Created < exit.Created).ToList())
                            {
                                // Pairs each private exit with the very next event of any type for
                                // this employee.
                                Event end = db.Events.Where(ev => !ev.Removed && ev.EmployeeId == employeeId && ev.Created > privateExit.Created && ev.Id != privateExit.Id).OrderBy(ev => ev.Created).FirstOrDefault();
                                // Only a private entrance closes the interval; if another kind of
                                // event comes next, that exit adds no minutes.
                                if (end?.Type == EventType.PrivateEntrance)
                                {
                                    // Example: a private exit at 10:00 followed by a private
                                    // entrance at 10:40 adds 40 minutes.
                                    privateTimeToRefill += end.Created.Subtract(privateExit.Created).TotalMinutes;
                                }
                            }
                            #endregion
                            #region Get breaks, leaves
                            // Always called, because the returned break minutes are needed for the
                            // additional-break calculation; the Break filter only decides whether
                            // they count toward the summary.
                            int breaks = GetBreaks(employeeId, entrance.Created, exit.Created, item, entrance.WorkingSchedule);
                            // breakSum feeds the summary's BreakTotal, which therefore stays 0:00
                            // when the Break column is off.
                            if (model.Break)
                            {
                                breakSum += breaks;
                            }
                            if (model.Official)
                            {
                                // Each day's official minutes are truncated to whole minutes
                                // before being added.
                                sumOfficial += (int)GetOfficialLeaves(employeeId, entrance.Created, exit.Created, item);
                            }
                            if (model.Private)
                            {
                                // Called only with the Private filter on, so the private leave
                                // subreport rows are empty otherwise; the refill subtraction above
                                // does not depend on this.
                                sumPrivate += (int)GetPrivateLeaves(employeeId, entrance.Created, exit.Created, item);
                            }
                            #endregion
                            #region Correct start and end time
                            // Worked time is measured from these two values, which may be moved
                            // onto the schedule below.
                            DateTime start = entrance.Created;
                            DateTime finish = exit.Created;
                            // On a working, non-holiday day with a fixed schedule, an entrance
                            // flagged neither early nor late counts from the scheduled start: if
                            // 8:03 is not flagged, start becomes 8:00.
                            if (isWorkingDay && !isHoliday && !regularEntranceEarly && !regularEntranceLate && entrance.WorkingSchedule.Type == WorkingHourType.Fixed)
                            {
                                // Keeps the entrance's date and takes only the hour and minute
                                // from the schedule.
                                start = new DateTime(start.Year, start.Month, start.Day, (int)entrance.WorkingSchedule.StartHour, (int)entrance.WorkingSchedule.StartMinute, 0);
                            }
                            // Same rule for the finish, using the end time of the entrance's
                            // schedule.
                            if (isWorkingDay && !isHoliday && !regularExitEarly && !regularExitLate && entrance.WorkingSchedule.Type == WorkingHourType.Fixed)
                            {
                                // The finish keeps the exit's date, so an exit on a later day
                                // keeps that day with the scheduled end time.
                                finish = new DateTime(finish.Year, finish.Month, finish.Day, (int)entrance.WorkingSchedule.EndHour, (int)entrance.WorkingSchedule.EndMinute, 0);
                            }
                            #endregion
                            #region Day time
                            // Raw span between the possibly adjusted start and finish.
                            TimeSpan totalTimeSpan = finish.Subtract(start);
                            // Private-exit time is removed before any overtime or split is
                            // computed: 540 minutes on site with 40 private minutes leaves 500.
                            double totalMinutes = totalTimeSpan.TotalMinutes - privateTimeToRefill;
                            double overtimeMinutes = 0;
                            double holidayMinutes = 0;
                            double sundayMinutes = 0;
                            double nightTimeMinutes = 0;

                            bool overtimeOffsetMinutes = false;
                            int additionalBreaks = 0;

                            // Only ordinary working days are split into regular, overtime and
                            // night time; holidays, Sundays and non-working days put everything
                            // into one bucket in the else branch.
                            if (isWorkingDay && !isHoliday && !isSunday)
                            {
                                // Night time is computed from the times of day only; the
                                // calculation is in EventService.
                                nightTimeMinutes = EventService.CalculateNightTime(start.TimeOfDay, finish.TimeOfDay);
                                // Flexible schedules skip overtime detection, so all their time
                                // outside night time stays regular.
                                if (entrance.WorkingSchedule.Type != WorkingHourType.Flexible)
                                {
                                    // Early-entrance overtime is the gap from the entrance to the
                                    // scheduled start.
                                    if (regularEntranceEarly)
                                    {
                                        TimeSpan earlyEntranceTimeSpan = new TimeSpan(entrance.WorkingSchedule.StartHour.Value, entrance.WorkingSchedule.StartMinute.Value, 0).Subtract(entrance.Created.TimeOfDay);
                                        // A negative gap means the times straddle midnight: start
                                        // 6:00 and entrance 22:00 give −16 hours, and adding 24
                                        // hours yields 8 hours.
                                        if (earlyEntranceTimeSpan.TotalMinutes < 0)
                                        {
                                            earlyEntranceTimeSpan = earlyEntranceTimeSpan.Add(new TimeSpan(24, 0, 0));
                                        }
                                        overtimeMinutes += earlyEntranceTimeSpan.TotalMinutes;
                                    }
                                    // Late-exit overtime is the gap from the scheduled end to the
                                    // exit, using the exit's own schedule.
                                    if (regularExitLate)
                                    {
                                        // Same midnight correction as above for a negative
                                        // difference.
                                        TimeSpan lateExitTimeSpan = exit.Created.TimeOfDay.Subtract(new TimeSpan((int)exit.WorkingSchedule.EndHour, (int)exit.WorkingSchedule.EndMinute, 0));
                                        if (lateExitTimeSpan.TotalMinutes < 0)
                                        {
                                            lateExitTimeSpan = lateExitTimeSpan.Add(new TimeSpan(24, 0, 0));
                                        }
                                        overtimeMinutes += lateExitTimeSpan.TotalMinutes;
                                    }
                                    // Caps overtime at the time actually worked, so the regular
                                    // total below cannot go negative from this part.
                                    if (overtimeMinutes > totalMinutes)
                                    {
                                        overtimeMinutes = totalMinutes;
                                    }
                                    // Break minutes beyond the allowed total count as additional
                                    // breaks: 45 minutes taken against 30 allowed give 15.
                                    if (entrance.WorkingSchedule.BreakTotal != null)
                                    {
                                        additionalBreaks = Math.Max(0, breaks - (int)entrance.WorkingSchedule.BreakTotal);
                                    }
                                    // For partly flexible schedules, time beyond the required
                                    // daily hours also becomes overtime.
                                    if (entrance.WorkingSchedule.Type == WorkingHourType.PartlyFlexible)
                                    {
                                        // TotalHours is truncated before multiplying: a value of 8
                                        // gives 480 required minutes.
                                        int totalInMinutes = (int)entrance.WorkingSchedule.TotalHours * 60;
                                        // Worked minutes not already counted as overtime, less
                                        // additional breaks.
                                        double minusMinutes = totalMinutes - overtimeMinutes - additionalBreaks;
                                        // Example: 540 worked, no overtime yet, 15 additional
                                        // break minutes and 480 required leave 525, so 45 minutes
                                        // are added to overtime.
                                        if (minusMinutes >= totalInMinutes)
                                        {
                                            overtimeMinutes += minusMinutes - totalInMinutes;
                                        }
                                        else
                                        {
                                            // A shortfall is not subtracted; it only sets the
                                            // notice flag for the row.
                                            item.RegularTotalNotice = true;
                                        }
                                        if (entrance.WorkingSchedule.OffsetOvertime != null)
                                        {
                                            // The overtime notice only marks overtime beyond the
                                            // schedule's OffsetOvertime; it does not change any
                                            // total.
                                            overtimeOffsetMinutes = overtimeMinutes > (double)entrance.WorkingSchedule.OffsetOvertime;
                                        }
                                    }
                                }
                                // Regular time is what remains after overtime and night time are
                                // removed.
                                totalMinutes -= overtimeMinutes + nightTimeMinutes;
                                // Additional breaks are deducted from regular time only when both
                                // the licence and the application setting allow it.
                                if (AppLicenceService.hasAdditionalBreaksMinusTotal && AppSettings.additionalBreaksMinusTotal)
                                {
                                    totalMinutes -= additionalBreaks;
                                }
                            }
                            else
                            {
                                // Holiday wins over Sunday, and Sunday over plain non-working
                                // days; every minute goes into exactly one bucket.
                                if (isHoliday)
                                {
                                    // On a holiday the whole day, including any night time, counts
                                    // as holiday time; night time is not computed in this branch.
                                    holidayMinutes = totalMinutes;
                                }
                                else if (isSunday)
                                {
                                    sundayMinutes = totalMinutes;
                                }
                                else
                                {
                                    overtimeMinutes = totalMinutes;
                                }
                                // Nothing from these days counts as regular time.
                                totalMinutes = 0;
                            }
                            #endregion
                            #region Save
                            // Formats fractional minutes as h:mm:ss: 125.5 gives 2 hours, "05"
                            // minutes and 0.5 × 60 = "30" seconds, so "2:05:30".
                            item.RegularTotal = string.Format("{0}:{1}:{2}", (int)totalMinutes / 60, ((int)totalMinutes % 60).ToString("00"), ((int)(((totalMinutes % 60) - ((int)totalMinutes % 60)) * 60)).ToString("00"));
                            item.RegularOvertime = string.Format("{0}:{1}:{2}", (int)overtimeMinutes / 60, ((int)overtimeMinutes % 60).ToString("00"), ((int)(((overtimeMinutes % 60) - ((int)overtimeMinutes % 60)) * 60)).ToString("00"));
                            item.RegularHoliday = string.Format("{0}:{1}:{2}", (int)holidayMinutes / 60, ((int)holidayMinutes % 60).ToString("00"), ((int)(((holidayMinutes % 60) - ((int)holidayMinutes % 60)) * 60)).ToString("00"));
                            item.RegularSunday = string.Format("{0}:{1}:{2}", (int)sundayMinutes / 60, ((int)sundayMinutes % 60).ToString("00"), ((int)(((sundayMinutes % 60) - ((int)sundayMinutes % 60)) * 60)).ToString("00"));
                            item.RegularNightTime = string.Format("{0}:{1}:{2}", (int)nightTimeMinutes / 60, ((int)nightTimeMinutes % 60).ToString("00"), ((int)(((nightTimeMinutes % 60) - ((int)nightTimeMinutes % 60)) * 60)).ToString("00"));
                            // Only partly flexible schedules with an OffsetOvertime ever set this
                            // to true.
                            item.RegularOvertimeNotice = overtimeOffsetMinutes;
                            overtime += overtimeMinutes;
                            holidaySum += holidayMinutes;
                            sunday += sundayMinutes;
                            nightTime += nightTimeMinutes;
                            // Only rows with an exit add to the sums.
                            sum += totalMinutes;
                            #endregion
                        }
                        // Set after the exit branch, so rows without an exit also get their
                        // position.
                        item.Index = index;
                        log.Debug("CreateContainer", UserService.username, $"Item:{item.ToString()}", "Success: Entrance");
                        subreportContainer.Items.Add(item);
                        index++;
                    }
                    #endregion

                    #region Add leaves
                    // leaveDays is empty when OnlyHolidays is set, so this loop then adds nothing.
                    if (model.Leaves)
                    {
                        foreach (LeaveDay leaveDay in leaveDays)
                        {
                            // Notice text is the leave type and the day type, converted from their
                            // codes.
                            string regularNotice = LeaveTypeToStringConverter.ConvertFromCode(leaveDay.Type) + " : " + LeaveDayTypeToStringConverter.ConvertFromCode(leaveDay.DayType);
                            // Leave rows get their own Index and empty nested models so the break
                            // and leave subreports still find data for them.
                            GeneralSubreportItemViewModel item = new GeneralSubreportItemViewModel()
                            {
                                Index = index,
                                RegularEntranceDate = leaveDay.Date,
                                RegularEntrance = leaveDay.Date.ToString("g"),
                                RegularNotice = regularNotice,
                                RegularTotal = ((int)leaveDay.TotalHours) + ":" + ((int)((leaveDay.TotalHours * 60) % 60)).ToString("00"),
                                BreakModel = new GeneralSubreportBreakViewModel(),
                                BreakItems = new List<GeneralSubreportBreakItemViewModel>(),
                                OfficialLeaveModel = new GeneralSubreportLeaveViewModel(),
                                OfficialLeaveItems = new List<GeneralSubreportLeaveItemViewModel>(),
                                PrivateLeaveModel = new GeneralSubreportLeaveViewModel(),
                                PrivateLeaveItems = new List<GeneralSubreportLeaveItemViewModel>(),
                            };
                            // Leave hours count toward the regular grand total: 7.5 hours add 450
                            // minutes and show as "7:30".
                            sum += leaveDay.TotalHours * 60;
                            log.Debug("CreateContainer", UserService.username, $"Item:{item.ToString()}", "Success: Leave");
                            subreportContainer.Items.Add(item);
                            index++;
                        }
                    }
                    #endregion

                    #region Summary
                    // Grand totals use the same h:mm:ss format as the rows.
                    subreportContainer.Model.Total = string.Format("{0}:{1}:{2}", (int)sum / 60, ((int)sum % 60).ToString("00"), ((int)(((sum % 60) - ((int)sum % 60)) * 60)).ToString("00"));
                    subreportContainer.Model.OvertimeTotal = string.Format("{0}:{1}:{2}", (int)overtime / 60, ((int)overtime % 60).ToString("00"), ((int)(((overtime % 60) - ((int)overtime % 60)) * 60)).ToString("00"));
                    subreportContainer.Model.HolidayTotal = string.Format("{0}:{1}:{2}", (int)holidaySum / 60, ((int)holidaySum % 60).ToString("00"), ((int)(((holidaySum % 60) - ((int)holidaySum % 60)) * 60)).ToString("00"));
                    subreportContainer.Model.SundayTotal = string.Format("{0}:{1}:{2}", (int)sunday / 60, ((int)sunday % 60).ToString("00"), ((int)(((sunday % 60) - ((int)sunday % 60)) * 60)).ToString("00"));
                    subreportContainer.Model.NightTimeTotal = string.Format("{0}:{1}:{2}", (int)nightTime / 60, ((int)nightTime % 60).ToString("00"), ((int)(((nightTime % 60) - ((int)nightTime % 60)) * 60)).ToString("00"));
                    // Break total is in whole minutes: 95 becomes "1:35".
                    subreportContainer.Model.BreakTotal = breakSum / 60 + ":" + (breakSum % 60).ToString("00");
                    // Leave totals were truncated to whole minutes per day when added, so the
                    // formatting here shows only hours and minutes.
                    subreportContainer.Model.OfficialTotal = (int)sumOfficial / 60 + ":" + ((int)sumOfficial % 60).ToString("00");
                    subreportContainer.Model.PrivateTotal = (int)sumPrivate / 60 + ":" + ((int)sumPrivate % 60).ToString("00");
                    #endregion
                    #region Sort and add empty dates
                    // Same condition as the one that filled emptyDates; outside it rows stay in
                    // insertion order: entrances chronologically, then leave days.
                    if (model.EmptyDays && !model.OnlyHolidays && !model.Cumulative)
                    {
                        foreach (DateTime date in emptyDates)
                        {
                            // Default notice; replaced when the date is a holiday or, per the
                            // employee's schedule, a non-working day.
                            string notice = Reports.GeneralReport_NoEntrance;
                            // date is midnight, so it matches a holiday whose date truncates to
                            // the same day.
                            Holiday holiday = db.Holidays.FirstOrDefault(h => DbFunctions.TruncateTime(h.Date) == date);
                            if (holiday != null)
                            {
                                notice = Reports.GeneralReport_Holiday + ": " + holiday.Name;
                            }
                            else
                            {
                                // Uses the employee's current schedule, not a per-event schedule,
                                // since there is no event on an empty date.
                                WorkingSchedule workingSchedule = db.Employees.Where(em => em.Id == employeeId).Select(em => em.WorkingSchedule).FirstOrDefault();
                                if (workingSchedule != null)
                                {
                                    // Each weekday is checked against the matching day of that
                                    // schedule; a working day keeps the "no entrance" notice.
                                    switch (date.DayOfWeek)
                                    {
                                        case DayOfWeek.Monday:
                                            if (!workingSchedule.Monday.Working)
                                            {
                                                notice = Reports.GeneralReport_NotWorkingDay;
                                            }
                                            break;
                                        case DayOfWeek.Tuesday:
                                            if (!workingSchedule.Tuesday.Working)
                                            {
                                                notice = Reports.GeneralReport_NotWorkingDay;
                                            }
                                            break;
                                        case DayOfWeek.Wednesday:
                                            if (!workingSchedule.Wednesday.Working)
                                            {
                                                notice = Reports.GeneralReport_NotWorkingDay;
                                            }
                                            break;
                                        case DayOfWeek.Thursday:
                                            if (!workingSchedule.Thursday.Working)
                                            {
                                                notice = Reports.GeneralReport_NotWorkingDay;
                                            }
                                            break;
                                        case DayOfWeek.Friday:
                                            if (!workingSchedule.Friday.Working)
                                            {
                                                notice = Reports.GeneralReport_NotWorkingDay;
                                            }
                                            break;
                                        case DayOfWeek.Saturday:
                                            if (!workingSchedule.Saturday.Working)
                                            {
                                                notice = Reports.GeneralReport_NotWorkingDay;
                                            }
                                            break;
                                        case DayOfWeek.Sunday:
                                            if (!workingSchedule.Sunday.Working)
                                            {
                                                notice = Reports.GeneralReport_NotWorkingDay;
                                            }
                                            break;
                                    }
                                }
                            }

                            // Empty-date rows carry no times; their Index is temporary and is
                            // reassigned after sorting.
                            GeneralSubreportItemViewModel item = new GeneralSubreportItemViewModel()
                            {
                                Index = index,
                                RegularEntranceDate = date,
                                RegularEntrance = date.ToString("g"),
                                RegularNotice = notice,
                                BreakModel = new GeneralSubreportBreakViewModel(),
                                BreakItems = new List<GeneralSubreportBreakItemViewModel>(),
                                OfficialLeaveModel = new GeneralSubreportLeaveViewModel(),
                                OfficialLeaveItems = new List<GeneralSubreportLeaveItemViewModel>(),
                                PrivateLeaveModel = new GeneralSubreportLeaveViewModel(),
                                PrivateLeaveItems = new List<GeneralSubreportLeaveItemViewModel>(),
                            };
                            log.Debug("CreateContainer", UserService.username, $"Item:{item.ToString()}", "Success: Empty date");
                            subreportContainer.Items.Add(item);
                            index++;
                        }
                        // Merges entrance, leave and empty-date rows into one date order.
                        subreportContainer.Items = subreportContainer.Items.OrderBy(i => i.RegularEntranceDate).ToList();
                        // Renumbering after the sort keeps Index equal to list position, which the
                        // break and leave subreports rely on when they index Items.
                        index = 0;
                        foreach (GeneralSubreportItemViewModel item in subreportContainer.Items)
                        {
                            item.Index = index;
                            index++;
                        }
                    }
                    #endregion
                }
                // Logged after the context is disposed; a failure inside logs the same employee id
                // as an error.
                log.Info("CreateContainer", UserService.username, string.Format("Employee id:{0}", employeeId), "Success");
            }
            catch (Exception ex)
            {
                // Logs and rethrows, so the caller's catch in SetSubDataSource also sees the
                // failure.
                log.Error("CreateContainer", UserService.username, string.Format("Employee id:{0}", employeeId), "", ex);
                // The subreport then receives no data sources from SetSubDataSource.
                throw ex;
            }
        }

        /// <summary>
        /// Lists the pause exits strictly between entrance and exit as break rows on the given
        /// item, pairs each with the next event, and sums the paired durations. Sets TotalExceeded
        /// when the sum passes the allowed break total and returns the sum truncated to whole
        /// minutes. Opens its own database context for each day.
        /// </summary>
        private int GetBreaks(int employeeId, DateTime entrance, DateTime exit, GeneralSubreportItemViewModel item, EventWorkingSchedule schedule)
        {
            try
            {
                using (WorkingHoursDBContext db = new WorkingHoursDBContext())
                {
                    // Pause exits strictly inside the entrance–exit span, in time order, so break
                    // rows appear chronologically.
                    List<Event> breaks = db.Events.Where(ev => !ev.Removed && ev.EmployeeId == employeeId && ev.Type == EventType.PauseExit && ev.Created > entrance && ev.Created < exit).OrderBy(ev => ev.Created).ToList();
                    double minutesSum = 0;
                    // The allowed break total is read from the first break's schedule; with no
                    // breaks it is null.
                    int? breakTotal = breaks.FirstOrDefault()?.WorkingSchedule.BreakTotal;
                    // For partly flexible schedules without a fixed total, the maximum break is
                    // used when licensed; otherwise no limit is checked.
                    if (breakTotal == null && schedule.Type == WorkingHourType.PartlyFlexible)
                    {
                        // Both a configured maximum and the licence flag are required.
                        if (schedule.BreakTotalMax != null && AppLicenceService.hasFlexibleBreakPartlyFlexible)
                        {
                            breakTotal = (int)schedule.BreakTotalMax;
                        }
                    }
                    foreach (Event breakExit in breaks)
                    {
                        // The end of a break is the very next event of any type for the employee.
                        Event end = db.Events.Where(ev => !ev.Removed && ev.EmployeeId == employeeId && ev.Created > breakExit.Created && ev.Id != breakExit.Id).OrderBy(ev => ev.Created).FirstOrDefault();
                        // Flexible schedules never mark a break as outside break time; other
                        // schedules ask EventService.
                        GeneralSubreportBreakItemViewModel breakItem = new GeneralSubreportBreakItemViewModel()
                        {
                            Exit = breakExit.Created.ToString("g"),
                            ExitOutside = breakExit.WorkingSchedule.Type == WorkingHourType.Flexible ? false : !EventService.IsInBreakTime(breakExit),
                        };
                        // Only a pause entrance closes the break; otherwise the row keeps just its
                        // exit time and adds no minutes.
                        if (end?.Type == EventType.PauseEntrance)
                        {
                            TimeSpan timeSpan = end.Created.Subtract(breakExit.Created);
                            breakItem.Entrance = end.Created.ToString("g");
                            breakItem.EntranceOutside = end.WorkingSchedule.Type == WorkingHourType.Flexible ? false : !EventService.IsInBreakTime(end);
                            // Shown as hours and minutes: 1 hour 5 minutes becomes "1:05".
                            breakItem.Total = ((int)timeSpan.TotalHours) + ":" + timeSpan.Minutes.ToString("00");
                            minutesSum += timeSpan.TotalMinutes;
                        }
                        log.Debug("GetBreaks", UserService.username, "Item:" + breakItem.ToString(), "Success: Item");
                        item.BreakItems.Add(breakItem);
                    }
                    // Without a limit TotalExceeded stays unset.
                    if (breakTotal != null)
                    {
                        if (minutesSum > breakTotal)
                        {
                            item.BreakModel.TotalExceeded = true;
                        }
                    }
                    // Example: breaks of 20.5 and 15 minutes sum to 35.5, shown as "0:35".
                    item.BreakModel.Total = (int)minutesSum / 60 + ":" + ((int)minutesSum % 60).ToString("00");
                    log.Debug("GetBreaks", UserService.username, string.Format("Employee id:{0};Entrance:{1};Exit:{2}", employeeId, entrance, exit), "Success");
                    // The cast truncates, so 35.5 minutes is returned as 35.
                    return (int)minutesSum;
                }
            }
            catch (Exception ex)
            {
                log.Error("GetBreaks", UserService.username, string.Format("Employee id:{0};Entrance:{1};Exit{2};Item index:{3}", employeeId, entrance, exit, item.Index), "", ex);
                throw ex;
            }
        }

        /// <summary>
        /// Lists the official exits strictly between entrance and exit as rows on the given item.
        /// Each is paired with the next event and the durations are summed. The row's total is set,
        /// and the untruncated minutes are returned to the caller.
        /// </summary>
        private double GetOfficialLeaves(int employeeId, DateTime entrance, DateTime exit, GeneralSubreportItemViewModel item)
        {
            try
            {
                using (WorkingHoursDBContext db = new WorkingHoursDBContext())
                {
                    // Official exits strictly inside the span, in time order.
                    List<Event> officialLeaves = db.Events.Where(ev => !ev.Removed && ev.EmployeeId == employeeId && ev.Type == EventType.OfficialExit && ev.Created > entrance && ev.Created < exit).OrderBy(ev => ev.Created).ToList();
                    double minutesSum = 0;
                    foreach (Event officialLeaveExit in officialLeaves)
                    {
                        // The interval ends at the next event of any type for this employee.
                        Event end = db.Events.Where(ev => !ev.Removed && ev.EmployeeId == employeeId && ev.Created > officialLeaveExit.Created && ev.Id != officialLeaveExit.Id).OrderBy(ev => ev.Created).FirstOrDefault();
                        GeneralSubreportLeaveItemViewModel officialLeaveItem = new GeneralSubreportLeaveItemViewModel()
                        {
                            Exit = officialLeaveExit.Created.ToString("g"),
                        };
                        // Only an official entrance closes the interval; an unpaired exit gets a
                        // row with no entrance and no minutes.
                        if (end?.Type == EventType.OfficialEntrance)
                        {
                            TimeSpan timeSpan = end.Created.Subtract(officialLeaveExit.Created);
                            officialLeaveItem.Entrance = end.Created.ToString("g");
                            officialLeaveItem.Total = ((int)timeSpan.TotalHours) + ":" + timeSpan.Minutes.ToString("00");
                            // Fractional minutes are kept here; the caller truncates the returned
                            // value.
                            minutesSum += timeSpan.TotalMinutes;
                        }
                        log.Debug("GetOfficialLeaves", UserService.username, "Item:" + officialLeaveItem.ToString(), "Success: Item");
                        item.OfficialLeaveItems.Add(officialLeaveItem);
                    }
                    // Example: 90.5 minutes are shown as "1:30".
                    item.OfficialLeaveModel.Total = ((int)minutesSum / 60) + ":" + ((int)minutesSum % 60).ToString("00");
                    log.Debug("GetOfficialLeaves", UserService.username, string.Format("Employee id:{0};Entrance:{1};Exit:{2}", employeeId, entrance, exit), "Success");
                    // Returned untruncated; CreateContainer casts it to int before summing.
                    return minutesSum;
                }
            }
            catch (Exception ex)
            {
                log.Error("GetOfficialLeaves", UserService.username, string.Format("Employee id:{0};Entrance:{1};Exit{2};Item index:{3}", employeeId, entrance, exit, item.Index), "", ex);
                throw ex;
            }
        }

        /// <summary>
        /// Same pairing and summing as GetOfficialLeaves, for private exits closed by private
        /// entrances; its minutes are computed independently of the refill subtraction in
        /// CreateContainer.
        /// </summary>
        private double GetPrivateLeaves(int employeeId, DateTime entrance, DateTime exit, GeneralSubreportItemViewModel item)
        {
            try
            {
                using (WorkingHoursDBContext db = new WorkingHoursDBContext())
                {
                    // Private exits strictly inside the span, in time order.
                    List<Event> privateLeaves = db.Events.Where(ev => !ev.Removed && ev.EmployeeId == employeeId && ev.Type == EventType.PrivateExit && ev.Created > entrance && ev.Created < exit).OrderBy(ev => ev.Created).ToList();
                    double minutesSum = 0;
                    foreach (Event privateLeaveExit in privateLeaves)
                    {
                        // The interval ends at the next event of any type for this employee.
                        Event end = db.Events.Where(ev => !ev.Removed && ev.EmployeeId == employeeId && ev.Created > privateLeaveExit.Created && ev.Id != privateLeaveExit.Id).OrderBy(ev => ev.Created).FirstOrDefault();
                        GeneralSubreportLeaveItemViewModel privateLeaveItem = new GeneralSubreportLeaveItemViewModel()
                        {
                            Exit = privateLeaveExit.Created.ToString("g"),
                        };
                        // Only a private entrance closes the interval; otherwise the row keeps
                        // just its exit time.
                        if (end?.Type == EventType.PrivateEntrance)
                        {
                            TimeSpan timeSpan = end.Created.Subtract(privateLeaveExit.Created);
                            privateLeaveItem.Entrance = end.Created.ToString("g");
                            privateLeaveItem.Total = ((int)timeSpan.TotalHours) + ":" + timeSpan.Minutes.ToString("00");
                            minutesSum += timeSpan.TotalMinutes;
                        }
                        log.Debug("GetPrivateLeaves", UserService.username, "Item:" + privateLeaveItem.ToString(), "Success: Item");
                        item.PrivateLeaveItems.Add(privateLeaveItem);
                    }
                    // Same h:mm formatting as the official leave total.
                    item.PrivateLeaveModel.Total = ((int)minutesSum / 60) + ":" + ((int)minutesSum % 60).ToString("00");
                    log.Debug("GetPrivateLeaves", UserService.username, string.Format("Employee id:{0};Entrance:{1};Exit:{2}", employeeId, entrance, exit), "Success");
                    return minutesSum;
                }
            }
            catch (Exception ex)
            {
                log.Error("GetPrivateLeaves", UserService.username, string.Format("Employee id:{0};Entrance:{1};Exit{2};Item index:{3}", employeeId, entrance, exit, item.Index), "", ex);
                throw ex;
            }
        }

        /// <summary>
        /// Selects the employee whose personal number was typed. Empty text means 0, and when no
        /// employee matches, FirstOrDefault returns 0, which selects the "all employees"
        /// placeholder.
        /// </summary>
        private void PersonalNumber_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // The sender is expected to be a TextBox; the input handlers below restrict its
                // text to digits.
                string text = ((TextBox)sender).Text;
                // Text that still fails int.Parse is logged by the catch, and the selection stays
                // unchanged.
                int personalNumber = !string.IsNullOrEmpty(text) ? int.Parse(text) : 0;
                using (WorkingHoursDBContext db = new WorkingHoursDBContext())
                {
                    // Only the database is searched, so the placeholder's PersonalNumber is never
                    // matched.
                    Employee_sl.SelectedValue = db.Employees.Where(em => em.PersonalNumber == personalNumber).Select(em => em.Id).FirstOrDefault();
                }
            }
            catch (Exception ex)
            {
                log.Error("PersonalNumber_TextChanged", UserService.username, null, "", ex);
            }
        }

        /// <summary>
        /// Rejects typed input that would make the box's text invalid, by checking the text as it
        /// would look after the keystroke.
        /// </summary>
        private void Number_tb_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            // Builds the prospective text by removing the current selection and inserting the
            // typed text at the caret; Handled = true drops the keystroke. Tag selects the
            // validation rule, so the TextBox must have a Tag.
            e.Handled = !IsNumber(textBox.Text.Remove(textBox.SelectionStart, textBox.SelectionLength).Insert(textBox.SelectionStart, e.Text), textBox.Tag.ToString());
        }

        /// <summary>
        /// Applies the same validation to pasted content.
        /// </summary>
        private void Number_tb_Pasting(object sender, DataObjectPastingEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            // Only text can be checked; any other data format is cancelled in the else branch.
            if (e.DataObject.GetDataPresent(typeof(string)))
            {
                String text = (String)e.DataObject.GetData(typeof(String));
                if (!IsNumber(textBox.Text.Remove(textBox.SelectionStart, textBox.SelectionLength).Insert(textBox.SelectionStart, text), textBox.Tag.ToString()))
                {
                    // Cancelling stops the whole paste, so no part of an invalid string is
                    // inserted.
                    e.CancelCommand();
                }
            }
            else
            {
                // Pastes without string data are refused outright.
                e.CancelCommand();
            }
        }
        /// <summary>
        /// Checks that text contains only ASCII digits; for the "personal" tag it must also parse
        /// to a value from 1 to 99999.
        /// </summary>
        private static bool IsNumber(string text, string tag)
        {
            // Matches any run of non-digits, so one match is enough to reject the text.
            Regex regex = new Regex("[^0-9]+");
            // Tag "personal" marks the personal-number box; other tags use only the digit check.
            if (tag == "personal")
            {
                // Empty text fails here because TryParse fails; "0" and "100000" fail the range
                // check, while "99999" passes.
                return !regex.IsMatch(text) && int.TryParse(text, out int number) && number > 0 && number < 100000;
            }
            // For other boxes empty text passes, since the regex finds nothing to match.
            return !regex.IsMatch(text);
        }
    }
}
