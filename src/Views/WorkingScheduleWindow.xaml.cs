/*
 * A WPF dialog that creates or edits one working schedule and its seven per-day entries. The
 * caller sets workingScheduleFromList before showing the window. Window_Loaded checks the user's
 * claim, then either loads the stored schedule and its days into a WorkingScheduleViewModel or
 * builds a blank one, and binds it to WorkingSchedule_fm. ConfirmButton_Click validates that
 * model, refuses a second default schedule, and then updates the tracked entity or adds a new one.
 * After SaveChanges it writes a summary back into workingScheduleFromList and sets DialogResult to
 * true. The numeric text boxes filter typed and pasted input through IsNumber, using each box's
 * Tag to pick the allowed range.
 */
using log4net;
using System;
using System.Data.Entity;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using WorkingHours.DAL;
using WorkingHours.Models;
using WorkingHours.Resources;
using WorkingHours.Services;
using WorkingHours.ViewModels;

namespace WorkingHours.Views
{
    /// <summary>
    /// Lógica de interacción para WorkingScheduleWindow.xaml
    /// </summary>
    public partial class WorkingScheduleWindow : Window
    {
        /// <summary>
        /// Set by the caller before the window opens; null or an Id of 0 means "create new". After
        /// a successful confirm it holds the saved schedule's summary: updated in place when
        /// editing, replaced by a new object when creating. The caller should read it only when the
        /// dialog returns true.
        /// </summary>
        public WorkingScheduleItemViewModel workingScheduleFromList;
        private readonly LoggerService log = new LoggerService(LogManager.GetLogger("WorkingScheduleWindow"));
        /// <summary>
        /// One context for the window's lifetime. The entity that ConfirmButton_Click changes comes
        /// from this same context, so SaveChanges persists the edits without any attach step.
        /// </summary>
        private WorkingHoursDBContext db = new WorkingHoursDBContext();

        public WorkingScheduleWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Without the register claim the window closes at once. The warning is still
                // logged because Close does not end this method; the return does.
                if (!UserService.Claims.Contains(UserClaimType.WorkingSchedulesRegister))
                {
                    Close();
                    log.Warn(nameof(Window_Loaded), UserService.username, null, "Unauthorized");
                    return;
                }

                // The same test used in ConfirmButton_Click decides between edit and create, so
                // the two handlers must agree on it.
                if (workingScheduleFromList != null && workingScheduleFromList.Id != 0)
                {
                    // Eager-loads the seven day navigations in the same query.
                    // WorkingDayModelToViewModel dereferences each day without a null check.
                    WorkingSchedule workingSchedule = db.WorkingSchedules
                       .Include(ws => ws.Monday)
                       .Include(ws => ws.Tuesday)
                       .Include(ws => ws.Wednesday)
                       .Include(ws => ws.Thursday)
                       .Include(ws => ws.Friday)
                       .Include(ws => ws.Saturday)
                       .Include(ws => ws.Sunday)
                       .FirstOrDefault(ws => ws.Id == workingScheduleFromList.Id);

                    // If selected working schedule is not in db, close window
                    if (workingSchedule == null)
                    {
                        Close();
                        log.Error(nameof(Window_Loaded), UserService.username, $"Business unit id:{workingScheduleFromList?.Id}", "Working schedule do not exist in db");
                        return;
                    }

                    // Scalar fields are copied one by one. A new column on WorkingSchedule must be
                    // added here, in the update block and in the create initializer of
                    // ConfirmButton_Click.
                    WorkingSchedule_fm.DataContext = new WorkingScheduleViewModel
                    {
                        Name = workingSchedule.Name,
                        IsDefault = workingSchedule.IsDefault,
                        Type = workingSchedule.Type,
                        OffsetEntrance = workingSchedule.OffsetEntrance,
                        OffsetExit = workingSchedule.OffsetExit,
                        UseOffsetEntrance = workingSchedule.UseOffsetEntrance,
                        OffsetOvertime = workingSchedule.OffsetOvertime,
                        TotalHours = workingSchedule.TotalHours,
                        ClosingHours = workingSchedule.ClosingHours,
                        BreakStartHour = workingSchedule.BreakStartHour,
                        BreakStartMinute = workingSchedule.BreakStartMinute,
                        BreakEndHour = workingSchedule.BreakEndHour,
                        BreakEndMinute = workingSchedule.BreakEndMinute,
                        BreakTotal = workingSchedule.BreakTotal,
                        BreakTotalMax = workingSchedule.BreakTotalMax,

                        Monday = WorkingDayModelToViewModel(workingSchedule.Monday),
                        Tuesday = WorkingDayModelToViewModel(workingSchedule.Tuesday),
                        Wednesday = WorkingDayModelToViewModel(workingSchedule.Wednesday),
                        Thursday = WorkingDayModelToViewModel(workingSchedule.Thursday),
                        Friday = WorkingDayModelToViewModel(workingSchedule.Friday),
                        Saturday = WorkingDayModelToViewModel(workingSchedule.Saturday),
                        Sunday = WorkingDayModelToViewModel(workingSchedule.Sunday)
                    };
                }
                else
                {
                    // A new schedule starts as fixed type and not default, with Monday to Saturday
                    // marked working and Sunday not; start and end times keep the view model's own
                    // defaults.
                    WorkingSchedule_fm.DataContext = new WorkingScheduleViewModel()
                    {
                        IsDefault = false,
                        Type = WorkingHourType.Fixed,
                        Monday = new WorkingDayViewModel { Working = true },
                        Tuesday = new WorkingDayViewModel { Working = true },
                        Wednesday = new WorkingDayViewModel { Working = true },
                        Thursday = new WorkingDayViewModel { Working = true },
                        Friday = new WorkingDayViewModel { Working = true },
                        Saturday = new WorkingDayViewModel { Working = true },
                        Sunday = new WorkingDayViewModel { Working = false }
                    };
                }

