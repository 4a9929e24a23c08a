/*
 * A WPF dialog for editing one stored event and its working schedule. On load it checks the Events
 * claim, reads the event with its schedule through a database context kept for the window's
 * lifetime, and binds a ChangeEventViewModel to EventData_fm. On confirm it reads the event again
 * and, the first time an event is changed, copies the current values into the *Original fields. It
 * then writes the edited values, saves, and refreshes the caller's selectedEvent from
 * EventService.CheckEvent. Text boxes tagged with a range name accept only digit text within that
 * range, and selectedEvent must be set before the window loads because loading reads its Id.
 */
using log4net;
using QLicense;
using System;
using System.Data.Entity;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using WorkingHours.DAL;
using WorkingHours.Services;
using WorkingHours.ViewModels;

namespace WorkingHours.Views
{
    public partial class EventWindow : Window
    {
        #region Services
        /// <summary>
        /// Every handler logs through this wrapper with the method name, the current user, a
        /// context string such as the event id, and a message.
        /// </summary>
        private readonly LoggerService log = new LoggerService(LogManager.GetLogger("EventWindow"));
        #endregion Services

        /// <summary>
        /// One context serves both loading and saving, so the event that ConfirmButton_Click
        /// queries is tracked by the same instance that SaveChanges writes through.
        /// </summary>
        private WorkingHoursDBContext db = new WorkingHoursDBContext();

        /// <summary>
        /// Row supplied by the caller, whose Id picks the event to edit; after a save its Changed,
        /// Created, Type, Notice and EventValidity are overwritten in place so the caller sees the
        /// result without reloading.
        /// </summary>
        public ViewModels.EventViewModel selectedEvent;

        public EventWindow()
        {
            InitializeComponent();
        }

        #region Events
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Users without the Events claim get the window closed before any database read,
                // and the return stops the rest of loading.
                if (!(UserService.Claims.Contains(UserClaimType.Events)))
                {
                    this.Close();
                    log.Warn("Window_Loaded", UserService.username, null, "Unauthorized");
                    return;
                }

                // WorkingSchedule is included because most view model fields come from it;
                // FirstOrDefault yields null when no row has this Id, which the next check handles
                // by closing.
                var edit = db.Events.Include(ev => ev.WorkingSchedule).Where(ev => ev.Id == selectedEvent.Id).FirstOrDefault();
                if (edit == null)
                {
                    this.Close();
                    log.Error("Window_Loaded", UserService.username, string.Format("Event id:{0}", selectedEvent.Id), "Event do not exist in db", null);
                    return;
                }

