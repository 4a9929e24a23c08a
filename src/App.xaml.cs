/*
 * Starts the application: it prepares folders, logging and culture, checks the license, then loads
 * database settings on a background worker while a loading window shows, and finally opens either
 * the home window or a database error window. Startup settings come from small files in the
 * settings folder and from the Settings table. They land in static AppSettings fields that the
 * database context and the old-events job read later. The static controllers, events and
 * communication lists hold the live controller state, and AddController and RemoveController keep
 * the communication lines and the controller list in step. UpdateWorker lets other code report
 * progress on a shared BackgroundWorker.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Data.Entity;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Markup;
using log4net.Appender;
using log4net.Config;
using log4net.Layout;
using QLicense;
using Quartz;
using Quartz.Impl;
using WorkingHours.Communications;
using WorkingHours.Controllers;
using WorkingHours.DAL;
using WorkingHours.Models;
using WorkingHours.Services;
using WorkingHours.ViewModels;
using WorkingHours.Views;

namespace WorkingHours
{
    public partial class App : Application
    {
        private static readonly LoggerService log = new LoggerService(log4net.LogManager.GetLogger(nameof(App)));

        public static readonly string softwareVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();

        /// <summary>
        /// Shared view models, created only after the database is reached. AddController and
        /// RemoveController expect them to exist, since they add rows to controllers.Controllers
        /// and hand events to new communication lines.
        /// </summary>
        public static ControllersViewModel controllers;
        public static CurrentEventsViewModel events;

        /// <summary>
        /// One entry per physical line: controllers on the same serial port, on the same IP address
        /// and port, or on the same DNS name and port share one communication object.
        /// </summary>
        public static List<SerialCommunication> serialCommunications = new List<SerialCommunication>();
        public static List<IpCommunication> ipCommunications = new List<IpCommunication>();
        public static List<DnsCommunication> dnsCommunications = new List<DnsCommunication>();

        /// <summary>
        /// Progress state for UpdateWorker: a caller sets worker, workerTotal, workerNumber and
        /// workerInProgress before any steps are reported. workerInProgress is volatile, so a write
        /// on one thread is seen by reads on others.
        /// </summary>
        public static BackgroundWorker worker;
        public static int workerTotal;
        public static int workerNumber;
        public static volatile bool workerInProgress;
        public static string workerResult;

        /// <summary>
        /// Used only between OnStartup and the database worker's completion; databaseReached is
        /// written on the worker thread and read in the completion handler.
        /// </summary>
        private DatabaseLoadingWindow loadingWindow;
        private bool databaseReached;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            // Explicit shutdown keeps the activation dialog and the loading window from ending the
            // app when they close; the completion handler later switches to a window-based mode.
            ShutdownMode = ShutdownMode.OnExplicitShutdown;
            try
            {
                // Folders are created first because the logger writes into the logs folder and the
                // reads that follow look in the settings folder.
                Directory.CreateDirectory(AppSettings.appDataFolder);
                Directory.CreateDirectory(AppSettings.settingsFolder);
                Directory.CreateDirectory(AppSettings.logsFolder);
                ConfigureLogger();
                ReadLoggerAreas();
                SetLanguage();

                // Without a valid or trial license the activation dialog is shown modally; any
                // result other than a confirmed one stops startup before any database work.
                if (!LicenseAccepted() && new ActivationWindow(true).ShowDialog() != true)
                {
                    log.Warn(nameof(OnStartup), UserService.username, null, "Activation canceled");
                    return;
                }

                // The connection string must be set before any WorkingHoursDBContext is built,
                // because the context falls back to the named connection only when this is null. A
                // file in the settings folder overrides the configured string.
                AppSettings.sql = File.Exists(AppSettings.sqlFilePath) ? File.ReadAllText(AppSettings.sqlFilePath) : ConfigurationManager.ConnectionStrings["WorkingHoursDB"].ConnectionString;

                // A missing or non-numeric file leaves the default minimum time between events
                // unchanged; for example "abc" is ignored, while "30" sets 30.
                if (File.Exists(AppSettings.minumumTimeBetweenEventsFilePath) && int.TryParse(File.ReadAllText(AppSettings.minumumTimeBetweenEventsFilePath), out int seconds))
                {
                    AppSettings.minimumTimeBetweenEvents = seconds;
                }

                // The busy indicator runs while the database is initialized off the UI thread.
                loadingWindow = new DatabaseLoadingWindow();
                loadingWindow.Loading_bi.IsBusy = true;
                loadingWindow.Show();

                BackgroundWorker databaseWorker = new BackgroundWorker();
                databaseWorker.DoWork += DatabaseWorker_DoWork;
                databaseWorker.RunWorkerCompleted += DatabaseWorker_RunWorkerCompleted;
                // Completion is raised back on the UI thread, where the next windows are created.
                databaseWorker.RunWorkerAsync();

                log.Info(nameof(OnStartup), UserService.username, $"Software version:{softwareVersion}", "Success");
            }
            catch (Exception ex)
            {
                // Any failure during startup is logged and ends the application.
                log.Error(nameof(OnStartup), UserService.username, $"Software version:{softwareVersion}", "", ex);
                Shutdown();
            }
        }

        /// <summary>
        /// Sends log4net output to a date-rolled file in the logs folder, with StaticLogFileName
        /// keeping the active file's name fixed. ActivateOptions must be called on the layout and
        /// on the appender before they are used.
        /// </summary>
        private static void ConfigureLogger()
        {
            PatternLayout layout = new PatternLayout("%date [%thread] %-5level %logger - %message%newline");
            layout.ActivateOptions();

            RollingFileAppender appender = new RollingFileAppender
            {
                File = Path.Combine(AppSettings.logsFolder, "WorkingHours.log"),
                AppendToFile = true,
                RollingStyle = RollingFileAppender.RollingMode.Date,
                StaticLogFileName = true,
                Layout = layout,
            };
            appender.ActivateOptions();

            BasicConfigurator.Configure(appender);
        }

        /// <summary>
        /// Reads a comma-separated list of booleans, where the position of each entry is the
        /// LoggerAreas value it turns on. For "false,true,true" the areas with values 1 and 2
        /// become detailed, and an entry that isn't a boolean counts as false.
        /// </summary>
        private static void ReadLoggerAreas()
        {
            if (!File.Exists(AppSettings.loggerDetailSettingsFilePath))
            {
                return;
            }

            string[] areas = File.ReadAllText(AppSettings.loggerDetailSettingsFilePath).Split(',');
            for (int i = 0; i < areas.Length; i++)
            {
                if (bool.TryParse(areas[i], out bool detailed) && detailed)
                {
                    LoggerService.availableAreas.Add((LoggerAreas)i);
                }
            }

            log.Info(nameof(ReadLoggerAreas), UserService.username, "Areas:" + string.Join(",", LoggerService.availableAreas), "Success");
        }

        private static void SetLanguage()
        {
            CultureInfo culture = CultureInfo.CurrentCulture;

            // Only a recognised LanguageType name switches the culture; a missing file, unknown
            // text or an enum value with no case below keeps the current culture.
            if (File.Exists(AppSettings.LanguageFilePath) && Enum.TryParse(File.ReadAllText(AppSettings.LanguageFilePath).Trim(), out LanguageType language))
            {
                switch (language)
                {
                    case LanguageType.English:
                        culture = new CultureInfo("en-US");
                        break;
                    case LanguageType.Macedonian:
                        culture = new CultureInfo("mk-MK");
                        break;
                    case LanguageType.Albanian:
                        culture = new CultureInfo("sq-AL");
                        break;
                }
            }

            // Setting both the current thread and the process defaults makes worker and scheduler
            // threads format with the same culture.
            Thread.CurrentThread.CurrentCulture = culture;
            Thread.CurrentThread.CurrentUICulture = culture;
            CultureInfo.DefaultThreadCurrentCulture = culture;
            CultureInfo.DefaultThreadCurrentUICulture = culture;
            // WPF elements otherwise format bound values as en-US; this override makes them use
            // the chosen culture. Metadata for a type can be overridden only once, so this method
            // must run only once.
            FrameworkElement.LanguageProperty.OverrideMetadata(typeof(FrameworkElement), new FrameworkPropertyMetadata(XmlLanguage.GetLanguage(culture.IetfLanguageTag)));

            log.Info(nameof(SetLanguage), UserService.username, "Culture:" + culture.Name, "Success");
        }

        /// <summary>
        /// Reads the license file and accepts either a valid or a trial status; a missing file
        /// counts as not accepted.
        /// </summary>
        private static bool LicenseAccepted()
        {
            if (!File.Exists(AppSettings.licenseFilePath))
            {
                log.Warn(nameof(LicenseAccepted), UserService.username, null, "License file is missing");
                return false;
            }

            LicenseStatus status = AppLicenceService.ValidateLicense(File.ReadAllText(AppSettings.licenseFilePath));
            log.Info(nameof(LicenseAccepted), UserService.username, $"Status:{status}", "Success");

            return status == LicenseStatus.Valid || status == LicenseStatus.Trial;
        }

        /// <summary>
        /// Runs on a background thread: it initializes the database, which creates and seeds it if
        /// it doesn't exist, then loads two settings rows by name.
        /// </summary>
        private void DatabaseWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                using (WorkingHoursDBContext db = new WorkingHoursDBContext())
                {
                    // Passing false initializes only if initialization hasn't already run for this
                    // context type.
                    db.Database.Initialize(false);

                    var additionalBreaksMinusTotal = db.Settings.FirstOrDefault(s => s.Name == "AdditionalBreaksMinusTotal");
                    var numberOfDaysForOldEvents = db.Settings.FirstOrDefault(s => s.Name == "NumberOfDaysForOldEvents");

                    if (additionalBreaksMinusTotal != null)
                    {
                        // bool.TryParse writes false on failure, so an unparsable value turns the
                        // setting off, while a missing row leaves it as it was.
                        bool.TryParse(additionalBreaksMinusTotal.Value, out AppSettings.additionalBreaksMinusTotal);
                    }
                    // A missing row or a non-numeric value gives null, which keeps the deletion
                    // schedule from being set up; "30" gives 30.
                    AppSettings.numberOfDaysForOldEvents = int.TryParse(numberOfDaysForOldEvents?.Value, out int days) ? days : (int?)null;
                }
                // Set only after the context is disposed, so it is true only when every database
                // step above succeeded; a scheduler failure below still counts as reached.
                databaseReached = true;

                // The job reads numberOfDaysForOldEvents.Value, so it is scheduled only when that
                // value exists. It fires right away and then every 24 hours.
                if (AppLicenceService.hasSchedulerForDeletingOldEvents && AppSettings.numberOfDaysForOldEvents.HasValue)
                {
                    IScheduler scheduler = new StdSchedulerFactory().GetScheduler().Result;
                    scheduler.Start().Wait();
                    scheduler.ScheduleJob(
                        JobBuilder.Create<DeleteOldEventsJob>().Build(),
                        TriggerBuilder.Create().StartNow().WithSimpleSchedule(s => s.WithIntervalInHours(24).RepeatForever()).Build()).Wait();
                }

                log.Info(nameof(DatabaseWorker_DoWork), UserService.username, $"Additional breaks minus total:{AppSettings.additionalBreaksMinusTotal};Number of days for old events:{AppSettings.numberOfDaysForOldEvents}", "Success");
            }
            catch (Exception ex)
            {
                log.Error(nameof(DatabaseWorker_DoWork), UserService.username, $"Database reached:{databaseReached}", "", ex);
            }
        }

        /// <summary>
        /// Runs on the UI thread after the database attempt, whether or not it succeeded.
        /// </summary>
        private void DatabaseWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                loadingWindow.Close();

                // When the database couldn't be reached, the app lives only as long as the
                // database window, and no controllers are created.
                if (!databaseReached)
                {
                    ShutdownMode = ShutdownMode.OnLastWindowClose;
                    new DatabaseWindow().Show();
                    log.Warn(nameof(DatabaseWorker_RunWorkerCompleted), UserService.username, null, "Database can not be reached");
                    return;
                }

                // The view models must exist before the home window is shown, since AddController
                // and RemoveController use them.
                controllers = new ControllersViewModel();
                events = new CurrentEventsViewModel();

                HomeWindow homeWindow = new HomeWindow();
                MainWindow = homeWindow;
                // From here on, closing the home window ends the app.
                ShutdownMode = ShutdownMode.OnMainWindowClose;
                homeWindow.Show();

                log.Info(nameof(DatabaseWorker_RunWorkerCompleted), UserService.username, null, "Success");
            }
            catch (Exception ex)
            {
                log.Error(nameof(DatabaseWorker_RunWorkerCompleted), UserService.username, null, "", ex);
                Shutdown();
            }
        }

        /// <summary>
        /// Builds the live view of one stored controller, attaches it to a communication line and
        /// adds a row to the controller list. An inactive controller is skipped and nothing is
        /// added. Errors are logged, not thrown.
        /// </summary>
        public static void AddController(Controller controller)
        {
            try
            {
                if (!controller.Active)
                {
                    log.Info(nameof(AddController), UserService.username, $"Controller id:{controller.Id}", "Not active");
                    return;
                }

                ButtonsViewModel buttons = new ButtonsViewModel
                {
                    Button1 = controller.Button1,
                    Button11 = controller.Button11,
                    Button2 = controller.Button2,
                    Button22 = controller.Button22,
                    Button3 = controller.Button3,
                    Button33 = controller.Button33,
                    Button4 = controller.Button4,
                    Button44 = controller.Button44,
                };
                // An AR721U extender is passed to the protocol object; the IsExtender value below
                // instead marks this controller itself as an extender.
                bool hasExtender = controller.ExtenderType == ControllerExtenderType.AR721U;

                IController protocol = null;
                // Any other controller type leaves Interface null.
                switch (controller.Type)
                {
                    case ControllerType.AR727HV5:
                        protocol = new ControllerAR727HV5(buttons, hasExtender);
                        break;
                    case ControllerType.AR727HV3:
                        protocol = new ControllerAR727HV3(buttons, hasExtender);
                        break;
                    case ControllerType.AR721HV3:
                        protocol = new ControllerAR721HV3(buttons, hasExtender);
                        break;
                    case ControllerType.AR837EF:
                        protocol = new ControllerAR837EF(buttons, hasExtender);
                        break;
                }

                // Every controller starts with Slow activity; the list row copies later changes
                // through PropertyChanged.
                CurrentControllerViewModel current = new CurrentControllerViewModel
                {
                    Id = controller.Id,
                    Name = controller.Name,
                    NodeId = controller.NodeId,
                    Type = controller.Type,
                    Interface = protocol,
                    IsExtender = controller.ExtenderType == ControllerExtenderType.IsExtender,
                    SerialPort = controller.SerialPort,
                    IpPort = controller.IpPort,
                    DnsUrl = controller.DnsUrl,
                    DnsPort = controller.DnsPort,
                    CommunicationActivity = ControllerCommunicationActivity.Slow,
                };

                switch (controller.InterfaceType)
                {
                    // Joining an existing line adds the controller and queues a SetRTC command for
                    // its node; otherwise a new line is created holding just this controller.
                    case ControllerInterfaceType.Serial:
                        SerialCommunication serial = serialCommunications.FirstOrDefault(sc => sc.SerialPort == current.SerialPort);
                        if (serial != null)
                        {
                            serial.Controllers.Add(current);
                            serial.AddCommand(ControllerCommandType.SetRTC, current.NodeId);
                        }
                        else
                        {
                            serialCommunications.Add(new SerialCommunication(current, events));
                        }
                        break;
                    case ControllerInterfaceType.IP:
                        // The address is parsed to its numeric form so lines can be matched by
                        // value together with the port; text that isn't an address throws before
                        // anything is added.
                        current.IpAddress = IPAddress.Parse(controller.IpAddress).Address;
                        IpCommunication ip = ipCommunications.FirstOrDefault(ic => ic.IpAddress == current.IpAddress && ic.IpPort == current.IpPort);
                        if (ip != null)
                        {
                            ip.Controllers.Add(current);
                            ip.AddCommand(ControllerCommandType.SetRTC, current.NodeId);
                        }
                        else
                        {
                            ipCommunications.Add(new IpCommunication(current, events));
                        }
                        break;
                    case ControllerInterfaceType.DNS:
                        // DNS lines are matched on exact URL text and port, so two different
                        // spellings of one host give two lines.
                        DnsCommunication dns = dnsCommunications.FirstOrDefault(dc => dc.DnsUrl == current.DnsUrl && dc.DnsPort == current.DnsPort);
                        if (dns != null)
                        {
                            dns.Controllers.Add(current);
                            dns.AddCommand(ControllerCommandType.SetRTC, current.NodeId);
                        }
                        else
                        {
                            dnsCommunications.Add(new DnsCommunication(current, events));
                        }
                        break;
                }

                ControllerItemViewModel item = new ControllerItemViewModel
                {
                    Id = controller.Id,
                    Name = controller.Name,
                    Type = controller.Type,
                    InterfaceType = controller.InterfaceType,
                    NodeId = controller.NodeId,
                    SerialPort = controller.SerialPort,
                    IpAddressAndPort = $"{controller.IpAddress}:{controller.IpPort}",
                    DnsUrlAndPort = $"{controller.DnsUrl}:{controller.DnsPort}",
                    Active = controller.Active,
                    CommunicationActivity = current.CommunicationActivity,
                };
                // Any property change on the live controller copies its activity into the list
                // row, keeping the row in step.
                current.PropertyChanged += (sender, e) => item.CommunicationActivity = current.CommunicationActivity;
                controllers.Controllers.Add(item);

                log.Info(nameof(AddController), UserService.username, "Controller:" + current, "Success");
            }
            catch (Exception ex)
            {
                log.Error(nameof(AddController), UserService.username, $"Controller id:{controller?.Id}", "", ex);
            }
        }

        /// <summary>
        /// oldInterfaceType is the interface the controller used before an edit. When it is given,
        /// it picks the line to leave, so a controller moved from serial to IP is removed from its
        /// serial line; with null the current interface is used.
        /// </summary>
        public static void RemoveController(Controller controller, ControllerInterfaceType? oldInterfaceType)
        {
            try
            {
                switch (oldInterfaceType ?? controller.InterfaceType)
                {
                    case ControllerInterfaceType.Serial:
                        RemoveFromLine(serialCommunications, sc => sc.Controllers, sc => sc.Disconnect(), controller.Id);
                        break;
                    case ControllerInterfaceType.IP:
                        RemoveFromLine(ipCommunications, ic => ic.Controllers, ic => ic.Disconnect(), controller.Id);
                        break;
                    case ControllerInterfaceType.DNS:
                        RemoveFromLine(dnsCommunications, dc => dc.Controllers, dc => dc.Disconnect(), controller.Id);
                        break;
                }

                // The list row is removed by Id even if no line held the controller.
                ControllerItemViewModel item = controllers.Controllers.FirstOrDefault(c => c.Id == controller.Id);
                if (item != null)
                {
                    controllers.Controllers.Remove(item);
                }

                log.Info(nameof(RemoveController), UserService.username, $"Controller id:{controller.Id};Old interface type:{oldInterfaceType}", "Success");
            }
            catch (Exception ex)
            {
                log.Error(nameof(RemoveController), UserService.username, $"Controller id:{controller?.Id};Old interface type:{oldInterfaceType}", "", ex);
            }
        }

        /// <summary>
        /// Removes a controller by Id from the first line that holds it and, when that line is left
        /// empty, disconnects it and drops it from the list. For a serial line with controllers 3
        /// and 5, removing 3 keeps the line open, and removing 5 next disconnects it. The
        /// lineControllers and disconnect delegates let one routine serve all three line types.
        /// </summary>
        private static void RemoveFromLine<T>(List<T> communications, Func<T, List<CurrentControllerViewModel>> lineControllers, Action<T> disconnect, int controllerId) where T : class
        {
            T communication = communications.FirstOrDefault(cm => lineControllers(cm).Any(c => c.Id == controllerId));
            if (communication == null)
            {
                return;
            }

            lineControllers(communication).RemoveAll(c => c.Id == controllerId);
            if (lineControllers(communication).Count == 0)
            {
                disconnect(communication);
                communications.Remove(communication);
            }
        }

        /// <summary>
        /// Adds steps to the shared count, appends any non-empty message to workerResult and
        /// reports the percent done. Calls that arrive when no job is in progress, or after the
        /// total has been reached, are ignored.
        /// </summary>
        public static void UpdateWorker(string message, int steps)
        {
            try
            {
                if (!workerInProgress)
                {
                    return;
                }

                workerNumber += steps;
                if (!string.IsNullOrEmpty(message))
                {
                    workerResult += message + Environment.NewLine;
                }
                // Integer percent capped at 100: 3 of 8 steps gives 300 / 8 = 37, and 9 of 8 gives
                // 100. The worker must have WorkerReportsProgress enabled, or ReportProgress
                // throws and the catch below logs it.
                worker.ReportProgress(Math.Min(100, workerNumber * 100 / workerTotal));

                // Reaching the total ends the run, so later calls return early.
                if (workerNumber >= workerTotal)
                {
                    workerInProgress = false;
                }

                log.Info(nameof(UpdateWorker), UserService.username, $"Message:{message};Steps:{steps};Done:{workerNumber};Total:{workerTotal}", "Success");
            }
            catch (Exception ex)
            {
                log.Error(nameof(UpdateWorker), UserService.username, $"Message:{message};Steps:{steps};Done:{workerNumber};Total:{workerTotal}", "", ex);
            }
        }
    }

    /// <summary>
    /// Quartz job that deletes events older than the configured number of days, together with their
    /// working schedules.
    /// </summary>
    public class DeleteOldEventsJob : IJob
    {
        private static readonly LoggerService log = new LoggerService(log4net.LogManager.GetLogger(nameof(DeleteOldEventsJob)));

        public Task Execute(IJobExecutionContext context)
        {
            // The cutoff is midnight today minus the configured days: with 30, every event created
            // before midnight 30 days back is removed. The value is read on each run and must not
            // be null, which the scheduling code checks before it adds the job.
            DateTime olderThan = DateTime.Today.AddDays(-AppSettings.numberOfDaysForOldEvents.Value);
            try
            {
                using (WorkingHoursDBContext db = new WorkingHoursDBContext())
                {
                    // Each event's working schedule is loaded with it because the schedule shares
                    // the event's key and has to be removed along with it. ToList ends the query
                    // before the set is changed.
                    foreach (Event oldEvent in db.Events.Include(ev => ev.WorkingSchedule).Where(ev => ev.Created < olderThan).ToList())
                    {
                        if (oldEvent.WorkingSchedule != null)
                        {
                            db.Set<EventWorkingSchedule>().Remove(oldEvent.WorkingSchedule);
                        }
                        db.Events.Remove(oldEvent);
                    }
                    // All deletions are saved in one call, which Entity Framework runs in a single
                    // transaction.
                    db.SaveChanges();
                }

                log.Info(nameof(Execute), UserService.username, $"Older than:{olderThan}", "Success");
            }
            catch (Exception ex)
            {
                log.Error(nameof(Execute), UserService.username, $"Older than:{olderThan}", "", ex);
            }

            // The work runs synchronously, so an already completed task is returned.
            return Task.CompletedTask;
        }
    }
}
