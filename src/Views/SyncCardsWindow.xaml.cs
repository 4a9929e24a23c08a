/*
 * Lets a user with the employee-register claim push the cards of all employed staff to chosen
 * access controllers. On load, one database context fills the employee grid and a list of active
 * controllers, all preselected, and the context lives until the window has closed. Sync works per
 * chosen controller. It queues a remove-all command, then one write or remove command per
 * employee, on whichever serial, IP or DNS link reports that controller as reachable. Progress
 * runs through shared App worker fields: a background worker is started with the total job count
 * and waits until App.workerInProgress is cleared, then shows App.workerResult and resets the
 * counters.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Entity;
using System.Linq;
using System.Windows;
using WorkingHours.Communications;
using WorkingHours.DAL;
using WorkingHours.Models;
using WorkingHours.Services;
using WorkingHours.Resources;
using WorkingHours.ViewModels;

namespace WorkingHours.Views
{
    public partial class SyncCardsWindow : Window
    {
        private readonly LoggerService log = new LoggerService(LogManager.GetLogger("SyncCardsWindow"));
        /// <summary>
        /// The grid's bound Local collection and the later sync queries share this one context and
        /// its change tracker.
        /// </summary>
        private WorkingHoursDBContext db = new WorkingHoursDBContext();

        public SyncCardsWindow()
        {
            InitializeComponent();
            Closed += (sender, e) => db.Dispose();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Without the EmployeesRegister claim the window is closed before any data is
                // loaded.
                if (!UserService.Claims.Contains(UserClaimType.EmployeesRegister))
                {
                    Close();

                    log.Warn("Window_Loaded", UserService.username, null, "Unauthorized");

                    return;
                }

                // Load pulls employed staff and their cards into the context, so Local below
                // exposes exactly those tracked entities as an observable collection for binding.
                db.Employees
                    .Where(em => em.Employed)
                    .Include(em => em.Card)
                    .Load();

                DataContext = db.Employees.Local;

                // SyncButton_Click reads this same list back from the combo box's DataContext to
                // learn which controllers are still selected.
                Controllers_cb.DataContext = db
                    .Controllers
                    .Where(c => c.Active)
                    .Select(c => new SyncCardsControllerViewModel
                    {
                        InterfaceType = c.InterfaceType,
                        Id = c.Id,
                        NodeId = c.NodeId,
                        Name = c.Name,
                        Selected = true
                    })
                    .ToList();

                log.Info("Window_Loaded", UserService.username, null, "Success");
            }
            catch (Exception ex)
            {
                // On failure the error is only logged and the window stays open with whatever was
                // bound so far.
                log.Error("Window_Loaded", UserService.username, null, "", ex);
            }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Clearing workerInProgress lets a running Worker_DoWork loop end when the window
            // closes during a sync.
            App.workerTotal = App.workerNumber = 0;
            App.workerInProgress = false;

            log.Info("Window_Closing", UserService.username, null, "Success");
        }

        private void SyncButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The pattern match checks the type and also yields the list whose Selected flags
                // drive the query below.
                if (!(Controllers_cb.DataContext is List<SyncCardsControllerViewModel> model))
                {
                    log.Error("SyncButton_Click", UserService.username, null, "Not valid model", null);

                    return;
                }

                if (!model.Any(m => m.Selected))
                {
                    log.Warn("SyncButton_Click", UserService.username, null, "No controllers selected");

                    InformationWindow.Show(new InformationViewModel
                    {
                        Title = WorkingHours.Resources.Employees.SyncCards_Modal_NoControllersSelected_Title,
                        Content = WorkingHours.Resources.Employees.SyncCards_Modal_NoControllersSelected_Content,
                        Confirm = WorkingHours.Resources.Employees.SyncCards_Modal_NoControllersSelected_Btn
                    });

                    return;
                }

                // Controllers are materialized before filtering because the predicate uses the
                // in-memory view-model list, which LINQ to Entities cannot translate. The match is
                // by id only, so the Active flag is not checked again here.
                var controllers = db
                    .Controllers
                    .ToList()
                    .Where(c => model.Any(m => m.Selected && c.Id == m.Id))
                    .ToList();

                // Employees are queried again with their cards instead of reusing the grid's Local
                // collection, using the same Employed filter.
                var employees = db
                    .Employees
                    .Where(em => em.Employed)
                    .Include(em => em.Card)
                    .ToList();

                // With no employees or no chosen controllers no worker is started, so the sync
                // button stays enabled.
                if (employees.Count() > 0 && controllers.Count() > 0)
                {
                    // Each controller adds one remove-all job plus one job per employee. For
                    // example, 3 controllers and 10 employees give 3 * 10 + 3 = 33 jobs.
                    Worker_StartWork(controllers.Count() * employees.Count() + controllers.Count());
                    log.Info("SyncButton_Click", UserService.username, String.Format("Employees:{0};Controllers:{1}", employees.Count(), controllers.Count()), "Start writing to controllers");

                    foreach (var controller in controllers)
                    {
                        log.Info("SyncButton_Click", UserService.username, String.Format("Controller id:{0};Controller name:{1};Controller interface:{2}", controller.Id, controller.Name, controller.InterfaceType), "Start writing to controller");

                        // online only feeds the finishing log entry; an offline controller does
                        // not stop the loop.
                        bool online = true;

                        switch (controller.InterfaceType)
                        {
                            case ControllerInterfaceType.Serial:
                                // The first serial link listing this controller with Excellent or
                                // Good activity is used. A serial link must also be open, while
                                // the IP and DNS branches only need a match.
                                SerialCommunication serialCommunication = App.serialCommunications.FirstOrDefault(sc => sc.Controllers.Any(c => c.Id == controller.Id && (c.CommunicationActivity == ControllerCommunicationActivity.Excellent || c.CommunicationActivity == ControllerCommunicationActivity.Good)));

                                if (serialCommunication == null || !serialCommunication.IsOpen())
                                {
                                    // An offline controller still advances the worker by
                                    // employees.Count() + 1, the same share it added to the total
                                    // in Worker_StartWork.
                                    App.UpdateWorker(controller.Name + WorkingHours.Resources.Employees.SyncCards_ControllerIsOffline, employees.Count() + 1);

                                    online = false;

                                    break;
                                }

                                // Clearing the controller first means only the card writes queued
                                // below remain on it.
                                serialCommunication.AddCommand(ControllerCommandType.RemoveAllCards, controller.NodeId, 0, 0, 0, 0, AuthenticationByte.Card);

                                foreach (var employee in employees)
                                {
                                    // Employees at position 0 get no command, and their job is
                                    // counted straight away through UpdateWorker.
                                    if (employee.ControllerPosition != 0)
                                    {
                                        // A card is written only to controllers its own card
                                        // lists; on every other chosen controller that employee's
                                        // position is cleared.
                                        if (employee.Card.Controllers.Any(c => c.Id == controller.Id))
                                        {
                                            serialCommunication.AddCommand(ControllerCommandType.WriteCardFromSync, controller.NodeId, employee.ControllerPosition, employee.Card.FirstPart, employee.Card.SecondPart, employee.Card.Pin ?? 0, employee.Card.Authentication);
                                        }
                                        else
                                        {
                                            serialCommunication.AddCommand(ControllerCommandType.RemoveCardFromSync, controller.NodeId, employee.ControllerPosition, 0, 0, 0, AuthenticationByte.Card);
                                        }
                                    }
                                    else
                                    {
                                        App.UpdateWorker("", 1);
                                    }
                                }

                                break;
                            case ControllerInterfaceType.IP:
                                // Same selection rule as the serial branch, without the open-link
                                // check.
                                IpCommunication ipCommunication = App.ipCommunications.FirstOrDefault(sc => sc.Controllers.Any(c => c.Id == controller.Id && (c.CommunicationActivity == ControllerCommunicationActivity.Excellent || c.CommunicationActivity == ControllerCommunicationActivity.Good)));

                                if (ipCommunication == null)
                                {
                                    App.UpdateWorker(controller.Name + WorkingHours.Resources.Employees.SyncCards_ControllerIsOffline, employees.Count() + 1);

                                    online = false;

                                    break;
                                }

                                ipCommunication.AddCommand(ControllerCommandType.RemoveAllCards, controller.NodeId, 0, 0, 0, 0, AuthenticationByte.Card);

                                foreach (var employee in employees)
                                {
                                    if (employee.ControllerPosition != 0)
                                    {
                                        if (employee.Card.Controllers.Any(c => c.Id == controller.Id))
                                        {
                                            ipCommunication.AddCommand(ControllerCommandType.WriteCardFromSync, controller.NodeId, employee.ControllerPosition, employee.Card.FirstPart, employee.Card.SecondPart, employee.Card.Pin ?? 0, employee.Card.Authentication);
                                        }
                                        else
                                        {
                                            ipCommunication.AddCommand(ControllerCommandType.RemoveCardFromSync, controller.NodeId, employee.ControllerPosition, 0, 0, 0, AuthenticationByte.Card);
                                        }
                                    }
                                    else
                                    {
                                        App.UpdateWorker("", 1);
                                    }
                                }

                                break;
                            case ControllerInterfaceType.DNS:
                                // Same selection rule as the IP branch.
                                DnsCommunication dnsCommunication = App.dnsCommunications.FirstOrDefault(sc => sc.Controllers.Any(c => c.Id == controller.Id && (c.CommunicationActivity == ControllerCommunicationActivity.Excellent || c.CommunicationActivity == ControllerCommunicationActivity.Good)));

                                if (dnsCommunication == null)
                                {
                                    App.UpdateWorker(controller.Name + WorkingHours.Resources.Employees.SyncCards_ControllerIsOffline, employees.Count() + 1);

                                    online = false;

                                    break;
                                }

                                dnsCommunication.AddCommand(ControllerCommandType.RemoveAllCards, controller.NodeId, 0, 0, 0, 0, AuthenticationByte.Card);

                                foreach (var employee in employees)
                                {
                                    if (employee.ControllerPosition != 0)
                                    {
                                        if (employee.Card.Controllers.Any(c => c.Id == controller.Id))
                                        {
                                            dnsCommunication.AddCommand(ControllerCommandType.WriteCardFromSync, controller.NodeId, employee.ControllerPosition, employee.Card.FirstPart, employee.Card.SecondPart, employee.Card.Pin ?? 0, employee.Card.Authentication);
                                        }
                                        else
                                        {
                                            // Unlike the serial and IP branches, this removal
                                            // passes the card's two parts instead of zeros.
                                            dnsCommunication.AddCommand(ControllerCommandType.RemoveCardFromSync, controller.NodeId, employee.ControllerPosition, employee.Card.FirstPart, employee.Card.SecondPart, 0, AuthenticationByte.Card);
                                        }
                                    }
                                    else
                                    {
                                        App.UpdateWorker("", 1);
                                    }
                                }

                                break;
                        }

                        log.Info("SyncButton_Click", UserService.username, String.Format("Controller id:{0};Controller name:{1};Controller interface:{2};Controller online:{3}", controller.Id, controller.Name, controller.InterfaceType, online), "Finished writing to controller");
                    }
                }
                else
                {
                    log.Warn("SyncButton_Click", UserService.username, String.Format("Employees:{0};Controllers:{1}", employees.Count(), controllers.Count()), "No employees or controllers");
                }
            }
            catch (Exception ex)
            {
                log.Error("SyncButton_Click", UserService.username, null, "", ex);
                // Clearing the flag lets a worker already started by Worker_StartWork end, so its
                // completion handler re-enables the sync button and shows the result.
                App.workerInProgress = false;
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Close raises Closing first, so Window_Closing resets the worker fields before this
            // log entry is written.
            Close();

            log.Info("CancelButton_Click", UserService.username, null, "Success");
        }

        /// <summary>
        /// Starts the shared App.worker with jobs as App.workerTotal, disables the sync button and
        /// resets App.workerResult. The handlers are attached before RunWorkerAsync so none of the
        /// worker's events is missed.
        /// </summary>
        private void Worker_StartWork(int jobs)
        {
            try
            {
                App.workerTotal = jobs;

                App.worker = new BackgroundWorker();

                App.worker.RunWorkerCompleted += Worker_RunWorkerCompleted;
                // Without WorkerReportsProgress, BackgroundWorker.ReportProgress throws
                // InvalidOperationException, and Worker_ProgressChanged would never run.
                App.worker.WorkerReportsProgress = true;
                App.worker.DoWork += Worker_DoWork;
                App.worker.ProgressChanged += Worker_ProgressChanged;

                App.workerInProgress = true;
                App.workerResult = "";

                // This is called from the click handler on the UI thread, so Invoke runs the
                // lambda synchronously.
                Dispatcher.Invoke(() =>
                {
                    Sync_btn.IsEnabled = false;
                });

                // workerInProgress is already true here, so Worker_DoWork starts waiting at once.
                App.worker.RunWorkerAsync();

                log.Info("Worker_StartWork", UserService.username, String.Format("Jobs:{0}", jobs), "Success");
            }
            catch (Exception ex)
            {
                log.Error("Worker_StartWork", UserService.username, String.Format("Jobs:{0}", jobs), "", ex);
            }
        }

        private void Worker_DoWork(object sender, DoWorkEventArgs e)
        {
            // The worker does no work of its own; it spins until App.workerInProgress becomes
            // false, and only then is RunWorkerCompleted raised.
            do { } while (App.workerInProgress);

            log.Info("Worker_DoWork", UserService.username, null, "Success");
        }

        private void Worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // ProgressChanged is raised on the UI thread because the worker was created there, so
            // the progress bar can be set directly.
            WorkerProgress_pb.Value = e.ProgressPercentage;

            log.Info("Worker_DoWork", UserService.username, String.Format("Progress:{0}%", e.ProgressPercentage), "Success");
        }

        private void Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                // MessageBox.Show blocks until dismissed, so the progress bar and sync button are
                // reset only after the user closes the message.
                MessageBox.Show(App.workerResult);

                Dispatcher.Invoke(() =>
                {
                    WorkerProgress_pb.Value = 0;
                    Sync_btn.IsEnabled = true;
                });

                // Resetting both counters prepares the shared worker fields for the next sync from
                // this or another window.
                App.workerTotal = App.workerNumber = 0;

                log.Info("Worker_RunWorkerCompleted", UserService.username, "Result:" + App.workerResult, "Success");
            }
            catch (Exception ex)
            {
                log.Error("Worker_RunWorkerCompleted", UserService.username, null, "", ex);
            }
        }
    }
}
