/*
 * Creates or edits one employee record and then queues matching card commands on the access
 * controllers. When Window_Loaded runs, the public employeeFromList field selects the mode: a
 * non-null item with a non-zero Id means edit, anything else means create. ConfirmButton_Click
 * checks uniqueness and position limits against the window's database context, saves, refreshes
 * employeeFromList and calls WriteToControllers. A BackgroundWorker stored in App then waits while
 * App.workerInProgress stays true. Its completion handler shows App.workerResult and closes the
 * window with DialogResult true.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Entity;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using WorkingHours.Communications;
using WorkingHours.DAL;
using WorkingHours.Models;
using WorkingHours.Services;
using WorkingHours.ViewModels;

namespace WorkingHours.Views
{
    /// <summary>
    /// Логика взаимодействия для EmployeeWindow.xaml
    /// </summary>
    public partial class EmployeeWindow : Window
    {
        /// <summary>
        /// Every handler in this window logs its outcome through this instance, passing the handler
        /// name, the current UserService.username and, where known, the employee id.
        /// </summary>
        private readonly LoggerService log = new LoggerService(LogManager.GetLogger("EmployeeWindow"));

        /// <summary>
        /// One context lives as long as the window. Entities read in ConfirmButton_Click are
        /// tracked by it, so the field assignments made on them are what SaveChanges writes.
        /// </summary>
        private WorkingHoursDBContext db = new WorkingHoursDBContext();

        /// <summary>
        /// The caller sets this before the window loads. Null or an Id of 0 selects the create
        /// path; otherwise it names the employee to edit. After a save it holds the stored values,
        /// so the caller can read it back once the dialog closes.
        /// </summary>
        public EmployeesItemViewModel employeeFromList;

        public EmployeeWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Without the EmployeesRegister claim the window closes at once and only a warning
                // is logged. Nothing is loaded and no view model is bound.
                if (!UserService.Claims.Contains(UserClaimType.EmployeesRegister))
                {
                    Close();
                    log.Warn("Window_Loaded", UserService.username, null, "Unauthorized");
                    return;
                }

                // These are lightweight items used for the second and third schedule choices. The
                // primary schedule list below binds the raw WorkingSchedules entities instead.
                List<EmployeeWorkingSchedulesItemViewModel> WorkingSchedulesViewModel = db.WorkingSchedules.Select(ws => new EmployeeWorkingSchedulesItemViewModel
                {
                    Id = ws.Id,
                    Name = ws.Name
                })
                .ToList();

                // Index 0 holds an item with a null Id named "None". This lets Schedule2Id and
                // Schedule3Id be left empty, while ScheduleId has no such entry.
                WorkingSchedulesViewModel.Insert(0, new EmployeeWorkingSchedulesItemViewModel
                {
                    Id = null,
                    Name = "None"
                });

                // Edit mode. The employee is looked up again by Id so that the form shows the
                // stored values rather than the list row's copy.
                if (employeeFromList != null && employeeFromList.Id != 0)
                {
                    Employee employee = db.Employees.FirstOrDefault(em => em.Id == employeeFromList.Id);
                    // The list row may refer to an employee that is no longer stored. In that case
                    // the window closes and the missing id is logged as an error.
                    if (employee == null)
                    {
                        Close();
                        log.Error("Window_Loaded", UserService.username, $"Employee id:{employeeFromList?.Id}", "Employee do not exist in db", null);
                        return;
                    }

                    // ControllerPosition and CurrentControllerPosition both start at the stored
                    // position. ConfirmButton_Click and WriteToControllers compare the two, with
                    // CurrentControllerPosition acting as the old value, to decide which slot to
                    // clear and which slot to write.
                    Employee_fm.DataContext = new EmployeeViewModel
                    {
                        Name = employee.Name,
                        Surname = employee.Surname,
                        PersonalNumber = employee.PersonalNumber,
                        WorkPositions = db.WorkPositions.ToList(),
                        WorkPositionId = employee.WorkPositionId,
                        BusinessUnits = db.BusinessUnits.ToList(),
                        BusinessUnitId = employee.BusinessUnitId,
                        Schedules = db.WorkingSchedules.ToList(),
                        Schedules23 = WorkingSchedulesViewModel,
                        ScheduleId = employee.WorkingScheduleId,
                        Schedule2Id = employee.WorkingSchedule2Id,
                        Schedule3Id = employee.WorkingSchedule3Id,
                        ControllerPosition = employee.ControllerPosition,
                        CurrentControllerPosition = employee.ControllerPosition,
                        UseCard = employee.Card.UseCard,
                        CardWithPin = employee.Card.CardWithPin,
                        Card1Part = employee.Card.FirstPart,
                        Card2Part = employee.Card.SecondPart,
                        UsePin = employee.Card.UsePin,
                        Pin = employee.Card.Pin,
                        UseFingerprint = employee.Card.UseFingerprint,
                        Controllers = db.Controllers.Select(c => new EmployeeControllerViewModel
                        {
                            InterfaceType = c.InterfaceType,
                            Type = c.Type,
                            Id = c.Id,
                            NodeId = c.NodeId,
                            Name = c.Name,
                            Selected = c.Cards.Any(cr => cr.Id == employee.Id)
                        })
                        .ToList(),
                        Active = employee.Active,
                        Employed = employee.Employed
                    };
                }
                else
                {
                    // Create mode. Every controller is listed and none is ticked, so a new
                    // employee starts with no controller links.
                    List<EmployeeControllerViewModel> EmployeeControllerViewModels = db.Controllers.Select(c => new EmployeeControllerViewModel
                    {
                        InterfaceType = c.InterfaceType,
                        Type = c.Type,
                        Id = c.Id,
                        NodeId = c.NodeId,
                        Name = c.Name,
                        Selected = false
                    })
                    .ToList();

                    // The upper bound is the largest MaxPosition attribute found across all
                    // controller types. DefaultIfEmpty makes it int.MaxValue when no controllers
                    // exist. For example, types with limits 500 and 2000 give 2000, and that bound
                    // is passed with 0 to NextControllerPosition.
                    int ControllerPosition = EmployeeViewModel.NextControllerPosition(EmployeeControllerViewModels.Select(c => c.Type.GetAttribute<ControllerMaxPositionAttribute>().MaxPosition).DefaultIfEmpty(int.MaxValue).Max(), 0);

                    // A result of -1 is treated as having no free position. The user gets the
                    // notice and the window closes before anything is bound.
                    if (ControllerPosition == -1)
                    {
                        InformationWindow.Show(new InformationViewModel
                        {
                            Title = WorkingHours.Resources.Employees.Employee_Modal_NoControllerPosition_Title,
                            Content = WorkingHours.Resources.Employees.Employee_Modal_NoControllerPosition_Content,
                            Confirm = WorkingHours.Resources.Employees.Employee_Modal_NoControllerPosition_Btn
                        });
                        Close();
                        return;
                    }

                    int PersonalNumber = EmployeeViewModel.NextPersonalNumber();

                    // NextPersonalNumber uses the same -1 convention: the window explains the
                    // problem and closes instead of offering a form.
                    if (PersonalNumber == -1)
                    {
                        InformationWindow.Show(new InformationViewModel
                        {
                            Title = WorkingHours.Resources.Employees.Employee_Modal_NoPersonalNumber_Title,
                            Content = WorkingHours.Resources.Employees.Employee_Modal_NoPersonalNumber_Content,
                            Confirm = WorkingHours.Resources.Employees.Employee_Modal_NoPersonalNumber_Btn
                        });
                        Close();
                        return;
                    }

                    // The defaults are: employed and active, card, PIN and fingerprint off, both
                    // card parts 0 and a null Pin. ScheduleId is the Id of the first schedule
                    // marked IsDefault, or 0 when none is marked.
                    Employee_fm.DataContext = new EmployeeViewModel
                    {
                        PersonalNumber = PersonalNumber,
                        WorkPositions = db.WorkPositions.ToList(),
                        BusinessUnits = db.BusinessUnits.ToList(),
                        Schedules = db.WorkingSchedules.ToList(),
                        Schedules23 = WorkingSchedulesViewModel,
                        ScheduleId = db.WorkingSchedules.Any(ws => ws.IsDefault) ? db.WorkingSchedules.First(ws => ws.IsDefault).Id : 0,
                        ControllerPosition = ControllerPosition,
                        CurrentControllerPosition = ControllerPosition,
                        UseCard = false,
                        Card1Part = 0,
                        Card2Part = 0,
                        UsePin = false,
                        Pin = null,
                        UseFingerprint = false,
                        Controllers = EmployeeControllerViewModels,
                        Employed = true,
                        Active = true
                    };
                }

                log.Info("Window_Loaded", UserService.username, $"Employee id:{employeeFromList?.Id}", "Success");
            }
            catch (Exception ex)
            {
                // Any failure during loading is logged here. The window stays open, possibly with
                // no DataContext bound.
                log.Error("Window_Loaded", UserService.username, $"Employee id:{employeeFromList?.Id}", "", ex);
            }
        }

        /// <summary>
        /// Resets the App-wide progress counters. Clearing workerInProgress also ends the wait loop
        /// in Worker_DoWork if a worker is still running when the window closes.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            App.workerTotal = App.workerNumber = 0;
            App.workerInProgress = false;
        }

        private void ConfirmButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The as-cast yields null if the form is not bound to an EmployeeViewModel, for
                // example after a failed load. That case falls to the "Not valid model" log
                // together with an invalid model.
                EmployeeViewModel model = Employee_fm.DataContext as EmployeeViewModel;

                if (model != null && model.IsValid)
                {
                    // This works out the highest slot the chosen controllers can accept, so that
                    // an out-of-range position is refused before anything is saved.
                    int MaxControllerPosition = 0;
                    if (model.Controllers.Where(c => c.Selected).ToList().Count > 0)
                    {
                        // This branch runs only when at least one controller is ticked, so the
                        // filter keeps just the ticked ones. Min picks the tightest limit: ticked
                        // types with limits 500 and 2000 give 500.
                        MaxControllerPosition = model.Controllers.Where(c => c.Selected || !model.Controllers.Any(ctrl => ctrl.Selected)).Min(c => c.Type.GetAttribute<ControllerMaxPositionAttribute>().MaxPosition);
                    }
                    else
                    {
                        // With nothing ticked, the loosest limit over all controllers applies, or
                        // int.MaxValue when there are none. This matches the bound used when
                        // Window_Loaded proposed a position.
                        MaxControllerPosition = model.Controllers.Select(c => c.Type.GetAttribute<ControllerMaxPositionAttribute>().MaxPosition).DefaultIfEmpty(int.MaxValue).Max();
                    }
                    // This check reads CurrentControllerPosition, not ControllerPosition. With a
                    // limit of 500 and a current position of 600, the notice is shown and nothing
                    // is saved.
                    if (model.CurrentControllerPosition > MaxControllerPosition)
                    {
                        InformationWindow.Show(new InformationViewModel
                        {
                            Title = WorkingHours.Resources.Employees.Employee_Modal_NoControllerPosition_Title,
                            Content = WorkingHours.Resources.Employees.Employee_Modal_NoControllerPosition_Content,
                            Confirm = WorkingHours.Resources.Employees.Employee_Modal_NoControllerPosition_Btn
                        });
                        return;
                    }

                    if (employeeFromList != null && employeeFromList.Id != 0)
                    {
                        // Include loads the Card together with the employee, because the Card
                        // fields and its Controllers collection are changed below.
                        Employee employee = db.Employees.Include(em => em.Card).FirstOrDefault(em => em.Id == employeeFromList.Id);
                        if (employee == null)
                        {
                            Close();
                            log.Error("ConfirmButton_Click", UserService.username, $"Employee id:{employeeFromList?.Id}", "Employee do not exist in db", null);
                            return;
                        }

                        // The personal number must be unique among all other employees; the
                        // employee's own row is excluded by Id. The notice names the employee who
                        // already holds the number.
                        if (db.Employees.Any(em => em.PersonalNumber == model.PersonalNumber && em.Id != employeeFromList.Id))
                        {
                            InformationWindow.Show(new InformationViewModel
                            {
                                Title = WorkingHours.Resources.Employees.Employee_Modal_PersonalNumberExists_Title,
                                Content = WorkingHours.Resources.Employees.Employee_Modal_PersonalNumberExists_Content + ", " + db.Employees.FirstOrDefault(em => em.PersonalNumber == model.PersonalNumber && em.Id != employeeFromList.Id).FullName,
                                Confirm = WorkingHours.Resources.Employees.Employee_Modal_PersonalNumberExists_Btn
                            });
                            return;
                        }

                        // A card number counts as taken only when both parts match another
                        // employee's card. The check runs only when the employee is employed and
                        // the card is turned on.
                        if (model.Employed && model.UseCard)
                        {
                            if (db.Employees.Any(em => em.Card.FirstPart == model.Card1Part && em.Card.SecondPart == model.Card2Part && em.Id != employeeFromList.Id))
                            {
                                InformationWindow.Show(new InformationViewModel
                                {
                                    Title = WorkingHours.Resources.Employees.Employee_Modal_CardNumberExists_Title,
                                    Content = WorkingHours.Resources.Employees.Employee_Modal_CardNumberExists_Content + ", " + db.Employees.FirstOrDefault(em => em.Card.FirstPart == model.Card1Part && em.Card.SecondPart == model.Card2Part && em.Id != employeeFromList.Id).FullName,
                                    Confirm = WorkingHours.Resources.Employees.Employee_Modal_CardNumberExists_Btn
                                });
                                return;
                            }
                        }

                        // PIN uniqueness uses the same rule: it is checked only for an employed
                        // employee with UsePin set, and the employee's own row is ignored.
                        if (model.Employed && model.UsePin)
                        {
                            if (db.Employees.Any(em => em.Card.Pin == model.Pin && em.Id != employeeFromList.Id))
                            {
                                InformationWindow.Show(new InformationViewModel
                                {
                                    Title = WorkingHours.Resources.Employees.Employee_Modal_PinNumberExists_Title,
                                    Content = WorkingHours.Resources.Employees.Employee_Modal_PinNumberExists_Content + ", " + db.Employees.FirstOrDefault(em => em.Card.Pin == model.Pin && em.Id != employeeFromList.Id).FullName,
                                    Confirm = WorkingHours.Resources.Employees.Employee_Modal_PinNumberExists_Btn
                                });
                                return;
                            }
                        }

                        employee.Name = model.Name;
                        employee.Surname = model.Surname;
                        // Value throws when PersonalNumber is null. Such an exception lands in the
                        // outer catch and is logged, and SaveChanges is never reached.
                        employee.PersonalNumber = model.PersonalNumber.Value;
                        employee.Active = model.Active;
                        employee.Employed = model.Employed;
                        employee.WorkPositionId = model.WorkPositionId;
                        employee.BusinessUnitId = model.BusinessUnitId;
                        employee.WorkingScheduleId = model.ScheduleId;
                        employee.WorkingSchedule2Id = model.Schedule2Id;
                        employee.WorkingSchedule3Id = model.Schedule3Id;
                        // The old position must be copied before it is overwritten. The
                        // not-employed branch below reads PreviousControllerPosition after the
                        // save.
                        employee.PreviousControllerPosition = employee.ControllerPosition;
                        employee.ControllerPosition = model.ControllerPosition;
                        employee.Card.UseCard = model.UseCard;
                        employee.Card.CardWithPin = model.CardWithPin;
                        // Empty card parts are stored as 0, because the entity columns take plain
                        // values.
                        employee.Card.FirstPart = model.Card1Part.GetValueOrDefault();
                        employee.Card.SecondPart = model.Card2Part.GetValueOrDefault();
                        employee.Card.UsePin = model.UsePin;
                        employee.Card.Pin = model.Pin;
                        employee.Card.UseFingerprint = model.UseFingerprint;
                        // The model is handed to CommunicationService.SetAuthentication before
                        // Authentication is read from it, so the entity receives the value present
                        // after that call.
                        CommunicationService.SetAuthentication(model);
                        employee.Card.Authentication = model.Authentication;

                        // This brings the card's controller links in line with the ticks: each
                        // ticked controller's entity is added and each unticked one is removed.
                        // Each lookup is a separate query by Id.
                        foreach (EmployeeControllerViewModel controller in model.Controllers)
                        {
                            if (controller.Selected)
                            {
                                employee.Card.Controllers.Add(db.Controllers.First(c => c.Id == controller.Id));
                            }
                            else
                            {
                                employee.Card.Controllers.Remove(db.Controllers.First(c => c.Id == controller.Id));
                            }
                        }

                        db.SaveChanges();

                        // The caller's list item is updated in place after the save. The caller
                        // sees the new values through the same object it passed in.
                        employeeFromList.Id = employee.Id;
                        employeeFromList.FullName = employee.FullName;
                        employeeFromList.PersonalNumber = employee.PersonalNumber;
                        employeeFromList.Active = employee.Active;
                        employeeFromList.Employed = employee.Employed;
                        employeeFromList.WorkPositionId = employee.WorkPositionId;
                        // These names come through the employee's navigation properties. The Id
                        // fields alone would not give the row its display text.
                        employeeFromList.WorkPosition = employee.WorkPosition.Name;
                        employeeFromList.BusinessUnitId = employee.BusinessUnitId;
                        employeeFromList.BusinessUnit = employee.BusinessUnit.Name;
                        employeeFromList.WorkingScheduleId = employee.WorkingScheduleId;
                        employeeFromList.WorkingSchedule = employee.WorkingSchedule.Name;
                        // The display text is "first,second" when the card is on, for example
                        // parts 12 and 345 give "12,345". When the card is off it is "0,0",
                        // whatever parts are stored.
                        employeeFromList.Card = employee.Card.UseCard ? $"{employee.Card.FirstPart},{employee.Card.SecondPart}" : "0,0";
                        employeeFromList.UsePin = employee.Card.UsePin;
                        employeeFromList.UseFingerprint = employee.Card.UseFingerprint;

                        // For an employee who is not employed, this edits only the in-memory model
                        // after the database has been saved. Old card parts and the previous
                        // position are restored, and every controller is unticked. As a result,
                        // WriteToControllers skips the write loop and sends removals for every
                        // controller at the previous position.
                        if (!model.Employed)
                        {
                            model.Card1Part = model.Card1PartOld;
                            model.Card2Part = model.Card2PartOld;
                            model.ControllerPosition = employee.PreviousControllerPosition;
                            foreach (EmployeeControllerViewModel controller in model.Controllers.ToList())
                            {
                                controller.Selected = false;
                            }
                        }

                        // Nulls are replaced with 0 because WriteToControllers reads these with
                        // Value. A Pin left empty, for example, is sent as 0.
                        model.Card1Part = model.Card1Part.GetValueOrDefault();
                        model.Card2Part = model.Card2Part.GetValueOrDefault();
                        model.Pin = model.Pin.GetValueOrDefault();

                        WriteToControllers(model);
                    }
                    else
                    {
                        // On the create path no row exists yet, so any employee with the same
                        // personal number is a conflict.
                        if (db.Employees.Any(em => em.PersonalNumber == model.PersonalNumber))
                        {
                            InformationWindow.Show(new InformationViewModel
                            {
                                Title = WorkingHours.Resources.Employees.Employee_Modal_PersonalNumberExists_Title,
                                Content = WorkingHours.Resources.Employees.Employee_Modal_PersonalNumberExists_Content + ", " + db.Employees.FirstOrDefault(em => em.PersonalNumber == model.PersonalNumber).FullName,
                                Confirm = WorkingHours.Resources.Employees.Employee_Modal_PersonalNumberExists_Btn
                            });
                            return;
                        }

                        // A true result from CheckControllerPosition means the chosen slot is
                        // already in use. The save stops with the "position exists" notice.
                        if (EmployeeViewModel.CheckControllerPosition(model.ControllerPosition))
                        {
                            InformationWindow.Show(new InformationViewModel
                            {
                                Title = WorkingHours.Resources.Employees.Employee_Modal_ControllerPositionExists_Title,
                                Content = WorkingHours.Resources.Employees.Employee_Modal_ControllerPositionExists_Content,
                                Confirm = WorkingHours.Resources.Employees.Employee_Modal_ControllerPositionExists_Btn
                            });
                            return;
                        }

                        // New cards are checked against every stored card using both parts. As on
                        // the edit path, the check applies only to an employed employee with the
                        // card turned on.
                        if (model.Employed && model.UseCard)
                        {
                            if (db.Employees.Any(em => em.Card.FirstPart == model.Card1Part && em.Card.SecondPart == model.Card2Part))
                            {
                                InformationWindow.Show(new InformationViewModel
                                {
                                    Title = WorkingHours.Resources.Employees.Employee_Modal_CardNumberExists_Title,
                                    Content = WorkingHours.Resources.Employees.Employee_Modal_CardNumberExists_Content,
                                    Confirm = WorkingHours.Resources.Employees.Employee_Modal_CardNumberExists_Btn
                                });
                                return;
                            }
                        }

                        if (model.Employed && model.UsePin)
                        {
                            if (db.Employees.Any(em => em.Card.Pin == model.Pin))
                            {
                                InformationWindow.Show(new InformationViewModel
                                {
                                    Title = WorkingHours.Resources.Employees.Employee_Modal_PinNumberExists_Title,
                                    Content = WorkingHours.Resources.Employees.Employee_Modal_PinNumberExists_Content + ", " + db.Employees.FirstOrDefault(em => em.Card.Pin == model.Pin).FullName,
                                    Confirm = WorkingHours.Resources.Employees.Employee_Modal_PinNumberExists_Btn
                                });
                                return;
                            }
                        }

                        // At creation, CurrentControllerPosition is still the position proposed on
                        // load. That value becomes PreviousControllerPosition, and the position
                        // the user chose becomes ControllerPosition.
                        Employee employee = new Employee
                        {
                            Name = model.Name,
                            Surname = model.Surname,
                            PersonalNumber = model.PersonalNumber.Value,
                            Active = model.Active,
                            Employed = model.Employed,
                            WorkPositionId = model.WorkPositionId,
                            BusinessUnitId = model.BusinessUnitId,
                            WorkingScheduleId = model.ScheduleId,
                            WorkingSchedule2Id = model.Schedule2Id,
                            WorkingSchedule3Id = model.Schedule3Id,
                            PreviousControllerPosition = model.CurrentControllerPosition,
                            ControllerPosition = model.ControllerPosition,
                            Card = new Card
                            {
                                UseCard = model.UseCard,
                                CardWithPin = model.CardWithPin,
                                FirstPart = model.Card1Part.GetValueOrDefault(),
                                SecondPart = model.Card2Part.GetValueOrDefault(),
                                UsePin = model.UsePin,
                                Pin = model.Pin,
                                UseFingerprint = model.UseFingerprint,
                                Controllers = new List<Controller>()
                            }
                        };
                        // As on the edit path, Authentication is read from the model only after
                        // SetAuthentication has been called with it.
                        CommunicationService.SetAuthentication(model);
                        employee.Card.Authentication = model.Authentication;

                        // Ticked controllers are attached to the new card's list before the
                        // employee is added, so a single SaveChanges stores the employee, the card
                        // and the links together.
                        foreach (EmployeeControllerViewModel controller in model.Controllers)
                        {
                            if (controller.Selected)
                            {
                                employee.Card.Controllers.Add(db.Controllers.First(c => c.Id == controller.Id));
                            }
                            else
                            {
                                employee.Card.Controllers.Remove(db.Controllers.First(c => c.Id == controller.Id));
                            }
                        }

                        db.Employees.Add(employee);
                        db.SaveChanges();

                        // This replaces the field with a new item rather than editing one. A
                        // caller that reads employeeFromList after the dialog gets the new
                        // employee's row, including its generated Id.
                        employeeFromList = new EmployeesItemViewModel
                        {
                            Id = employee.Id,
                            FullName = employee.FullName,
                            PersonalNumber = employee.PersonalNumber,
                            Active = employee.Active,
                            Employed = employee.Employed,
                            WorkPositionId = employee.WorkPositionId,
                            WorkPosition = employee.WorkPosition.Name,
                            BusinessUnitId = employee.BusinessUnitId,
                            BusinessUnit = employee.BusinessUnit.Name,
                            WorkingScheduleId = employee.WorkingScheduleId,
                            WorkingSchedule = employee.WorkingSchedule.Name,
                            Card = employee.Card.UseCard ? $"{employee.Card.FirstPart},{employee.Card.SecondPart}" : "0,0",
                            UsePin = employee.Card.UsePin,
                            UseFingerprint = employee.Card.UseFingerprint
                        };

                        // This does the same null-to-0 step as the edit path, so
                        // WriteToControllers can read Value safely.
                        model.Card1Part = model.Card1Part.GetValueOrDefault();
                        model.Card2Part = model.Card2Part.GetValueOrDefault();
                        model.Pin = model.Pin.GetValueOrDefault();

                        WriteToControllers(model);
                    }

                    // Success is logged even though WriteToControllers catches and logs its own
                    // errors. This line means the save went through, not that the controllers
                    // received the card.
                    log.Info("ConfirmButton_Click", UserService.username, $"Employee id:{employeeFromList?.Id}", "Success");
                }
                else
                {
                    log.Error("ConfirmButton_Click", UserService.username, $"Employee id:{employeeFromList?.Id}", "Not valid model", null);
                }
            }
            catch (Exception ex)
            {
                log.Error("ConfirmButton_Click", UserService.username, $"Employee id:{employeeFromList?.Id}", "", ex);
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
            log.Info("CancelButton_Click", UserService.username, null, "Success");
        }

        private void Number_tb_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            TextBox TexBox = sender as TextBox;

            // The check runs on the text as it would look after the keystroke: the selection is
            // removed and the typed text is inserted at the caret. For example, "123" with the
            // middle digit selected and "9" typed is checked as "193". Setting Handled rejects the
            // keystroke.
            e.Handled = !IsNumber(TexBox.Text.Remove(TexBox.SelectionStart, TexBox.SelectionLength).Insert(TexBox.SelectionStart, e.Text), TexBox.Tag.ToString());
        }

        private void Number_tb_Pasting(object sender, DataObjectPastingEventArgs e)
        {
            TextBox TexBox = sender as TextBox;

            // Only string data can be pasted, and it is checked the same way as typing. Any other
            // clipboard format is cancelled outright.
            if (e.DataObject.GetDataPresent(typeof(String)))
            {
                String TextData = (String)e.DataObject.GetData(typeof(String));
                if (!IsNumber(TexBox.Text.Remove(TexBox.SelectionStart, TexBox.SelectionLength).Insert(TexBox.SelectionStart, TextData), TexBox.Tag.ToString()))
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
        /// The TextBox Tag selects the range. For "personal" it is 1 to 99999, for "card1part" and
        /// "card2part" 0 to 99999, and for "pin" 0 to 9999. Any other tag accepts any run of
        /// digits, including empty text. Leading zeros pass, since "007" parses as 7.
        /// </summary>
        private static bool IsNumber(string text, string tag)
        {
            // The regex finds any character other than 0 to 9, so signs and spaces are rejected
            // even where int.TryParse would accept them.
            Regex NonNumeric = new Regex("[^0-9]+");
            bool isNumber = int.TryParse(text, out int number);

            switch (tag)
            {
                case "personal":
                    return !NonNumeric.IsMatch(text) && isNumber && number > 0 && number < 100000 ? true : false;
                case "card1part":
                    return !NonNumeric.IsMatch(text) && isNumber && number >= 0 && number < 100000 ? true : false;
                case "card2part":
                    return !NonNumeric.IsMatch(text) && isNumber && number >= 0 && number < 100000 ? true : false;
                case "pin":
                    return !NonNumeric.IsMatch(text) && isNumber && number >= 0 && number < 10000 ? true : false;
                default:
                    return !NonNumeric.IsMatch(text);
            }
        }

        private void WriteToControllers(EmployeeViewModel model)
        {
            try
            {
                // With no controllers at all, nothing is queued and no worker starts. The else
                // branch tells the user and closes the dialog directly.
                if (model.Controllers.Any())
                {
                    // The job total is the number of all controllers, ticked or not. For each
                    // controller, either a command is queued or App.UpdateWorker is called with 1,
                    // and the offline and nothing-to-do cases are counted the same way.
                    Worker_StartWork(model.Controllers.Count());

                    // This loop goes over the ticked controllers and writes the card to each of
                    // them.
                    foreach (EmployeeControllerViewModel controller in model.Controllers.Where(c => c.Selected).ToList())
                    {
                        log.Info("WriteToControllers", UserService.username, $"Controller name:{controller.Name}", "Start adding card");

                        switch (controller.InterfaceType)
                        {
                            case ControllerInterfaceType.Serial:
                                // Only a communication whose list holds this controller with
                                // Excellent or Good activity is used. A serial link must also
                                // report IsOpen.
                                SerialCommunication serialCommunication = App.serialCommunications.FirstOrDefault(sc => sc.Controllers.Any(c => c.Id == controller.Id && (c.CommunicationActivity == ControllerCommunicationActivity.Excellent || c.CommunicationActivity == ControllerCommunicationActivity.Good)));
                                if (serialCommunication != null && serialCommunication.IsOpen())
                                {
                                    // A non-zero new position gets a write. If an old position
                                    // exists, RemoveCardForWrite for it is queued first, then
                                    // WriteCard at the new position with both card parts, the PIN
                                    // and the authentication value.
                                    if (model.ControllerPosition != 0)
                                    {
                                        if (model.CurrentControllerPosition != 0)
                                        {
                                            serialCommunication.AddCommand(ControllerCommandType.RemoveCardForWrite, controller.NodeId, model.CurrentControllerPosition);
                                        }
                                        serialCommunication.AddCommand(ControllerCommandType.WriteCard, controller.NodeId, model.ControllerPosition, model.Card1Part.Value, model.Card2Part.Value, model.Pin.Value, model.Authentication);
                                    }
                                    else
                                    {
                                        // With a new position of 0 there is nothing to write. The
                                        // old slot is cleared if there was one; otherwise the
                                        // controller is counted as done with an empty message.
                                        if (model.CurrentControllerPosition != 0)
                                        {
                                            serialCommunication.AddCommand(ControllerCommandType.RemoveCard, controller.NodeId, model.CurrentControllerPosition);
                                        }
                                        else
                                        {
                                            App.UpdateWorker("", 1);
                                        }
                                    }
                                }
                                else
                                {
                                    // An offline controller is counted as done, with its name and
                                    // the offline text passed to App.UpdateWorker. The continue
                                    // also skips the "Finish adding card" log.
                                    App.UpdateWorker(controller.Name + WorkingHours.Resources.Employees.SyncCards_ControllerIsOffline, 1);
                                    continue;
                                }
                                break;
                            case ControllerInterfaceType.IP:
                                // IP and DNS controllers follow the same rules as serial ones,
                                // except that no IsOpen check is made on the communication.
                                IpCommunication ipCommunication = App.ipCommunications.FirstOrDefault(sc => sc.Controllers.Any(c => c.Id == controller.Id && (c.CommunicationActivity == ControllerCommunicationActivity.Excellent || c.CommunicationActivity == ControllerCommunicationActivity.Good)));
                                if (ipCommunication != null)
                                {
                                    if (model.ControllerPosition != 0)
                                    {
                                        if (model.CurrentControllerPosition != 0)
                                        {
                                            ipCommunication.AddCommand(ControllerCommandType.RemoveCardForWrite, controller.NodeId, model.CurrentControllerPosition);
                                        }
                                        ipCommunication.AddCommand(ControllerCommandType.WriteCard, controller.NodeId, model.ControllerPosition, model.Card1Part.Value, model.Card2Part.Value, model.Pin.Value, model.Authentication);
                                    }
                                    else
                                    {
                                        if (model.CurrentControllerPosition != 0)
                                        {
                                            ipCommunication.AddCommand(ControllerCommandType.RemoveCard, controller.NodeId, model.CurrentControllerPosition);
                                        }
                                        else
                                        {
                                            App.UpdateWorker("", 1);
                                        }
                                    }
                                }
                                else
                                {
                                    App.UpdateWorker(controller.Name + WorkingHours.Resources.Employees.SyncCards_ControllerIsOffline, 1);
                                    continue;
                                }
                                break;
                            case ControllerInterfaceType.DNS:
                                DnsCommunication dnsCommunication = App.dnsCommunications.FirstOrDefault(sc => sc.Controllers.Any(c => c.Id == controller.Id && (c.CommunicationActivity == ControllerCommunicationActivity.Excellent || c.CommunicationActivity == ControllerCommunicationActivity.Good)));
                                if (dnsCommunication != null)
                                {
                                    if (model.ControllerPosition != 0)
                                    {
                                        if (model.CurrentControllerPosition != 0)
                                        {
                                            dnsCommunication.AddCommand(ControllerCommandType.RemoveCardForWrite, controller.NodeId, model.CurrentControllerPosition);
                                        }
                                        dnsCommunication.AddCommand(ControllerCommandType.WriteCard, controller.NodeId, model.ControllerPosition, model.Card1Part.Value, model.Card2Part.Value, model.Pin.Value, model.Authentication);
                                    }
                                    else
                                    {
                                        if (model.CurrentControllerPosition != 0)
                                        {
                                            dnsCommunication.AddCommand(ControllerCommandType.RemoveCard, controller.NodeId, model.CurrentControllerPosition);
                                        }
                                        else
                                        {
                                            App.UpdateWorker("", 1);
                                        }
                                    }
                                }
                                else
                                {
                                    App.UpdateWorker(controller.Name + WorkingHours.Resources.Employees.SyncCards_ControllerIsOffline, 1);
                                    continue;
                                }
                                break;
                        }
                        log.Info("WriteToControllers", UserService.username, $"Controller name:{controller.Name}", "Finish adding card");
                    }

                    // This loop goes over the unticked controllers. Each gets a RemoveCard for the
                    // model's current ControllerPosition, sent together with both card parts.
                    foreach (EmployeeControllerViewModel controller in model.Controllers.Where(c => !c.Selected).ToList())
                    {
                        log.Info("WriteToControllers", UserService.username, $"Controller name:{controller.Name}", "Start removing card");

                        switch (controller.InterfaceType)
                        {
                            case ControllerInterfaceType.Serial:
                                SerialCommunication serialCommunication = App.serialCommunications.FirstOrDefault(sc => sc.Controllers.Any(c => c.Id == controller.Id && (c.CommunicationActivity == ControllerCommunicationActivity.Excellent || c.CommunicationActivity == ControllerCommunicationActivity.Good)));
                                if (serialCommunication != null && serialCommunication.IsOpen())
                                {
                                    // A position of 0 means no slot to clear. The controller is
                                    // counted as done so the progress total can still be reached.
                                    if (model.ControllerPosition != 0)
                                    {
                                        serialCommunication.AddCommand(ControllerCommandType.RemoveCard, controller.NodeId, model.ControllerPosition, model.Card1Part.Value, model.Card2Part.Value);
                                    }
                                    else
                                    {
                                        App.UpdateWorker("", 1);
                                    }
                                }
                                else
                                {
                                    // An unticked controller that is offline is counted in the
                                    // same way as in the write loop, and the "Finish removing
                                    // card" log is skipped for it.
                                    App.UpdateWorker(controller.Name + WorkingHours.Resources.Employees.SyncCards_ControllerIsOffline, 1);
                                    continue;
                                }
                                break;
                            case ControllerInterfaceType.IP:
                                IpCommunication ipCommunication = App.ipCommunications.FirstOrDefault(sc => sc.Controllers.Any(c => c.Id == controller.Id && (c.CommunicationActivity == ControllerCommunicationActivity.Excellent || c.CommunicationActivity == ControllerCommunicationActivity.Good)));
                                if (ipCommunication != null)
                                {
                                    if (model.ControllerPosition != 0)
                                    {
                                        ipCommunication.AddCommand(ControllerCommandType.RemoveCard, controller.NodeId, model.ControllerPosition, model.Card1Part.Value, model.Card2Part.Value);
                                    }
                                    else
                                    {
                                        App.UpdateWorker("", 1);
                                    }
                                }
                                else
                                {
                                    App.UpdateWorker(controller.Name + WorkingHours.Resources.Employees.SyncCards_ControllerIsOffline, 1);
                                    continue;
                                }
                                break;
                            case ControllerInterfaceType.DNS:
                                DnsCommunication dnsCommunication = App.dnsCommunications.FirstOrDefault(sc => sc.Controllers.Any(c => c.Id == controller.Id && (c.CommunicationActivity == ControllerCommunicationActivity.Excellent || c.CommunicationActivity == ControllerCommunicationActivity.Good)));
                                if (dnsCommunication != null)
                                {
                                    if (model.ControllerPosition != 0)
                                    {
                                        dnsCommunication.AddCommand(ControllerCommandType.RemoveCard, controller.NodeId, model.ControllerPosition, model.Card1Part.Value, model.Card2Part.Value);
                                    }
                                    else
                                    {
                                        App.UpdateWorker("", 1);
                                    }
                                }
                                else
                                {
                                    App.UpdateWorker(controller.Name + WorkingHours.Resources.Employees.SyncCards_ControllerIsOffline, 1);
                                    continue;
                                }
                                break;
                        }
                        log.Info("WriteToControllers", UserService.username, $"Controller name:{controller.Name}", "Finish removing card");
                    }

                    log.Info("WriteToControllers", UserService.username, $"Employee id:{employeeFromList?.Id}", "Success");
                }
                else
                {
                    InformationWindow.Show(new InformationViewModel
                    {
                        Title = WorkingHours.Resources.Employees.Employee_Modal_NoActiveControllers_Title,
                        Content = WorkingHours.Resources.Employees.Employee_Modal_NoActiveControllers_Content,
                        Confirm = WorkingHours.Resources.Employees.Employee_Modal_NoActiveControllers_Btn
                    });
                    // Setting DialogResult tells the caller that the save succeeded. WPF allows
                    // this only for a window shown with ShowDialog.
                    DialogResult = true;
                    Close();
                    log.Warn("WriteToControllers", UserService.username, $"Employee id:{employeeFromList?.Id}", "No active controllers");
                }
            }
            catch (Exception ex)
            {
                log.Error("WriteToControllers", UserService.username, $"Employee id:{employeeFromList?.Id}", "", ex);
            }
        }

        /// <summary>
        /// The worker is kept in App rather than in this window, together with the total, the
        /// in-progress flag and the result text.
        /// </summary>
        private void Worker_StartWork(int jobs)
        {
            try
            {
                App.workerTotal = jobs;
                App.worker = new BackgroundWorker();
                // The handlers are attached before RunWorkerAsync, so completion and progress
                // always reach this window. WorkerReportsProgress must be true, otherwise
                // BackgroundWorker rejects any progress report.
                App.worker.RunWorkerCompleted += Worker_RunWorkerCompleted;
                App.worker.WorkerReportsProgress = true;
                App.worker.DoWork += Worker_DoWork;
                App.worker.ProgressChanged += Worker_ProgressChanged;
                App.workerInProgress = true;
                // The result text is emptied before the run. Worker_RunWorkerCompleted shows
                // whatever App.workerResult holds when the wait ends.
                App.workerResult = "";
                // Confirm is disabled while the worker runs, so a second click cannot start
                // another run against the same App state.
                Dispatcher.Invoke(new Action(() =>
                {
                    ConfirmButton.IsEnabled = false;
                    WorkerProgress_pb.Visibility = Visibility.Visible;
                }));
                App.worker.RunWorkerAsync();
            }
            catch (Exception ex)
            {
                log.Error("Worker_StartWork", UserService.username, $"Employee id:{employeeFromList?.Id}", "", ex);
            }
        }
        private void Worker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                // The background thread spins until App.workerInProgress turns false. In this file
                // only Window_Closing clears it, and the worker then completes.
                do
                {
                    // Wait until "set" to continue
                } while (App.workerInProgress);
            }
            catch (Exception ex)
            {
                log.Error("Worker_DoWork", UserService.username, $"Employee id:{employeeFromList?.Id}", "", ex);
            }
        }

        private void Worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            try
            {
                // ProgressChanged is raised on the thread that started the worker, so the progress
                // bar can be set directly.
                WorkerProgress_pb.Value = e.ProgressPercentage;
            }
            catch (Exception ex)
            {
                log.Error("Worker_ProgressChanged", UserService.username, $"Employee id:{employeeFromList?.Id}", "", ex);
            }

        }

        private void Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                // The accumulated result text is shown before the form is reset, so the user sees
                // it while the window is still open.
                MessageBox.Show(App.workerResult);
                Dispatcher.Invoke(new Action(() =>
                {
                    WorkerProgress_pb.Value = 0;
                    WorkerProgress_pb.Visibility = Visibility.Hidden;
                    ConfirmButton.IsEnabled = true;
                }));
                // The counters are cleared so the next run starts from zero. Setting DialogResult
                // then closes the dialog, which also runs Window_Closing.
                App.workerTotal = App.workerNumber = 0;
                DialogResult = true;
                Close();
            }
            catch (Exception ex)
            {
                log.Error("Worker_RunWorkerCompleted", UserService.username, $"Employee id:{employeeFromList?.Id}", "", ex);
            }
        }
    }
}