                // Each schedule field is paired with its stored *Original counterpart. Events
                // lists every EventType except Extender, so that type is not offered as a choice.
                var viewModel = new ChangeEventViewModel
                {
                    Added = edit.Added,
                    AddedBy = edit.AddedBy,
                    Changed = edit.Changed,
                    ChangedBy = edit.ChangedBy,
                    Removed = edit.Removed,
                    RemovedBy = edit.RemovedBy,
                    Employee = edit.Employee.Name + " " + edit.Employee.Surname,

                    Created = edit.Created,
                    CreatedOriginal = edit.CreatedOriginal,
                    Events = Enum.GetValues(typeof(EventType)).Cast<EventType>().Where(ev => ev != EventType.Extender).ToList(),
                    EventType = edit.Type,
                    EventTypeOriginal = edit.TypeOriginal,
                    ScheduleType = edit.WorkingSchedule.Type,
                    ScheduleTypeOriginal = edit.WorkingSchedule.TypeOriginal,
                    StartHour = edit.WorkingSchedule.StartHour,
                    StartHourOriginal = edit.WorkingSchedule.StartHourOriginal,
                    StartMinute = edit.WorkingSchedule.StartMinute,
                    StartMinuteOriginal = edit.WorkingSchedule.StartMinuteOriginal,
                    EndHour = edit.WorkingSchedule.EndHour,
                    EndHourOriginal = edit.WorkingSchedule.EndHourOriginal,
                    EndMinute = edit.WorkingSchedule.EndMinute,
                    EndMinuteOriginal = edit.WorkingSchedule.EndMinuteOriginal,
                    Working = edit.WorkingSchedule.Working,
                    WorkingOriginal = edit.WorkingSchedule.WorkingOriginal,
                    UseOffsetEntrance = edit.WorkingSchedule.UseOffsetEntrance,
                    UseOffsetEntranceOriginal = edit.WorkingSchedule.UseOffsetEntranceOriginal,
                    OffsetOvertime = edit.WorkingSchedule.OffsetOvertime,
                    OffsetOvertimeOriginal = edit.WorkingSchedule.OffsetOvertimeOriginal,
                    OffsetEntrance = edit.WorkingSchedule.OffsetEntrance,
                    OffsetEntranceOriginal = edit.WorkingSchedule.OffsetEntranceOriginal,
                    OffsetExit = edit.WorkingSchedule.OffsetExit,
                    OffsetExitOriginal = edit.WorkingSchedule.OffsetExitOriginal,
                    TotalHours = edit.WorkingSchedule.TotalHours,
                    TotalHoursOriginal = edit.WorkingSchedule.TotalHoursOriginal,
                    ClosingHours = edit.WorkingSchedule.ClosingHours,
                    ClosingHoursOriginal = edit.WorkingSchedule.ClosingHoursOriginal,
                    BreakStartHour = edit.WorkingSchedule.BreakStartHour,
                    BreakStartHourOriginal = edit.WorkingSchedule.BreakStartHourOriginal,
                    BreakStartMinute = edit.WorkingSchedule.BreakStartMinute,
                    BreakStartMinuteOriginal = edit.WorkingSchedule.BreakStartMinuteOriginal,
                    BreakEndHour = edit.WorkingSchedule.BreakEndHour,
                    BreakEndHourOriginal = edit.WorkingSchedule.BreakEndHourOriginal,
                    BreakEndMinute = edit.WorkingSchedule.BreakEndMinute,
                    BreakEndMinuteOriginal = edit.WorkingSchedule.BreakEndMinuteOriginal,
                    BreakTotal = edit.WorkingSchedule.BreakTotal,
                    BreakTotalOriginal = edit.WorkingSchedule.BreakTotalOriginal,
                    BreakTotalMax = edit.WorkingSchedule.BreakTotalMax,
                    BreakTotalMaxOriginal = edit.WorkingSchedule.BreakTotalMaxOriginal,
                };

