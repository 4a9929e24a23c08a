/*
 * A single dated entry of a leave with its hours and type; LeaveId ties it to its parent Leave.
 */
using System;
using WorkingHours.Services;

namespace WorkingHours.Models
{
    public class LeaveDay
    {
        public int Id { get; set; }

        public int LeaveId { get; set; }

        public virtual Leave Leave { get; set; }

        public DateTime Date { get; set; }

        public double TotalHours { get; set; }

        public LeaveType Type { get; set; }

        public LeaveDayType DayType { get; set; }
    }
}
