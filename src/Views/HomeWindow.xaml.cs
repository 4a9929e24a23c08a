/*
 * Serves as the main window after sign-in: the constructor reads the night-time settings into
 * AppSettings and wires a BackgroundWorker, and Window_Loaded shows the login dialog when no user
 * is set yet. After a successful login it starts the clock and shows or collapses each menu button
 * according to the user's claims. Window_Loaded then binds the grids to the shared App.controllers
 * and App.events collections and starts the worker. The worker fills today's events, and its
 * completion adds the active controllers. The remaining handlers swap menu panels or open modal
 * windows, and a confirmed settings dialog closes this window through the closeWindow flag so that
 * Window_Closing skips its exit prompt.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using WorkingHours.DAL;
using WorkingHours.Models;
using WorkingHours.Resources;
using WorkingHours.Services;
using WorkingHours.ViewModels;
using Settings = WorkingHours.Models.Settings;

namespace WorkingHours.Views
{
    /// <summary>
    /// Interaction logic for HomeWindow.xaml
    /// </summary>
    public partial class HomeWindow : Window
    {
        /// <summary>
        /// Loads today's events off the UI thread; its two handlers are attached in the constructor
        /// and it is started once from Window_Loaded, which sets Events_bi busy until the
        /// completion handler clears it.
        /// </summary>
        private BackgroundWorker dbWorker;
        /// <summary>
        /// Set to true just before this.Close() by the settings handlers whose dialog was
        /// confirmed, so that Window_Closing lets the close through without asking for
        /// confirmation.
        /// </summary>
        private bool closeWindow;
        private readonly LoggerService log = new LoggerService(log4net.LogManager.GetLogger(nameof(HomeWindow)));

        /// <summary>
        /// One context is used by the constructor and by DbWorker_DoWork on the worker thread, and
        /// also by the queued completion action on the UI thread.
        /// </summary>
        WorkingHoursDBContext db = new WorkingHoursDBContext();

        /// <summary>
        /// Started only after a successful login in Window_Loaded, with a one-second interval that
        /// refreshes Time_lb.
        /// </summary>
        DispatcherTimer clock = new DispatcherTimer();

        public HomeWindow()
        {
            try
            {
                InitializeComponent();

                // Settings rows are looked up by name; FirstOrDefault gives null when no row has
                // that name.
                Settings nightTimeStart = db.Settings.FirstOrDefault(s => s.Name == "NightTimeStart");
                Settings nightTimeEnd = db.Settings.FirstOrDefault(s => s.Name == "NightTimeEnd");


                // Both rows must exist; if either is missing, AppSettings keeps whatever
                // night-time values it already held.
                if (nightTimeStart != null && nightTimeEnd != null)
                {
                    // TryParse writes straight into the static AppSettings fields through out, and
                    // an out argument is always assigned, so an unparsable value sets the field to
                    // TimeSpan.Zero. The end time is parsed only when the start time parsed, so a
                    // bad start leaves the end value unchanged.
                    if (TimeSpan.TryParse(nightTimeStart.Value, out AppSettings.nightTimeStart))
                    {
                        TimeSpan.TryParse(nightTimeEnd.Value, out AppSettings.nightTimeEnd);
                    }
                }

                // Caps the window height at the maximized primary-screen height, so the window
                // fits inside the screen's work area.
                MaxHeight = SystemParameters.MaximizedPrimaryScreenHeight;

                this.dbWorker = new BackgroundWorker();

                // The handlers must be attached before Window_Loaded calls RunWorkerAsync; the
                // completion handler runs after DoWork returns, whether or not DoWork failed.
                this.dbWorker.DoWork += DbWorker_DoWork;
                this.dbWorker.RunWorkerCompleted += DbWorker_RunWorkerCompleted;

                this.log.Info(nameof(HomeWindow), UserService.username);
            }
            catch (Exception ex)
            {
                // Any failure during construction, including in InitializeComponent or the
                // settings query, is only logged, so the window is still created and later
                // handlers run on whatever state was reached.
                this.log.Error(nameof(HomeWindow), UserService.username, exception: ex);
            }
        }

        /// <summary>
        /// DispatcherTimer raises Tick on the UI thread, so the label can be set directly; the time
        /// format follows the current culture.
        /// </summary>
        private void Clock_Tick(object sender, EventArgs e)
        {
            Time_lb.Content = DateTime.Now.ToLongTimeString();
        }

        /// <summary>
        /// Replaces the controllers grid with the menu grid and swaps the open and close toggle
        /// buttons; CloseMenuButton_Click restores the reverse state.
        /// </summary>
        private void OpenMenuButton_Click(object sender, RoutedEventArgs e)
        {
            OpenMenu_btn.Visibility = Visibility.Hidden;
            CloseMenu_btn.Visibility = Visibility.Visible;

            Controllers_dg.Visibility = Visibility.Hidden;

            Menus_gr.Visibility = Visibility.Visible;

            this.log.Info(nameof(OpenMenuButton_Click), UserService.username);
        }

        private void CloseMenuButton_Click(object sender, RoutedEventArgs e)
        {
            CloseMenu_btn.Visibility = Visibility.Hidden;
            OpenMenu_btn.Visibility = Visibility.Visible;

            Menus_gr.Visibility = Visibility.Hidden;

            Controllers_dg.Visibility = Visibility.Visible;

            this.log.Info(nameof(CloseMenuButton_Click), UserService.username);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                SoftwareVersion_lb.Content = App.softwareVersion;

                // A login is required when either the user level has no value or the user id is
                // zero; an already set user skips the whole block.
                if (!UserService.level.HasValue || UserService.userId == 0)
                {
                    LoginWindow loginWindow = new LoginWindow();

                    this.log.Info(nameof(Window_Loaded), UserService.username, $"User level:{UserService.level}", "Success: Before");

                    // ShowDialog blocks until the login window closes, so UserService holds the
                    // logged-in user by the time DialogResult is checked.
                    loginWindow.ShowDialog();

                    // A null or false DialogResult counts as a cancelled login. Close is called
                    // and the method returns before the grids are bound and before the worker
                    // starts. While userId is still zero, Window_Closing lets this close through
                    // without the exit prompt.
                    if (!loginWindow.DialogResult.HasValue || !loginWindow.DialogResult.Value)
                    {
                        this.Close();

                        this.log.Info(nameof(Window_Loaded), UserService.username, $"User level:{UserService.level}", "Application closing");
                        return;
                    }
                    
                    this.User_lb.Content = UserService.username;

                    // Tick is subscribed here rather than in the constructor, so the clock only
                    // runs once a login has succeeded in this handler.
                    this.clock.Tick += this.Clock_Tick;
                    this.clock.Interval = new TimeSpan(0, 0, 1);
                    this.clock.Start();

                    // Each report button is Visible only when the user holds its claim and is
                    // otherwise Collapsed, so it takes no layout space.
                    GeneralButton.Visibility = UserService.Claims.Contains(UserClaimType.GeneralReport) ? Visibility.Visible : Visibility.Collapsed;
                    CumulativeButton.Visibility = UserService.Claims.Contains(UserClaimType.CumulativeReport) ? Visibility.Visible : Visibility.Collapsed;
                    DailyButton.Visibility = UserService.Claims.Contains(UserClaimType.DailyReport) ? Visibility.Visible : Visibility.Collapsed;
                    CurrentButton.Visibility = UserService.Claims.Contains(UserClaimType.CurrentReport) ? Visibility.Visible : Visibility.Collapsed;
                    // Monthly also needs the licence flag: a user holding the MonthlyReport claim
                    // on a licence without the monthly report still gets the button collapsed.
                    MonthlyButton.Visibility = UserService.Claims.Contains(UserClaimType.MonthlyReport) && AppLicenceService.hasMonthlyReport ? Visibility.Visible : Visibility.Collapsed;
                    // The Reports group button is shown if at least one of its five report buttons
                    // is visible. For example, a user holding only the DailyReport claim sees
                    // Reports and, inside it, only Daily.
                    ReportsButton.Visibility = GeneralButton.Visibility == Visibility.Visible || CumulativeButton.Visibility == Visibility.Visible || DailyButton.Visibility == Visibility.Visible || CurrentButton.Visibility == Visibility.Visible || MonthlyButton.Visibility == Visibility.Visible ? Visibility.Visible : Visibility.Collapsed;

                    // Events has no group button, so only its own claim decides whether it is
                    // shown.
                    EventsButton.Visibility = UserService.Claims.Contains(UserClaimType.Events) ? Visibility.Visible : Visibility.Collapsed;

                    EmployeesButton.Visibility = UserService.Claims.Contains(UserClaimType.EmployeesRegister) ? Visibility.Visible : Visibility.Collapsed;
                    WorkPositionsButton.Visibility = UserService.Claims.Contains(UserClaimType.WorkPositionsRegister) ? Visibility.Visible : Visibility.Collapsed;
                    BusinessUnitsButton.Visibility = UserService.Claims.Contains(UserClaimType.BusinessUnitsRegister) ? Visibility.Visible : Visibility.Collapsed;
                    WorkingSchedulesButton.Visibility = UserService.Claims.Contains(UserClaimType.WorkingSchedulesRegister) ? Visibility.Visible : Visibility.Collapsed;
                    LeavesButton.Visibility = UserService.Claims.Contains(UserClaimType.LeavesRegister) ? Visibility.Visible : Visibility.Collapsed;
                    HolidaysButton.Visibility = UserService.Claims.Contains(UserClaimType.HolidaysRegister) ? Visibility.Visible : Visibility.Collapsed;
                    ControllersButton.Visibility = UserService.Claims.Contains(UserClaimType.ControllersRegister) ? Visibility.Visible : Visibility.Collapsed;
                    UsersButton.Visibility = UserService.Claims.Contains(UserClaimType.UsersRegister) ? Visibility.Visible : Visibility.Collapsed;
                    // Registers follows the same rule over its eight register buttons and is
                    // collapsed only when all eight are collapsed.
                    RegistersButton.Visibility = EmployeesButton.Visibility == Visibility.Visible || WorkPositionsButton.Visibility == Visibility.Visible || BusinessUnitsButton.Visibility == Visibility.Visible || WorkingSchedulesButton.Visibility == Visibility.Visible || LeavesButton.Visibility == Visibility.Visible || HolidaysButton.Visibility == Visibility.Visible || ControllersButton.Visibility == Visibility.Visible || UsersButton.Visibility == Visibility.Visible ? Visibility.Visible : Visibility.Collapsed;

                    DatabaseButton.Visibility = UserService.Claims.Contains(UserClaimType.DatabaseSettings) ? Visibility.Visible : Visibility.Collapsed;
                    LanguageButton.Visibility = UserService.Claims.Contains(UserClaimType.LanguageSettings) ? Visibility.Visible : Visibility.Collapsed;
                    ActivationButton.Visibility = UserService.Claims.Contains(UserClaimType.ActivationSettings) ? Visibility.Visible : Visibility.Collapsed;
                    PasswordButton.Visibility = UserService.Claims.Contains(UserClaimType.PasswordSettings) ? Visibility.Visible : Visibility.Collapsed;
                    OtherButton.Visibility = UserService.Claims.Contains(UserClaimType.OtherSettings) ? Visibility.Visible : Visibility.Collapsed;
                    LogsButton.Visibility = UserService.Claims.Contains(UserClaimType.LogsSettings) ? Visibility.Visible : Visibility.Collapsed;
                    // Settings is shown if any of its six buttons is visible; the Logs button is
                    // one of those six, so the LogsSettings claim alone is enough to reveal
                    // Settings.
                    SettingsButton.Visibility = DatabaseButton.Visibility == Visibility.Visible || LanguageButton.Visibility == Visibility.Visible || ActivationButton.Visibility == Visibility.Visible || PasswordButton.Visibility == Visibility.Visible || OtherButton.Visibility == Visibility.Visible || LogsButton.Visibility == Visibility.Visible ? Visibility.Visible : Visibility.Collapsed;


                    this.log.Info(nameof(Window_Loaded), UserService.username, $"User level:{UserService.level}", "Success: After");
                }
                else
                {
                    // When a user is already set, only this warning is logged; the clock is not
                    // started here and button visibility stays as the markup declares it.
                    this.log.Warn(nameof(Window_Loaded), UserService.username, customisedMessage: "User logged in");
                }

                // The grids show the shared App collections, which DbWorker_DoWork (events) and
                // DbWorker_RunWorkerCompleted (controllers) fill afterwards.
                Controllers_dg.ItemsSource = App.controllers.Controllers;
                Events_dg.ItemsSource = App.events.Events;

                // The busy indicator stays on until the action queued by
                // DbWorker_RunWorkerCompleted turns it off, after the controllers have been added.
                Events_bi.IsBusy = true;
                this.dbWorker.RunWorkerAsync();

                this.log.Info(nameof(Window_Loaded), UserService.username, $"Software version:{App.softwareVersion}");
            }
            catch (Exception ex)
            {
                this.log.Error(nameof(Window_Loaded), UserService.username, $"Software version:{App.softwareVersion}", exception: ex);
            }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            try
            {
                // No confirmation is asked when no user id is set, as after a cancelled login, or
                // when a settings handler has set closeWindow.
                if (UserService.userId == 0 || this.closeWindow)
                {
                    this.log.Info(nameof(Window_Closing), UserService.username, $"User id:{UserService.userId}", "Closing");

                    return;
                }

                // Confirm exit
                e.Cancel = !ConfirmationWindow.Show(new ConfirmationViewModel
                {
                    Title = Home.PopupExitProgramTitle,
                    Content = Home.PopupExitProgramContent,
                    Confirm = Home.PopupExitProgramConfirm,
                    Cancel = Home.PopupExitProgramCancel
                });

                // This entry is written whichever answer the user gives, both when the close goes
                // ahead and when e.Cancel keeps the window open.
                this.log.Info(nameof(Window_Closing), UserService.username, $"User id:{UserService.userId}", "Canceled");
            }
            catch (Exception ex)
            {
                this.log.Error(nameof(Window_Closing), UserService.username, $"User id:{UserService.userId}", exception: ex);
            }
        }

        /// <summary>
        /// Runs on a BackgroundWorker thread and appends today's non-removed events to
        /// App.events.Events, each carrying the notice and validity that EventService.CheckEvent
        /// gives for it.
        /// </summary>
        private void DbWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                // The range runs from today's midnight up to, but not including, the next
                // midnight. For example, on a given day an event created at 23:59:59 is included
                // and one created at 00:00 the next day is not.
                DateTime from = DateTime.Today;
                DateTime to = DateTime.Today;
                to = to.AddDays(1);

                // The filter, the employee-name concatenation and the sort are part of the query,
                // and ToList runs it once, newest event first.
                var eventRange = db.Events.Where(ev => !ev.Removed && ev.Created >= from && ev.Created < to)
                    .Select(ev => new EventViewModel
                    {
                        Id = ev.Id,
                        Created = ev.Created,
                        Employee = ev.Employee.Name + " " + ev.Employee.Surname,
                        PersonalNumber = ev.Employee.PersonalNumber,
                        Card1Part = ev.Card1Part,
                        Card2Part = ev.Card2Part,
                        Controller = ev.Controller,
                        Type = ev.Type,
                        Changed = ev.Changed,
                        Added = ev.Added,
                        Removed = ev.Removed,
                        Authentication = ev.Authentication,
                    }).OrderByDescending(ev => ev.Created).ToList();

                foreach (EventViewModel ev in eventRange)
                {
                    // CheckEvent is called once per event by id, so the number of extra lookups
                    // grows with the number of events of the day.
                    CheckEventViewModel check = EventService.CheckEvent(ev.Id);

                    ev.Notice = check.Notice;
                    ev.EventValidity = check.EventValidity;

                    // Events are appended in the query's newest-first order, so the shared
                    // collection keeps that order after anything it already held.
                    App.events.Events.Add(ev);
                }

                this.log.Info(nameof(DbWorker_DoWork), UserService.username, $"From:{from};To:{to}");
            }
            catch (Exception ex)
            {
                this.log.Error(nameof(DbWorker_DoWork), UserService.username, exception: ex);

                // The exception is swallowed instead of rethrown, so RunWorkerCompleted sees no
                // Error; it still adds the controllers and clears the busy indicator. Any events
                // already added before the failure stay in the collection.
                return;
            }
        }

        /// <summary>
        /// The worker was started from the UI thread, so this runs there; the work is also queued
        /// with BeginInvoke, which means the log line below is usually written before the
        /// controllers load.
        /// </summary>
        private void DbWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                // This try/catch only covers queueing the action. An exception thrown inside the
                // action, such as from the controllers query, is raised later on the dispatcher
                // and is not caught here.
                this.Dispatcher.BeginInvoke((Action)(() =>
                {
                    // Only controllers whose Active flag is true are passed to App.AddController,
                    // one by one, through the same db context that the worker used.
                    List<Controller> controllers = db.Controllers.Where(c => c.Active == true).ToList();

                    foreach (Controller c in controllers)
                    {
                        App.AddController(c);
                    }

                    // The busy indicator is cleared last, after the controllers have been added.
                    Events_bi.IsBusy = false;
                }));

                this.log.Info(nameof(DbWorker_RunWorkerCompleted), UserService.username);
            }
            catch (Exception ex)
            {
                this.log.Error(nameof(DbWorker_RunWorkerCompleted), UserService.username, exception: ex);
            }
        }

        /// <summary>
        /// Menus
        /// </summary>
        private void ReportsButton_Click(object sender, RoutedEventArgs e)
        {
            // Hides the main menu panel and shows the reports sub-panel; BackButton_Click hides
            // all three sub-panels and restores the main one.
            MainMenu_gr.Visibility = Visibility.Hidden;
            ReportsMenu_gr.Visibility = Visibility.Visible;

            this.log.Info(nameof(ReportsButton_Click), UserService.username);
        }

        private void EventsButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The "Before" entry is logged after the window is built and before it is shown;
                // "After" is logged once the modal window has closed, whatever its result.
                EventsWindow eventsWindow = new EventsWindow();

                this.log.Info(nameof(EventsButton_Click), UserService.username, customisedMessage: "Success: Before");

                eventsWindow.ShowDialog();

                this.log.Info(nameof(EventsButton_Click), UserService.username, customisedMessage: "Success: After");
            }
            catch (Exception ex)
            {
                this.log.Error(nameof(EventsButton_Click), UserService.username, exception: ex);
            }
        }

        private void RegistersButton_Click(object sender, RoutedEventArgs e)
        {
            // Shows the registers sub-panel in place of the main menu panel.
            MainMenu_gr.Visibility = Visibility.Hidden;
            RegistersMenu_gr.Visibility = Visibility.Visible;

            this.log.Info(nameof(RegistersButton_Click), UserService.username);
        }

        private void SettingsButton_Click(object sender, RoutedEventArgs e)
        {
            // Shows the settings sub-panel in place of the main menu panel.
            MainMenu_gr.Visibility = Visibility.Hidden;
            SettingsMenu_gr.Visibility = Visibility.Visible;

            this.log.Info(nameof(SettingsButton_Click), UserService.username);
        }

        /// <summary>
        /// Reports
        /// </summary>
        private void GeneralButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Like every report handler, it blocks in ShowDialog until the report window
                // closes and ignores that window's DialogResult.
                GeneralReportWindow generalReport = new GeneralReportWindow();

                this.log.Info(nameof(GeneralButton_Click), UserService.username, customisedMessage: "Success: Before");

                generalReport.ShowDialog();

                this.log.Info(nameof(GeneralButton_Click), UserService.username, customisedMessage: "Success: After");
            }
            catch (Exception ex)
            {
                this.log.Error(nameof(GeneralButton_Click), UserService.username, exception: ex);
            }
        }

        private void DailyButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                DailyReportWindow dailyReport = new DailyReportWindow();

                this.log.Info(nameof(DailyButton_Click), UserService.username, customisedMessage: "Success: Before");

                dailyReport.ShowDialog();

                this.log.Info(nameof(DailyButton_Click), UserService.username, customisedMessage: "Success: After");
            }
            catch (Exception ex)
            {
                this.log.Error(nameof(DailyButton_Click), UserService.username, exception: ex);
            }
        }

        private void CumulativeButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                CumulativeReportWindow cumulativeReportWindow = new CumulativeReportWindow();

                this.log.Info(nameof(CumulativeButton_Click), UserService.username, customisedMessage: "Success: Before");

                cumulativeReportWindow.ShowDialog();

                this.log.Info(nameof(CumulativeButton_Click), UserService.username, customisedMessage: "Success: After");
            }
            catch (Exception ex)
            {
                this.log.Error(nameof(CumulativeButton_Click), UserService.username, exception: ex);
            }
        }

        private void CurrentButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                CurrentReportWindow currentReport = new CurrentReportWindow();

                this.log.Info(nameof(CurrentButton_Click), UserService.username, customisedMessage: "Success: Before");

                currentReport.ShowDialog();

                this.log.Info(nameof(CurrentButton_Click), UserService.username, customisedMessage: "Success: After");
            }
            catch (Exception ex)
            {
                this.log.Error(nameof(CurrentButton_Click), UserService.username, exception: ex);
            }
        }

        private void MonthlyButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The licence flag is checked again at click time; without the monthly report in
                // the licence nothing opens and only a warning is logged.
                if (AppLicenceService.hasMonthlyReport)
                {
                    MonthlyReportWindow monthlyReport = new MonthlyReportWindow();

                    this.log.Info(nameof(MonthlyButton_Click), UserService.username, customisedMessage: "Success: Before");

                    monthlyReport.ShowDialog();

                    this.log.Info(nameof(MonthlyButton_Click), UserService.username, customisedMessage: "Success: After");
                }
                else
                {
                    this.log.Warn(nameof(MonthlyButton_Click), UserService.username, customisedMessage: "Not in license");
                }
            }
            catch (Exception ex)
            {
                this.log.Error(nameof(MonthlyButton_Click), UserService.username, exception: ex);
            }
        }

        /// <summary>
        /// Registers
        /// </summary>
        private void EmployeesButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The register windows follow the same modal pattern, logging before they are
                // shown and after they close, and ignore their result.
                EmployeesWindow employeesWindow = new EmployeesWindow();

                this.log.Info(nameof(EmployeesButton_Click), UserService.username, customisedMessage: "Success: Before");

                employeesWindow.ShowDialog();

                this.log.Info(nameof(EmployeesButton_Click), UserService.username, customisedMessage: "Success: After");
            }
            catch (Exception ex)
            {
                this.log.Error(nameof(EmployeesButton_Click), UserService.username, exception: ex);
            }
        }

        private void WorkPositionsButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                WorkPositionsWindow workPositionsWindow = new WorkPositionsWindow();

                this.log.Info(nameof(WorkPositionsButton_Click), UserService.username, customisedMessage: "Success: Before");

                workPositionsWindow.ShowDialog();

                this.log.Info(nameof(WorkPositionsButton_Click), UserService.username, customisedMessage: "Success: After");
            }
            catch (Exception ex)
            {
                this.log.Error(nameof(WorkPositionsButton_Click), UserService.username, exception: ex);
            }
        }

        private void BusinessUnitsButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                BusinessUnitsWindow businessUnitsWindow = new BusinessUnitsWindow();

                this.log.Info(nameof(BusinessUnitsButton_Click), UserService.username, customisedMessage: "Success: Before");

                businessUnitsWindow.ShowDialog();

                this.log.Info(nameof(BusinessUnitsButton_Click), UserService.username, customisedMessage: "Success: After");
            }
            catch (Exception ex)
            {
                this.log.Error(nameof(BusinessUnitsButton_Click), UserService.username, exception: ex);
            }
        }

        private void WorkingSchedulesButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                WorkingSchedulesWindow workingSchedulesWindow = new WorkingSchedulesWindow();

                this.log.Info(nameof(WorkingSchedulesButton_Click), UserService.username, customisedMessage: "Success: Before");

                workingSchedulesWindow.ShowDialog();

                this.log.Info(nameof(WorkingSchedulesButton_Click), UserService.username, customisedMessage: "Success: After");
            }
            catch (Exception ex)
            {
                this.log.Error(nameof(WorkingSchedulesButton_Click), UserService.username, exception: ex);
            }
        }

        private void LeavesButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                LeavesWindow leavesWindow = new LeavesWindow();

                this.log.Info(nameof(LeavesButton_Click), UserService.username, customisedMessage: "Success: Before");

                leavesWindow.ShowDialog();

                this.log.Info(nameof(LeavesButton_Click), UserService.username, customisedMessage: "Success: After");
            }
            catch (Exception ex)
            {
                this.log.Error(nameof(LeavesButton_Click), UserService.username, exception: ex);
            }
        }

        private void HolidaysButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                HolidaysWindow holidaysWindow = new HolidaysWindow();

                this.log.Info(nameof(HolidaysButton_Click), UserService.username, customisedMessage: "Success: Before");

                holidaysWindow.ShowDialog();

                this.log.Info(nameof(HolidaysButton_Click), UserService.username, customisedMessage: "Success: After");
            }
            catch (Exception ex)
            {
                this.log.Error(nameof(HolidaysButton_Click), UserService.username, exception: ex);
            }
        }

        private void ControllersButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ControllersWindow controllersWindow = new ControllersWindow();

                this.log.Info(nameof(ControllersButton_Click), UserService.username, customisedMessage: "Success: Before");

                controllersWindow.ShowDialog();

                this.log.Info(nameof(ControllersButton_Click), UserService.username, customisedMessage: "Success: After");
            }
            catch (Exception ex)
            {
                this.log.Error(nameof(ControllersButton_Click), UserService.username, exception: ex);
            }
        }

        private void UsersButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                UsersWindow usersWindow = new UsersWindow();

                this.log.Info(nameof(UsersButton_Click), UserService.username, customisedMessage: "Success: Before");

                usersWindow.ShowDialog();

                this.log.Info(nameof(UsersButton_Click), UserService.username, customisedMessage: "Success: After");
            }
            catch (Exception ex)
            {
                this.log.Error(nameof(UsersButton_Click), UserService.username, exception: ex);
            }
        }

        /// <summary>
        /// Settings
        /// </summary>
        private void DatabaseButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Unlike the report and register windows, this dialog's result is checked: a true
                // result closes the home window.
                DatabaseWindow databaseWindow = new DatabaseWindow();

                this.log.Info(nameof(DatabaseButton_Click), UserService.username, customisedMessage: "Success: Before");

                databaseWindow.ShowDialog();

                if (databaseWindow.DialogResult.HasValue && databaseWindow.DialogResult.Value)
                {
                    // closeWindow must be set before Close so that Window_Closing returns early
                    // instead of showing the exit prompt.
                    this.closeWindow = true;
                    this.Close();

                    this.log.Info(nameof(DatabaseButton_Click), UserService.username, customisedMessage: "Success: After");
                }
                else
                {
                    // A false or null result keeps the home window open.
                    this.log.Info(nameof(DatabaseButton_Click), UserService.username, customisedMessage: "Canceled: After");
                }
            }
            catch (Exception ex)
            {
                this.log.Error(nameof(DatabaseButton_Click), UserService.username, exception: ex);
            }
        }

        private void LanguageButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                LanguageWindow languageWindow = new LanguageWindow();

                this.log.Info(nameof(LanguageButton_Click), UserService.username, customisedMessage: "Success: Before");

                languageWindow.ShowDialog();

                // A confirmed language change closes the window the same way, through closeWindow,
                // so no exit prompt appears.
                if (languageWindow.DialogResult.HasValue && languageWindow.DialogResult.Value)
                {
                    this.closeWindow = true;
                    this.Close();

                    this.log.Info(nameof(LanguageButton_Click), UserService.username, customisedMessage: "Success: After");
                }
                else
                {
                    this.log.Info(nameof(LanguageButton_Click), UserService.username, customisedMessage: "Canceled: After");
                }
            }
            catch (Exception ex)
            {
                this.log.Error(nameof(LanguageButton_Click), UserService.username, exception: ex);
            }
        }

        private void ActivationButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The false argument is passed to the window's constructor; a true DialogResult
                // closes the home window without an exit prompt.
                ActivationWindow activationWindow = new ActivationWindow(false);

                this.log.Info(nameof(ActivationButton_Click), UserService.username, customisedMessage: "Success: Before");

                activationWindow.ShowDialog();

                if (activationWindow.DialogResult.HasValue && activationWindow.DialogResult.Value)
                {
                    this.closeWindow = true;
                    this.Close();

                    this.log.Info(nameof(ActivationButton_Click), UserService.username, customisedMessage: "Success: After");
                }
                else
                {
                    this.log.Info(nameof(ActivationButton_Click), UserService.username, customisedMessage: "Canceled: After");
                }
            }
            catch (Exception ex)
            {
                this.log.Error(nameof(ActivationButton_Click), UserService.username, exception: ex);
            }
        }

        private void PasswordButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The password dialog's result is not checked, so the home window stays open in
                // every case.
                PasswordWindow passwordWindow = new PasswordWindow();

                this.log.Info(nameof(PasswordButton_Click), UserService.username, customisedMessage: "Success: Before");

                passwordWindow.ShowDialog();

                this.log.Info(nameof(PasswordButton_Click), UserService.username, customisedMessage: "Success: After");
            }
            catch (Exception ex)
            {
                this.log.Error(nameof(PasswordButton_Click), UserService.username, exception: ex);
            }
        }

        private void OtherButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                OtherSettingsWindow otherSettingsWindow = new OtherSettingsWindow();

                this.log.Info(nameof(OtherButton_Click), UserService.username, customisedMessage: "Success: Before");

                otherSettingsWindow.ShowDialog();

                // A confirmed other-settings dialog closes the home window through the closeWindow
                // flag, so no exit prompt is shown.
                if (otherSettingsWindow.DialogResult.HasValue && otherSettingsWindow.DialogResult.Value)
                {
                    this.closeWindow = true;
                    this.Close();

                    this.log.Info(nameof(OtherButton_Click), UserService.username, customisedMessage: "Success: After");
                }
                else
                {
                    this.log.Info(nameof(OtherButton_Click), UserService.username, customisedMessage: "Canceled: After");
                }
            }
            catch (Exception ex)
            {
                this.log.Error(nameof(OtherButton_Click), UserService.username, exception: ex);
            }
        }

        private void LogsButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Passes the logs folder path to Process.Start, which has the shell open it; a
                // missing or invalid path throws and is only logged.
                System.Diagnostics.Process.Start(AppSettings.logsFolder);

                this.log.Info(nameof(LogsButton_Click), UserService.username);
            }
            catch (Exception ex)
            {
                this.log.Error(nameof(LogsButton_Click), UserService.username, exception: ex);
            }
        }

        private void HelpButton_Click(object sender, RoutedEventArgs e)
        {
            // Only logs the click; nothing is opened.
            this.log.Info(nameof(HelpButton_Click), UserService.username);
        }

        /// <summary>
        /// All three sub-panels are hidden whichever one is open, so the handler can be shared by
        /// the back buttons of every sub-menu.
        /// </summary>
        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            ReportsMenu_gr.Visibility = Visibility.Hidden;
            RegistersMenu_gr.Visibility = Visibility.Hidden;
            SettingsMenu_gr.Visibility = Visibility.Hidden;

            MainMenu_gr.Visibility = Visibility.Visible;

            this.log.Info(nameof(BackButton_Click), UserService.username);
        }

        private void ExitButton_Click(object sender, RoutedEventArgs e)
        {
            // Close goes through Window_Closing, so the exit prompt applies and can keep the
            // window open; the log entry below is written in either case.
            this.Close();

            this.log.Info(nameof(ExitButton_Click), UserService.username);
        }
    }
}
