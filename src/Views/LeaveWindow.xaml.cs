/*
 * Registers a leave for one employee or for every active, employed employee, turning a date range
 * into per-day records and saving them through one database context held for the window's
 * lifetime. Loading checks the LeavesRegister claim and builds the form model. Confirming calls
 * AddLeave once per target employee; each call reuses the shared model, splits the range into
 * days, asks IsWorkingDay and CalculateTotalHours for each day's status and hours, saves a Leave
 * and appends a summary row to leavesFromList. The numeric text boxes filter input through
 * IsNumber according to each box's Tag.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using WorkingHours.DAL;
using WorkingHours.Models;
using WorkingHours.ViewModels;
using log4net;
using WorkingHours.Services;
using System.Collections.Generic;
using WorkingHours.Resources;
using System.Data.Entity;

namespace WorkingHours.Views
{
    /// <summary>
    /// Interaction logic for LeaveWindow.xaml
    /// </summary>
    public partial class LeaveWindow : Window
    {
        private readonly LoggerService log = new LoggerService(LogManager.GetLogger("LeaveWindow"));
        /// <summary>
        /// Shared by every handler, so entities loaded or added while the window is open stay
        /// tracked by this one context.
        /// </summary>
        private WorkingHoursDBContext db = new WorkingHoursDBContext();
        private LeaveViewModel model;
        /// <summary>
        /// Gets one summary row for each leave that AddLeave saved; public so code holding the
        /// window can read the rows after it closes.
        /// </summary>
        public List<LeavesItemViewModel> leavesFromList = new List<LeavesItemViewModel>();

        public LeaveWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Without the LeavesRegister claim the window closes before the model is built, so
                // model stays null and ConfirmButton_Click only logs an invalid model.
                if (!UserService.Claims.Contains(UserClaimType.LeavesRegister))
                {
                    Close();
                    log.Warn(nameof(Window_Loaded), UserService.username, null, "Unauthorized");
                    return;
                }

                // EmployeeId starts at -1, apart from the 0 used by the all-employees entry; only
                // employed staff are listed and Schedules starts empty.
                model = new LeaveViewModel
                {
                    EmployeeId = -1,
                    Employees = db.Employees.Where(em => em.Employed).ToList(),
                    Types = Enum.GetValues(typeof(LeaveType)).Cast<LeaveType>().ToList(),
                    Schedules = new List<WorkingSchedule>(),
                };

                // The placeholder with Id 0 goes at the top of the in-memory list only; choosing
                // it makes ConfirmButton_Click register the leave for everyone.
                model.Employees.Insert(0, new Employee() { Id = 0, Name = Registers.Leaves_AllEmployees });
                Leave_fm.DataContext = model;

                log.Info(nameof(Window_Loaded), UserService.username, null, "Success");
            }
            catch (Exception ex)
            {
                log.Error(nameof(Window_Loaded), UserService.username, null, "", ex);
            }
        }

        private void ConfirmButton_Click(object sender, RoutedEventArgs e)
        {
            if (model != null && model.IsValid)
            {
                bool saved = true;
                // Id 0 means all employees: each active, employed employee gets a separate leave
                // computed from their own primary schedule, while a single employee uses the
                // schedule chosen in the form. The &= keeps the loop going after a failure, so
                // earlier leaves stay saved while DialogResult becomes false.
                if (model.EmployeeId != 0)
                {
                    saved = AddLeave(model.EmployeeId, model.ScheduleId);
                }
                else
                {
                    foreach (var em in db.Employees.Where(emp => emp.Active && emp.Employed).ToList())
                    {
                        saved &= AddLeave(em.Id, em.WorkingSchedule.Id);
                    }
                }

                DialogResult = saved;
                Close();
            }
            else
            {
                log.Warn(nameof(ConfirmButton_Click), UserService.username, null, "Not valid model");
            }
        }

        /// <summary>
        /// Add leave duration per employee
        /// </summary>
        /// <param name="employeeId"></param>
        /// <returns>False when the leave was not saved</returns>
        private bool AddLeave(int employeeId, int scheduleId)
        {
            try
            {
                // The id is written back into the shared model, so after an all-employees run
                // model.EmployeeId holds the last employee processed.
                model.EmployeeId = employeeId;

                var employee = db.Employees.FirstOrDefault(em => em.Id == employeeId);
                var schedule = db.WorkingSchedules.FirstOrDefault(ws => ws.Id == scheduleId);

                List<LeaveDay> leaveDays = new List<LeaveDay>();

                // Counts whole days between From and To plus one, so both ends are included: from
                // the 3rd to the 5th gives 2 days, Range(0, 3), dates 3, 4 and 5. The cast drops
                // partial days, and a To before From gives a negative count that makes Range
                // throw, which the catch below turns into a false return.
                var days = Enumerable.Range(0, 1 + (int)(model.To.Value - model.From.Value).TotalDays).Select(offset => model.From.Value.AddDays(offset)).ToList(); // List of dates that refers to current leave

                bool isWorkingDay = false;

                foreach (var date in days.ToList())
                {
                    // Holidays are checked before any schedule, comparing dates with the time
                    // dropped on the database side; such a day gets 0 hours and counts in
                    // TotalDays but not in TotalWorkingDays.
                    if (db.Holidays.Any(h => DbFunctions.TruncateTime(h.Date) == date.Date))
                    {
                        leaveDays.Add(new LeaveDay { Date = date, TotalHours = 0, Type = model.Type, DayType = LeaveDayType.Holiday });
                        continue;
                    }

                    // With flexible hours only the primary schedule decides whether a day is
                    // worked, and every worked day gets the same HoursPerDay from the form.
                    if (model.HasFlexible)
                    {
                        isWorkingDay = IsWorkingDay(schedule, date);
                        leaveDays.Add(new LeaveDay { Date = date, TotalHours = isWorkingDay ? model.HoursPerDay.Value : 0, Type = model.Type, DayType = isWorkingDay ? LeaveDayType.Working : LeaveDayType.NonWorking });
                    }
                    else
                    {
                        var daySchedule = schedule;
                        isWorkingDay = IsWorkingDay(schedule, date);

                        // When the primary schedule marks the day off, the second and then the
                        // third schedule are tried in that order; the first one working that day
                        // supplies the hours.
                        if (!isWorkingDay)
                        {
                            if (employee.WorkingSchedule2 != null && IsWorkingDay(employee.WorkingSchedule2, date))
                            {
                                daySchedule = employee.WorkingSchedule2;
                                isWorkingDay = true;
                            }
                            else if (employee.WorkingSchedule3 != null && IsWorkingDay(employee.WorkingSchedule3, date))
                            {
                                daySchedule = employee.WorkingSchedule3;
                                isWorkingDay = true;
                            }
                        }

                        leaveDays.Add(new LeaveDay { Date = date, TotalHours = isWorkingDay ? CalculateTotalHours(daySchedule, date) : 0, Type = model.Type, DayType = isWorkingDay ? LeaveDayType.Working : LeaveDayType.NonWorking });
                    }
                }

                // Totals come from the day list: five days with three working at 8 hours and two
                // off give TotalDays 5, TotalWorkingDays 3, TotalHours 24.
                var leave = new Leave
                {
                    EmployeeId = employeeId,
                    From = model.From.Value,
                    To = model.To.Value,
                    TotalWorkingDays = leaveDays.Count(ld => ld.DayType == LeaveDayType.Working),
                    TotalDays = leaveDays.Count,
                    TotalHours = leaveDays.Sum(ld => ld.TotalHours),
                    Type = model.Type,
                    LeaveDays = leaveDays
                };

                db.Leaves.Add(leave);
                db.SaveChanges();

                // Built after SaveChanges so the row carries the new leave id; name and personal
                // number are read through the leave's Employee navigation.
                leavesFromList.Add(new LeavesItemViewModel
                {
                    Id = leave.Id,
                    Employee = leave.Employee.Name + " " + leave.Employee.Surname,
                    PersonalNumber = leave.Employee.PersonalNumber,
                    From = leave.From,
                    To = leave.To,
                    TotalWorkingDays = leave.TotalWorkingDays,
                    TotalDays = leave.TotalDays,
                    TotalHours = leave.TotalHours,
                    Type = leave.Type,
                });

                log.Info(nameof(ConfirmButton_Click), UserService.username, $"Employee id:{employeeId};Leave id:{leave.Id}", "Success");
                return true;
            }
            catch (Exception ex)
            {
                // Any exception, including one rethrown by IsWorkingDay or CalculateTotalHours, is
                // logged and reported as false, so the caller's loop continues.
                log.Error(nameof(ConfirmButton_Click), UserService.username, $"Employee id:{employeeId}", "", ex);
                return false;
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
            log.Info(nameof(CancelButton_Click), UserService.username, null, "Success");
        }

        private void PersonalNumber_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                var tb = (TextBox)sender;
                // An empty box maps to personal number 0. FirstOrDefault yields 0 when no employee
                // matches, the same id as the all-employees entry.
                var employeeNumber = !string.IsNullOrEmpty(tb.Text) ? int.Parse(tb.Text) : 0;
                model.EmployeeId = db.Employees.Where(em => em.PersonalNumber == employeeNumber).Select(em => em.Id).FirstOrDefault();
            }
            catch (Exception ex)
            {
                log.Error(nameof(PersonalNumber_TextChanged), UserService.username, null, "", ex);
            }
        }

        private void Number_tb_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            var tb = sender as TextBox;
            // Builds the text as it would read after the keystroke, with the typed characters
            // replacing any selection, and blocks the input when that text fails the rule named by
            // the box's Tag. For a "personal" box holding "123" with the caret at the end, typing
            // 4 checks "1234".
            e.Handled = !IsNumber(tb.Text.Remove(tb.SelectionStart, tb.SelectionLength).Insert(tb.SelectionStart, e.Text), tb.Tag.ToString());
        }

        private void Number_tb_Pasting(object sender, DataObjectPastingEventArgs e)
        {
            var tb = sender as TextBox;
            // Non-text clipboard data is rejected; pasted text goes through the same
            // replace-the-selection check as typed input.
            if (e.DataObject.GetDataPresent(typeof(String)))
            {
                String text = (String)e.DataObject.GetData(typeof(String));
                if (!IsNumber(tb.Text.Remove(tb.SelectionStart, tb.SelectionLength).Insert(tb.SelectionStart, text), tb.Tag.ToString())) e.CancelCommand();
            }
            else e.CancelCommand();
        }

        private static bool IsNumber(string text, string tag)
        {
            // The pattern finds any non-digit, so signs, spaces and separators fail for every tag.
            // "personal" needs a value from 1 to 99999 and "hours" from 1 to 24, and text too long
            // for an int fails the parse; any other tag only requires digits, so empty text
            // passes.
            var regex = new System.Text.RegularExpressions.Regex("[^0-9]+"); //regex that matches disallowed text
            var isNumber = int.TryParse(text, out int number);
            switch (tag)
            {
                case "personal":
                    return !regex.IsMatch(text) && isNumber && number > 0 && number < 100000;
                case "hours":
                    return !regex.IsMatch(text) && isNumber && number > 0 && number < 25;
                default:
                    return !regex.IsMatch(text);
            }
        }

        private bool IsWorkingDay(WorkingSchedule workingSchedule, DateTime date)
        {
            try
            {
                // Returns the Working flag of the schedule's entry for that weekday; an exception
                // is logged with the schedule id and date, then rethrown to AddLeave.
                switch (date.DayOfWeek)
                {
                    case DayOfWeek.Monday:
                        return workingSchedule.Monday.Working;
                    case DayOfWeek.Tuesday:
                        return workingSchedule.Tuesday.Working;
                    case DayOfWeek.Wednesday:
                        return workingSchedule.Wednesday.Working;
                    case DayOfWeek.Thursday:
                        return workingSchedule.Thursday.Working;
                    case DayOfWeek.Friday:
                        return workingSchedule.Friday.Working;
                    case DayOfWeek.Saturday:
                        return workingSchedule.Saturday.Working;
                    case DayOfWeek.Sunday:
                        return workingSchedule.Sunday.Working;
                    default:
                        return workingSchedule.Monday.Working;
                }
            }
            catch (Exception ex)
            {
                log.Error(nameof(IsWorkingDay), UserService.username, $"Working schedule id:{workingSchedule.Id};" + $"Date:{date}", "", ex);
                
                throw ex;
            }
        }

        private double CalculateTotalHours(WorkingSchedule workingSchedule, DateTime date)
        {
            try
            {
                // Fixed schedules take hours from the weekday's start and end times; any other
                // type uses the schedule's single TotalHours value.
                if (workingSchedule.Type == WorkingHourType.Fixed)
                {
                    WorkingDay workingDay;
                    switch (date.DayOfWeek)
                    {
                        case DayOfWeek.Monday:
                            workingDay = workingSchedule.Monday;
                            break;
                        case DayOfWeek.Tuesday:
                            workingDay = workingSchedule.Tuesday;
                            break;
                        case DayOfWeek.Wednesday:
                            workingDay = workingSchedule.Wednesday;
                            break;
                        case DayOfWeek.Thursday:
                            workingDay = workingSchedule.Thursday;
                            break;
                        case DayOfWeek.Friday:
                            workingDay = workingSchedule.Friday;
                            break;
                        case DayOfWeek.Saturday:
                            workingDay = workingSchedule.Saturday;
                            break;
                        case DayOfWeek.Sunday:
                            workingDay = workingSchedule.Sunday;
                            break;
                        default:
                            workingDay = workingSchedule.Monday;
                            break;
                    }

                    // Adding 24 before the modulo handles shifts past midnight: 22:00 to 06:00
                    // gives (6 - 22 + 24) % 24 = 8, and 08:00 to 16:00 also gives 8. Equal start
                    // and end give 0.
                    return (workingDay.End.TotalHours - workingDay.Start.TotalHours + 24) % 24;
                }
                else
                {
                    return workingSchedule.TotalHours.Value;
                }
            }
            catch (Exception ex)
            {
                log.Error(nameof(CalculateTotalHours), UserService.username, $"Working schedule id:{workingSchedule.Id};" + $"Date:{date}", "", ex);

                throw ex;
            }
        }
    }
}
