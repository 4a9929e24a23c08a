/*
 * A leave of one type for one employee between From and To, with stored day and hour totals and
 * its individual LeaveDays, which link back through LeaveId.
 */
using System;
using System.Collections.Generic;
using WorkingHours.Services;

namespace WorkingHours.Models
{
    public class Leave
    {
        public int Id { get; set; }

        public int EmployeeId { get; set; }

        public virtual Employee Employee { get; set; }

        public DateTime From { get; set; }

        public DateTime To { get; set; }

        public int TotalWorkingDays { get; set; }

        public int TotalDays { get; set; }

        public double TotalHours { get; set; }

        public LeaveType Type { get; set; }

        public virtual ICollection<LeaveDay> LeaveDays { get; set; }
    }
}
