/*
 * Records a manually added event for a currently employed employee, through a dialog bound to a
 * NewEventViewModel. On load it checks the user's Events claim, then fills the form's model with
 * employed employees and every event type except Extender. Picking an employee copies that
 * employee's stored schedule into the model, using the weekday of the model's Created time, and
 * checks the matching schedule-type radio button. Confirm drops seconds, saves an Event carrying
 * its own schedule copy, then fills newEventViewModel from the saved id and
 * EventService.CheckEvent before closing. Numeric text boxes filter typing and pasting through
 * IsNumber, keyed by each box's Tag.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using WorkingHours.DAL;
using WorkingHours.Models;
using WorkingHours.Services;
using WorkingHours.ViewModels;

namespace WorkingHours.Views
{
    /// <summary>
    /// Interaction logic for NewEventWindow.xaml
    /// </summary>
    public partial class NewEventWindow : Window
    {
        #region Globals

        //log
        private readonly LoggerService log = new LoggerService(log4net.LogManager.GetLogger("NewEventWindow"));

        //database context
        private readonly WorkingHoursDBContext db = new WorkingHoursDBContext();

        /// <summary>
        /// Read by the caller after the dialog returns true; it stays null if no save succeeded or
        /// if building it threw after the save.
        /// </summary>
        public EventViewModel newEventViewModel;

        #endregion

        public NewEventWindow()
        {
            InitializeComponent();
        }


        #region Events

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Without the Events claim the window closes before any model is bound, so later
                // handlers find a null DataContext and only log "Not valid model".
                if (!UserService.Claims.Contains(UserClaimType.Events))
                {
                    Close();

                    log.Warn(nameof(Window_Loaded), UserService.username, null, "Unauthorized");

                    return;
                }

                // Created starts at the current local time, and EventType starts as NotAssigned;
                // Extender is filtered out of the choices, so it can't be picked here.
                var model = new NewEventViewModel
                {
                    Employees = db.Employees.Where(em => em.Employed).ToList(),
                    Created = DateTime.Now,
                    Events = Enum.GetValues(typeof(EventType)).Cast<EventType>().Where(ev => ev != EventType.Extender).ToList(),
                    EventType = EventType.NotAssigned
                };

                // The model is bound to the form, not the window, and every handler reads it back
                // from NewEventData_fm.DataContext.
                NewEventData_fm.DataContext = model;

                log.Info(nameof(Window_Loaded), UserService.username, null, "Success");
            }
            catch (Exception ex)
            {
                log.Error(nameof(Window_Loaded), UserService.username, null, "", ex);
            }
        }

        private void ConfirmButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                //click event
                var model = NewEventData_fm.DataContext as NewEventViewModel;

                //if valid
                if (model != null && model.IsValid)
                {
                    //remove miliseconds effect
                    model.Created = new DateTime(model.Created.Year, model.Created.Month, model.Created.Day, model.Created.Hour, model.Created.Minute, 0);
                    
                    // Created now has minute precision: seconds and milliseconds are both cleared,
                    // e.g. 14:35:27.412 becomes 14:35:00, and that value is what the Event stores.
                    var newEvent = NewEvent(model);

                    db.Events.Add(newEvent);
                    // The save happens before the view model is built, so the id passed to
                    // NewEventViewModel and written to the log is the one held after saving.
                    db.SaveChanges();
                    
                    //create view model
                    NewEventViewModel(model, newEvent.Id);

                    //close window
                    DialogResult = true;
                    // DialogResult true signals a saved event; because NewEventViewModel swallows
                    // its own errors, this is reached even if newEventViewModel could not be
                    // filled.
                    Close();

                    log.Info(nameof(ConfirmButton_Click), UserService.username, $"New event id:{newEvent.Id};Employee id:{newEvent.EmployeeId}", "Success");
                }
                else
                    log.Error(nameof(ConfirmButton_Click), UserService.username, null, "Not valid model");
            }
            catch (Exception ex)
            {
                // Any failure, including a failed save, is logged and the window stays open with
                // its current input.
                log.Error(nameof(ConfirmButton_Click), UserService.username, null, "", ex);
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Nothing is added to the context before Confirm, so cancelling leaves no pending
            // changes and DialogResult unset.
            Close();

            log.Info(nameof(CancelButton_Click), UserService.username, null, "Success");
        }

        private void Employee_cb_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                //get model
                var model = NewEventData_fm.DataContext as NewEventViewModel;

                if (model != null)
                {
                    // SelectedValue is null when the selection is cleared, which leads to the
                    // branch that disables and unchecks the schedule-type buttons.
                    var employeeId = (int?)Employee_cb.SelectedValue;

                    if (employeeId != null)
                    {
                        //get schedule
                        var schedule = db.Employees.Where(em => em.Id == employeeId).Select(em => em.WorkingSchedule).FirstOrDefault();

                        if (schedule != null)
                        {
                            WorkingDay workingDay;

                            // The day comes from model.Created as it is when the employee is
                            // chosen, e.g. a Created value on a Wednesday copies
                            // schedule.Wednesday.
                            switch (model.Created.DayOfWeek)
                            {
                                // All seven named DayOfWeek values have cases, so default is
                                // reached only for an out-of-range value; it also lets workingDay
                                // count as assigned after the switch.
                                default:
                                    Close();
                                    return;
                                case DayOfWeek.Monday:
                                    workingDay = schedule.Monday;
                                    break;
                                case DayOfWeek.Tuesday:
                                    workingDay = schedule.Tuesday;
                                    break;
                                case DayOfWeek.Wednesday:
                                    workingDay = schedule.Wednesday;
                                    break;
                                case DayOfWeek.Thursday:
                                    workingDay = schedule.Thursday;
                                    break;
                                case DayOfWeek.Friday:
                                    workingDay = schedule.Friday;
                                    break;
                                case DayOfWeek.Saturday:
                                    workingDay = schedule.Saturday;
                                    break;
                                case DayOfWeek.Sunday:
                                    workingDay = schedule.Sunday;
                                    break;
                            }

                            // Start, end and Working come from the chosen day; the offsets, totals
                            // and break values below apply to the whole schedule.
                            model.StartHour = workingDay.StartHour;
                            model.StartMinute = workingDay.StartMinute;

                            model.EndHour = workingDay.EndHour;
                            model.EndMinute = workingDay.EndMinute;

                            model.Working = workingDay.Working;

                            model.OffsetEntrance = schedule.OffsetEntrance;
                            model.OffsetExit = schedule.OffsetExit;
                            model.UseOffsetEntrance = schedule.UseOffsetEntrance;
                            model.OffsetOvertime = schedule.OffsetOvertime;

                            model.TotalHours = schedule.TotalHours;
                            model.ClosingHours = schedule.ClosingHours;

                            model.BreakStartHour = schedule.BreakStartHour;
                            model.BreakStartMinute = schedule.BreakStartMinute;
                            model.BreakEndHour = schedule.BreakEndHour;
                            model.BreakEndMinute = schedule.BreakEndMinute;
                            model.BreakTotal = schedule.BreakTotal;
                            model.BreakTotalMax = schedule.BreakTotalMax;

                            // All three buttons are enabled first; if schedule.Type matches none
                            // of the cases, no button is newly checked and any earlier check
                            // remains.
                            Fixed_rb.IsEnabled = true;
                            PartlyFlexible_rb.IsEnabled = true;
                            Flexible_rb.IsEnabled = true;

                            switch (schedule.Type)
                            {
                                case WorkingHourType.Fixed:
                                    Fixed_rb.IsChecked = true;
                                    break;
                                case WorkingHourType.PartlyFlexible:
                                    PartlyFlexible_rb.IsChecked = true;
                                    break;
                                case WorkingHourType.Flexible:
                                    Flexible_rb.IsChecked = true;
                                    break;
                            }
                        }
                        else
                        {
                            // The model keeps whatever values it held before, and the success log
                            // below is skipped by the return.
                            log.Error(nameof(Employee_cb_SelectionChanged), UserService.username, $"Employee id:{employeeId}", "Working schedule for this employee do not exist in db");
                            return;
                        }
                    }
                    else
                    {
                        //no employee
                        Fixed_rb.IsEnabled = false;
                        // The buttons are cleared as well as disabled, so no schedule type stays
                        // chosen; the hour and break values already copied into the model are left
                        // untouched.
                        Fixed_rb.IsChecked = false;

                        PartlyFlexible_rb.IsEnabled = false;
                        PartlyFlexible_rb.IsChecked = false;

                        Flexible_rb.IsEnabled = false;
                        Flexible_rb.IsChecked = false;
                    }

                    log.Info(nameof(Employee_cb_SelectionChanged), UserService.username, $"Employee id:{employeeId}", "Success");
                }
                else
                    log.Error(nameof(Employee_cb_SelectionChanged), UserService.username, null, "Not valid model");
            }
            catch (Exception ex)
            {
                log.Error(nameof(Employee_cb_SelectionChanged), UserService.username, null, "", ex);
            }
        }

        private void Number_tb_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            var tb = sender as TextBox;

            // The candidate text is the box's text with the selection replaced by the typed
            // characters. E.g. with "2" and the caret at the end, typing "5" gives "25", which
            // fails the "hour" range, so the keystroke is dropped. Every box using this handler
            // needs a Tag, since Tag.ToString() is called on it.
            e.Handled = !IsNumber(tb.Text.Remove(tb.SelectionStart, tb.SelectionLength).Insert(tb.SelectionStart, e.Text), tb.Tag.ToString());
        }
        
        private void Number_tb_Pasting(object sender, DataObjectPastingEventArgs e)
        {
            var tb = sender as TextBox;

            //if pasted data is text
            if (e.DataObject.GetDataPresent(typeof(String)))
            {
                string text = (String)e.DataObject.GetData(typeof(String));
                // A paste is checked on the same candidate text as typing, so it can't get around
                // the per-tag ranges; data that isn't a string is cancelled outright.
                if (!IsNumber(tb.Text.Remove(tb.SelectionStart, tb.SelectionLength).Insert(tb.SelectionStart, text), tb.Tag.ToString()))
                {
                    //cancel paste
                    e.CancelCommand();
                }
            }
            else
            {
                //cancel paste
                e.CancelCommand();
            }
        }

        #endregion

        #region Utilities

        private static bool IsNumber(string text, string tag)
        {
            // The regex matches any run of non-digits, so signs, spaces, letters and decimal
            // points all fail.
            var regex = new Regex("[^0-9]+");
            // TryParse fails on an empty string and on digit strings too large for int, e.g.
            // "99999999999", so known tags reject both; leading zeros still pass, e.g. "007"
            // parses to 7.
            var isNumber = int.TryParse(text, out int number);

            // Allowed ranges: hour and closing 0–23, minute 0–59, offset and break 0–120, total
            // 0–12, overtime 0–90.
            switch (tag)
            {
                case "hour":
                    return !regex.IsMatch(text) && isNumber && number >= 0 && number < 24;
                case "minute":
                    return !regex.IsMatch(text) && isNumber && number >= 0 && number < 60;
                case "offset":
                    return !regex.IsMatch(text) && isNumber && number >= 0 && number <= 120;
                case "total":
                    return !regex.IsMatch(text) && isNumber && number >= 0 && number <= 12;
                case "closing":
                    return !regex.IsMatch(text) && isNumber && number >= 0 && number < 24;
                case "break":
                    return !regex.IsMatch(text) && isNumber && number >= 0 && number <= 120;
                case "overtime":
                    return !regex.IsMatch(text) && isNumber && number >= 0 && number <= 90;
            }

            // Unknown tags skip the range check and TryParse, so any text without non-digits
            // passes, including an empty string or a digit string of any length.
            return !regex.IsMatch(text);
        }

        private Event NewEvent(NewEventViewModel model)
        {
            // The schedule is a new EventWorkingSchedule filled from the model, not the employee's
            // WorkingSchedule, so values edited in the form after the employee was picked are what
            // gets stored. SystemDateTime records when the row was built, separate from the
            // user-chosen Created. Added, AddedBy and AuthenticationType.Manual mark the row as
            // entered by hand.
            return new Event
            {
                EmployeeId = model.EmployeeId,
                Created = model.Created,
                SystemDateTime = DateTime.Now,
                Type = model.EventType,

                WorkingSchedule = new EventWorkingSchedule
                {
                    Type = model.ScheduleType,

                    OffsetEntrance = model.OffsetEntrance,
                    OffsetExit = model.OffsetExit,
                    UseOffsetEntrance = model.UseOffsetEntrance,
                    OffsetOvertime = model.OffsetOvertime,

                    TotalHours = model.TotalHours,
                    ClosingHours = model.ClosingHours,

                    BreakStartHour = model.BreakStartHour,
                    BreakStartMinute = model.BreakStartMinute,
                    BreakEndHour = model.BreakEndHour,
                    BreakEndMinute = model.BreakEndMinute,

                    StartHour = model.StartHour,
                    StartMinute = model.StartMinute,
                    EndHour = model.EndHour,
                    EndMinute = model.EndMinute,
                    Working = model.Working,
                    BreakTotal = model.BreakTotal,
                    BreakTotalMax = model.BreakTotalMax
                },

                Added = true,
                AddedBy = UserService.username,
                Authentication = AuthenticationType.Manual
            };
        }

        private void NewEventViewModel(NewEventViewModel model, long eventId)
        {
            // Exceptions are logged and swallowed here; the event is already saved, so a failure
            // only leaves newEventViewModel unset.
            try
            {
                //chec event
                var check = EventService.CheckEvent(eventId);

                // The employee name is read again from the database by id, while Notice and
                // EventValidity come from the CheckEvent result for the saved event.
                newEventViewModel = new EventViewModel 
                {
                    Id = eventId,
                    Added = true,
                    Created = model.Created,
                    Employee = db.Employees.FirstOrDefault(em => em.Id == model.EmployeeId).FullName,
                    Type = model.EventType,
                    
                    Notice = check.Notice,
                    EventValidity = check.EventValidity
                };

                // This success entry is written under this method's name, apart from the entry
                // ConfirmButton_Click writes for the save itself.
                log.Info(nameof(NewEventViewModel), UserService.username, $"Event id:{eventId}", "Success");
            }
            catch (Exception ex)
            {
                log.Error(nameof(NewEventViewModel), UserService.username, $"Event id:{eventId}", "", ex);
            }
        }

        #endregion
    }
}