                // Reached on both the edit and the create paths, but not after the early closes
                // above.
                log.Info(nameof(Window_Loaded), UserService.username, $"Business unit id:{workingScheduleFromList?.Id}", "Success");
            }
            catch (Exception error)
            {
                // Exceptions are only logged. The window stays open with whatever DataContext was
                // assigned before the failure, possibly none.
                log.Error(nameof(Window_Loaded), UserService.username, $"Business unit id:{workingScheduleFromList?.Id}", "", error);
            }
        }

        private void ConfirmButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Check if model data is valid
                if (WorkingSchedule_fm.DataContext is WorkingScheduleViewModel model && model.IsValid)
                {
                    // An edit re-queries the schedule instead of reusing what Window_Loaded read,
                    // so the changes land on a freshly tracked entity with its days loaded.
                    if (workingScheduleFromList != null && workingScheduleFromList.Id != 0)
                    {
                        WorkingSchedule workingSchedule = db.WorkingSchedules
                        .Include(ws => ws.Monday)
                        .Include(ws => ws.Tuesday)
                        .Include(ws => ws.Wednesday)
                        .Include(ws => ws.Thursday)
                        .Include(ws => ws.Friday)
                        .Include(ws => ws.Saturday)
                        .Include(ws => ws.Sunday)
                        .FirstOrDefault(ws => ws.Id == workingScheduleFromList.Id);

                        // If selected working schedule is not in db, close window
                        if (workingSchedule == null)
                        {
                            Close();
                            log.Error(nameof(ConfirmButton_Click), UserService.username, $"Business unit id:{workingScheduleFromList?.Id}", "Working schedule do not exist in db");
                            return;
                        }

                        // Exists another default?
                        if (model.IsDefault && db.WorkingSchedules.Any(ws => ws.IsDefault && ws.Id != workingScheduleFromList.Id))
                        {
                            InformationWindow.Show(new InformationViewModel
                            {
                                Title = Registers.WorkingSchedule_Modal_DefaultExistsWorkingSchedule_Title,
                                Content = Registers.WorkingSchedule_Modal_DefaultExistsWorkingSchedule_Content,
                                Confirm = Registers.WorkingSchedule_Modal_DefaultExistsWorkingSchedule_Btn
                            });
                            log.Warn(nameof(ConfirmButton_Click), UserService.username, $"Business unit id:{workingScheduleFromList?.Id}", "Another default already exsits");
                            return;
                        }

                        // Changed WorkingSchedule model properties
                        workingSchedule.Name = model.Name;
                        // Each assignment overwrites the tracked entity; change tracking turns
                        // these into an update on SaveChanges.
                        workingSchedule.IsDefault = model.IsDefault;
                        workingSchedule.Type = model.Type;
                        workingSchedule.OffsetEntrance = model.OffsetEntrance;
                        workingSchedule.OffsetExit = model.OffsetExit;
                        workingSchedule.UseOffsetEntrance = model.UseOffsetEntrance;
                        workingSchedule.OffsetOvertime = model.OffsetOvertime;
                        workingSchedule.TotalHours = model.TotalHours;
                        workingSchedule.ClosingHours = model.ClosingHours;
                        workingSchedule.BreakStartHour = model.BreakStartHour;
                        workingSchedule.BreakStartMinute = model.BreakStartMinute;
                        workingSchedule.BreakEndHour = model.BreakEndHour;
                        workingSchedule.BreakEndMinute = model.BreakEndMinute;
                        workingSchedule.BreakTotal = model.BreakTotal;
                        workingSchedule.BreakTotalMax = model.BreakTotalMax;

                        // Changed WorkingDay model properties
                        WorkingDayModelChangeFromViewModel(workingSchedule.Monday, model.Monday);
                        WorkingDayModelChangeFromViewModel(workingSchedule.Tuesday, model.Tuesday);
                        WorkingDayModelChangeFromViewModel(workingSchedule.Wednesday, model.Wednesday);
                        WorkingDayModelChangeFromViewModel(workingSchedule.Thursday, model.Thursday);
                        WorkingDayModelChangeFromViewModel(workingSchedule.Friday, model.Friday);
                        WorkingDayModelChangeFromViewModel(workingSchedule.Saturday, model.Saturday);
                        WorkingDayModelChangeFromViewModel(workingSchedule.Sunday, model.Sunday);

                        // One SaveChanges writes the schedule row and all seven day rows changed
                        // through their navigations.
                        db.SaveChanges();

                        // Changed info in workingScheduleFromList so list is updated when window is closed
                        workingScheduleFromList.Id = workingSchedule.Id;
                        workingScheduleFromList.Name = workingSchedule.Name;
                        workingScheduleFromList.Type = workingSchedule.Type;
                        workingScheduleFromList.IsDefault = workingSchedule.IsDefault;
                        // The employee count is fetched after the save, so the list shows the
                        // current number of employees assigned to this schedule.
                        workingScheduleFromList.Count = DatabaseService.GetEmployeesNumberInWorkingSchedule(workingSchedule.Id);

                        // Setting DialogResult requires the window to have been opened with
                        // ShowDialog; otherwise WPF throws, the catch block logs it, and the save
                        // has already happened.
                        DialogResult = true;
                        Close();
                    }
                    else
                    {
                        // Exists another default?
                        if (model.IsDefault && db.WorkingSchedules.Any(ws => ws.IsDefault))
                        {
                            // For a new schedule any existing default blocks another, because
                            // there is no own Id to exclude.
                            InformationWindow.Show(new InformationViewModel
                            {
                                Title = Registers.WorkingSchedule_Modal_DefaultExistsWorkingSchedule_Title,
                                Content = Registers.WorkingSchedule_Modal_DefaultExistsWorkingSchedule_Content,
                                Confirm = Registers.WorkingSchedule_Modal_DefaultExistsWorkingSchedule_Btn
                            });
                            log.Warn(nameof(ConfirmButton_Click), UserService.username, $"Business unit id:{workingScheduleFromList?.Id}", "Another default already exsits");
                            return;
                        }

                        // New Working Schedule
                        WorkingSchedule workingSchedule = new WorkingSchedule
                        {
                            Name = model.Name,
                            IsDefault = model.IsDefault,
                            Type = model.Type,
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
                            BreakTotal = model.BreakTotal,
                            BreakTotalMax = model.BreakTotalMax,

                            Monday = WorkingDayViewModelToModel(model.Monday),
                            Tuesday = WorkingDayViewModelToModel(model.Tuesday),
                            Wednesday = WorkingDayViewModelToModel(model.Wednesday),
                            Thursday = WorkingDayViewModelToModel(model.Thursday),
                            Friday = WorkingDayViewModelToModel(model.Friday),
                            Saturday = WorkingDayViewModelToModel(model.Saturday),
                            Sunday = WorkingDayViewModelToModel(model.Sunday)
                        };

                        // The day objects are reachable through the schedule's navigations, so
                        // adding the schedule also adds all seven days.
                        db.WorkingSchedules.Add(workingSchedule);

                        // After SaveChanges the generated key is present on workingSchedule.Id,
                        // which the summary below relies on.
                        db.SaveChanges();

                        // Changed info in workingScheduleFromList so list is updated when window is closed
                        workingScheduleFromList = new WorkingScheduleItemViewModel
                        {
                            Id = workingSchedule.Id,
                            Name = workingSchedule.Name,
                            Type = workingSchedule.Type,
                            IsDefault = workingSchedule.IsDefault,
                            Count = 0
                        };

                        // The new summary replaces the field with Count 0, since a schedule
                        // created just now has no employees assigned yet.
                        DialogResult = true;
                        Close();
                    }

                    // Only runs when one of the two branches completed. The early returns for a
                    // missing schedule or a duplicate default skip it.
                    log.Info(nameof(ConfirmButton_Click), UserService.username, $"Business unit id:{workingScheduleFromList?.Id}", "Success");
                }
                else
                {
                    // An invalid model is only logged; the window stays open so the fields can be
                    // corrected.
                    log.Error(nameof(ConfirmButton_Click), UserService.username, $"Business unit id:{workingScheduleFromList?.Id}", "Not valid model");
                }
            }
            catch (Exception error)
            {
                // A failure from SaveChanges or the count query lands here; the window stays open
                // and workingScheduleFromList may be partly updated.
                log.Error(nameof(ConfirmButton_Click), UserService.username, $"Business unit id:{workingScheduleFromList?.Id}", "", error);
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Builds the text as it would look after the keystroke: the selection is removed and the
        /// typed text is inserted at the caret. Example: "23" with the caret at the end plus typed
        /// "3" gives "233", which the "hour" rule rejects, so the key is swallowed. Each box using
        /// this handler needs a non-null Tag.
        /// </summary>
        private void Number_tb_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            e.Handled = !IsNumber(textBox.Text.Remove(textBox.SelectionStart, textBox.SelectionLength).Insert(textBox.SelectionStart, e.Text), textBox.Tag.ToString());
        }

        /// <summary>
        /// Pasting builds the same candidate text with the clipboard string in place of the
        /// keystroke. Any paste that is not plain string data is cancelled outright.
        /// </summary>
        private void Number_tb_Pasting(object sender, DataObjectPastingEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            if (e.DataObject.GetDataPresent(typeof(System.String)))
            {
                string clipboard = (string)e.DataObject.GetData(typeof(System.String));
                if (!IsNumber(textBox.Text.Remove(textBox.SelectionStart, textBox.SelectionLength).Insert(textBox.SelectionStart, clipboard), textBox.Tag.ToString()))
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
        /// Returns true when the candidate text is acceptable for the box's Tag. The regex rejects
        /// any non-digit character, so "-5" or " 5" fail even though int.TryParse could parse them.
        /// int.TryParse fails on digit strings too large for int, so every ranged tag rejects those
        /// as well.
        /// </summary>
        private static bool IsNumber(string text, string tag)
        {
            Regex regex = new Regex("[^0-9]+");
            bool isNumber = int.TryParse(text, out int number);

            switch (tag)
            {
                case "hour":
                    // Hours from 0 to 23 inclusive.
                    return !regex.IsMatch(text) && isNumber && (number >= 0) && (number < 24);

                case "minute":
                    // Minutes from 0 to 59 inclusive.
                    return !regex.IsMatch(text) && isNumber && (number >= 0) && (number < 60);

                // Offset in minutes, 0 to 120 inclusive; 120 passes and 121 fails.
                case "offset":
                    // 2 hours in minutes max
                    return !regex.IsMatch(text) && isNumber && (number >= 0) && !(number > 120);

                // Total in whole hours, 0 to 12 inclusive.
                case "total":
                    // 12 hours max
                    return !regex.IsMatch(text) && isNumber && (number >= 0) && !(number > 12);

                // Same 0 to 23 range as "hour".
                case "closing":
                    return !regex.IsMatch(text) && isNumber && (number >= 0) && (number < 24);

                // Break in minutes, 0 to 120 inclusive.
                case "break":
                    // 2 hours in minutes max
                    return !regex.IsMatch(text) && isNumber && (number >= 0) && !(number > 120);

                // Overtime in minutes, 0 to 90 inclusive; 90 passes and 91 fails.
                case "overtime":
                    // 1h 30min in minutes max
                    return !regex.IsMatch(text) && isNumber && (number >= 0) && !(number > 90); 
                    

                // For any other tag, all-digit text passes with no range or length limit, and so
                // does empty text.
                default:
                    return !regex.IsMatch(text);
            };
        }

        // Map WorkingDay model to WorkingDayViewModel
        private WorkingDayViewModel WorkingDayModelToViewModel(WorkingDay model)
        {
            // Copies the five day fields into a new view model. The model must not be null, which
            // is why the caller's query includes every day.
            return new WorkingDayViewModel
            {
                StartHour = model.StartHour,
                StartMinute = model.StartMinute,
                EndHour = model.EndHour,
                EndMinute = model.EndMinute,
                Working = model.Working
            };
        }

        // Map WorkingDayViewModel to WorkingDay model (only for new working day)
        private WorkingDay WorkingDayViewModelToModel(WorkingDayViewModel viewModel, int modelId = 0)
        {
            // Every call in this window leaves modelId at 0, so each day built here is a new row
            // inserted together with its schedule.
            return new WorkingDay
            {
                Id = modelId,
                StartHour = viewModel.StartHour,
                StartMinute = viewModel.StartMinute,
                EndHour = viewModel.EndHour,
                EndMinute = viewModel.EndMinute,
                Working = viewModel.Working
            };
        }

        // Change WorkingDay model properties from WorkingDayViewModel
        private void WorkingDayModelChangeFromViewModel(WorkingDay model, WorkingDayViewModel viewModel)
        {
            // Edits the tracked day in place, so the existing row keeps its Id and is updated
            // rather than replaced.
            model.StartHour = viewModel.StartHour;
            model.StartMinute = viewModel.StartMinute;
            model.EndHour = viewModel.EndHour;
            model.EndMinute = viewModel.EndMinute;
            model.Working = viewModel.Working;
        }
    }
}
