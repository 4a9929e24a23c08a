/*
 * Carries one row of the leaves list: the employee's full name and personal number, together with
 * the leave's period, its day and hour totals, and its type.
 */
using System;
using WorkingHours.Services;

namespace WorkingHours.ViewModels
{
    public class LeavesItemViewModel
    {
        public int Id { get; set; }

        public string Employee { get; set; }

        public int PersonalNumber { get; set; }

        public DateTime From { get; set; }

        public DateTime To { get; set; }

        public int TotalWorkingDays { get; set; }

        public int TotalDays { get; set; }

        public double TotalHours { get; set; }

        public LeaveType Type { get; set; }
    }
}
