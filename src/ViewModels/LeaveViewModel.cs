using System;
using System.Collections.Generic;
using System.Linq;
using WorkingHours.DAL;
using WorkingHours.Models;
using WorkingHours.Services;

namespace WorkingHours.ViewModels
{
    public class LeaveViewModel : ObservableViewModel
    {
        private int employeeId;
        private List<WorkingSchedule> schedules;
        private int scheduleId;

        /// <summary>
        /// Selected employee (0 for all employees); choosing one loads the working schedules of that employee
        /// </summary>
        public int EmployeeId
        {
            get => employeeId;
            set
            {
                Set(ref employeeId, value);
                using (var db = new WorkingHoursDBContext())
                {
                    var employee = db.Employees.FirstOrDefault(em => em.Id == value);
                    Schedules = employee == null ? new List<WorkingSchedule>()
                        : new[] { employee.WorkingSchedule, employee.WorkingSchedule2, employee.WorkingSchedule3 }.Where(ws => ws != null).ToList();
                }
                ScheduleId = Schedules.Select(ws => ws.Id).FirstOrDefault();
            }
        }

        public List<Employee> Employees { get; set; }

        public List<LeaveType> Types { get; set; }

        public LeaveType Type { get; set; }

        public List<WorkingSchedule> Schedules { get => schedules; set => Set(ref schedules, value); }

        public int ScheduleId { get => scheduleId; set => Set(ref scheduleId, value); }

        public DateTime? From { get; set; }

        public DateTime? To { get; set; }

        public int? HoursPerDay { get; set; }

        /// <summary>
        /// The employee works on a flexible schedule, so the hours per day of leave are entered
        /// </summary>
        public bool HasFlexible => Schedules != null && Schedules.Any(ws => ws.Type == WorkingHourType.Flexible);

        /// <summary>
        /// An employee (or all) with a schedule, a type, and From not after To; the hours per day for a flexible schedule
        /// </summary>
        public bool IsValid => EmployeeId >= 0 && (EmployeeId == 0 || ScheduleId != 0) && Type != default(LeaveType)
            && From.HasValue && To.HasValue && From <= To && (!HasFlexible || HoursPerDay.HasValue);
    }
}