                // Binding the view model here makes it the object ConfirmButton_Click later reads
                // back through DataContext.
                this.EventData_fm.DataContext = viewModel;
                log.Info("Window_Loaded", UserService.username, string.Format("Event id:{0}", selectedEvent.Id), "Success");
            }
            catch (Exception exc)
            {
                // Any failure during loading is only logged and the window stays open, possibly
                // with no DataContext set.
                log.Error("Window_Loaded", UserService.username, string.Format("Event id:{0}", selectedEvent.Id), "", exc);
            }
        }

        private void ConfirmButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The as cast gives null when loading never set a ChangeEventViewModel, which
                // sends the click to the "Not valid model" branch.
                ChangeEventViewModel viewModel = this.EventData_fm.DataContext as ChangeEventViewModel;
                if (viewModel != null && viewModel.IsValid)
                {
                    // The entity is queried again here rather than kept from loading.
                    var edit = db.Events.Include(ev => ev.WorkingSchedule).Where(ev => ev.Id == selectedEvent.Id).FirstOrDefault();
                    if (edit == null)
                    {
                        this.Close();
                        log.Error("ConfirmButton_Click", UserService.username, string.Format("Event id:{0}", selectedEvent.Id), "Event do not exist in db", null);
                        return;
                    }
                    
                    // Rebuilding from its parts drops sub-second precision and leaves Kind as
                    // Unspecified, so for example 08:15:30.742 is stored as 08:15:30.
                    viewModel.Created = new DateTime(viewModel.Created.Year, viewModel.Created.Month, viewModel.Created.Day, viewModel.Created.Hour, viewModel.Created.Minute, viewModel.Created.Second);
                    // Originals are captured only on the first edit, so they keep the pre-edit
                    // values across later edits; this must run before ChangeData overwrites the
                    // current fields.
                    if (!edit.Changed)
                        CopyToOriginalData(edit);
                    ChangeData(viewModel, edit);
                    // The save happens before ChangeEventViewModel asks EventService.CheckEvent
                    // about the event by its id.
                    db.SaveChanges();
                    ChangeEventViewModel(viewModel);

                    // Setting DialogResult requires the window to have been opened with
                    // ShowDialog, and true tells that caller the event was saved.
                    this.DialogResult = true;
                    this.Close();
                    log.Info("ConfirmButton_Click", UserService.username, string.Format("Event id:{0};Employee id:{1}", edit.Id, edit.EmployeeId), "Success");
                }
                else
                {
                    // An invalid model saves nothing and leaves the window open for correction.
                    log.Error("ConfirmButton_Click", UserService.username, string.Format("Event id:{0}", selectedEvent.Id), "Not valid model", null);
                }
            }
            catch (Exception exc)
            {
                log.Error("ConfirmButton_Click", UserService.username, string.Format("Event id:{0}", selectedEvent.Id), "", exc);
            }
        }

        /// <summary>
        /// Closing without setting DialogResult makes ShowDialog return false, and nothing is
        /// saved.
        /// </summary>
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
            log.Info("CancelButton_Click", UserService.username, null, "Success");
        }

        private void Number_tb_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            TextBox tb = sender as TextBox;
            // Builds the text as it would read after this keystroke: the selected span is removed
            // and the typed text is inserted at the caret. For example, with "12", the caret at
            // the end and "5" typed, the text becomes "125", which fails the "hour" range, so
            // Handled is true and the key is blocked. Every box using this handler needs a Tag.
            e.Handled = !IsNumber(tb.Text.Remove(tb.SelectionStart, tb.SelectionLength).Insert(tb.SelectionStart, e.Text), tb.Tag.ToString());
        }

        private void Number_tb_Pasting(object sender, DataObjectPastingEventArgs e)
        {
            TextBox tb = sender as TextBox;
            // Pasted text is checked the same way as typed text, against the result after it
            // replaces the selection; pastes that carry no string are cancelled.
            if (e.DataObject.GetDataPresent(typeof(String)))
            {
                String text = (String)e.DataObject.GetData(typeof(String));
                if (!IsNumber(tb.Text.Remove(tb.SelectionStart, tb.SelectionLength).Insert(tb.SelectionStart, text), tb.Tag.ToString()))
                    e.CancelCommand();
            }
            else
                e.CancelCommand();
        }
        #endregion Events

        /// <summary>
        /// The tag selects an inclusive range: hour and closing allow 0–23, minute 0–59, offset and
        /// break 0–120, total 0–12, and overtime 0–90. The regex rejects any non-digit, so "-1", "
        /// 5" or "+3" fail even though int.TryParse would accept them. Digit strings too long for
        /// int fail TryParse. An empty string fails every ranged tag but passes the default, which
        /// checks digits only.
        /// </summary>
        private static bool IsNumber(string text, string tag)
        {
            Regex regex = new Regex("[^0-9]+");
            bool isNumber = int.TryParse(text, out int number);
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
                default:
                    return !regex.IsMatch(text);
            }
        }

        /// <summary>
        /// Copies each current event and schedule value into its *Original field, including
        /// SystemDateTime. The Added and Removed audit fields are left as they are.
        /// </summary>
        private void CopyToOriginalData(Models.Event selectedEvent)
        {
            selectedEvent.CreatedOriginal = selectedEvent.Created;
            selectedEvent.SystemDateTimeOriginal = selectedEvent.SystemDateTime;
            selectedEvent.TypeOriginal = selectedEvent.Type;
            selectedEvent.WorkingSchedule.TypeOriginal = selectedEvent.WorkingSchedule.Type;
            selectedEvent.WorkingSchedule.OffsetEntranceOriginal = selectedEvent.WorkingSchedule.OffsetEntrance;
            selectedEvent.WorkingSchedule.OffsetExitOriginal = selectedEvent.WorkingSchedule.OffsetExit;
            selectedEvent.WorkingSchedule.UseOffsetEntranceOriginal = selectedEvent.WorkingSchedule.UseOffsetEntrance;
            selectedEvent.WorkingSchedule.OffsetOvertimeOriginal = selectedEvent.WorkingSchedule.OffsetOvertime;
            selectedEvent.WorkingSchedule.TotalHoursOriginal = selectedEvent.WorkingSchedule.TotalHours;
            selectedEvent.WorkingSchedule.ClosingHoursOriginal = selectedEvent.WorkingSchedule.ClosingHours;
            selectedEvent.WorkingSchedule.BreakStartHourOriginal = selectedEvent.WorkingSchedule.BreakStartHour;
            selectedEvent.WorkingSchedule.BreakStartMinuteOriginal = selectedEvent.WorkingSchedule.BreakStartMinute;
            selectedEvent.WorkingSchedule.BreakEndHourOriginal = selectedEvent.WorkingSchedule.BreakEndHour;
            selectedEvent.WorkingSchedule.BreakEndMinuteOriginal = selectedEvent.WorkingSchedule.BreakEndMinute;
            selectedEvent.WorkingSchedule.StartHourOriginal = selectedEvent.WorkingSchedule.StartHour;
            selectedEvent.WorkingSchedule.StartMinuteOriginal = selectedEvent.WorkingSchedule.StartMinute;
            selectedEvent.WorkingSchedule.EndHourOriginal = selectedEvent.WorkingSchedule.EndHour;
            selectedEvent.WorkingSchedule.EndMinuteOriginal = selectedEvent.WorkingSchedule.EndMinute;
            selectedEvent.WorkingSchedule.WorkingOriginal = selectedEvent.WorkingSchedule.Working;
            selectedEvent.WorkingSchedule.BreakTotalOriginal = selectedEvent.WorkingSchedule.BreakTotal;
            selectedEvent.WorkingSchedule.BreakTotalMaxOriginal = selectedEvent.WorkingSchedule.BreakTotalMax;
        }

        /// <summary>
        /// Writes the view model's values onto the tracked entity. SystemDateTime is set to the
        /// local time of the edit rather than taken from the model, and Changed and ChangedBy mark
        /// who edited the event.
        /// </summary>
        private void ChangeData(ChangeEventViewModel model, Models.Event selectedEvent)
        {
            selectedEvent.Created = model.Created;
            selectedEvent.SystemDateTime = DateTime.Now;
            selectedEvent.Type = model.EventType;
            selectedEvent.WorkingSchedule.Type = model.ScheduleType;
            selectedEvent.WorkingSchedule.OffsetEntrance = model.OffsetEntrance;
            selectedEvent.WorkingSchedule.OffsetExit = model.OffsetExit;
            selectedEvent.WorkingSchedule.UseOffsetEntrance = model.UseOffsetEntrance;
            selectedEvent.WorkingSchedule.OffsetOvertime = model.OffsetOvertime;
            selectedEvent.WorkingSchedule.TotalHours = model.TotalHours;
            selectedEvent.WorkingSchedule.ClosingHours = model.ClosingHours;
            selectedEvent.WorkingSchedule.BreakStartHour = model.BreakStartHour;
            selectedEvent.WorkingSchedule.BreakStartMinute = model.BreakStartMinute;
            selectedEvent.WorkingSchedule.BreakEndHour = model.BreakEndHour;
            selectedEvent.WorkingSchedule.BreakEndMinute = model.BreakEndMinute;
            selectedEvent.WorkingSchedule.StartHour = model.StartHour;
            selectedEvent.WorkingSchedule.StartMinute = model.StartMinute;
            selectedEvent.WorkingSchedule.EndHour = model.EndHour;
            selectedEvent.WorkingSchedule.EndMinute = model.EndMinute;
            selectedEvent.WorkingSchedule.Working = model.Working;
            selectedEvent.WorkingSchedule.BreakTotal = model.BreakTotal;
            selectedEvent.WorkingSchedule.BreakTotalMax = model.BreakTotalMax;
            selectedEvent.Changed = true;
            selectedEvent.ChangedBy = UserService.username;
        }

        /// <summary>
        /// Refreshes the caller's row after the save. Errors here are logged and not rethrown, so a
        /// failure still lets ConfirmButton_Click close the window with DialogResult true.
        /// </summary>
        private void ChangeEventViewModel(ChangeEventViewModel model)
        {
            try
            {
                // CheckEvent supplies the Notice and EventValidity values copied onto the row
                // below.
                var check = EventService.CheckEvent(selectedEvent.Id);
                selectedEvent.Changed = true;
                selectedEvent.Created = model.Created;
                selectedEvent.Type = model.EventType;
                selectedEvent.Notice = check.Notice;
                selectedEvent.EventValidity = check.EventValidity;
                log.Info("ConfirmButton_Click", UserService.username, string.Format("Event id:{0}", selectedEvent.Id), "ChangeEventViewModel");
            }
            catch (Exception exc)
            {
                log.Error("ChangeEventViewModel", UserService.username, string.Format("Event id:{0}", selectedEvent.Id), "", exc);
            }
        }
    }
}
