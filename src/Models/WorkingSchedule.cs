/*
 * Holds one working schedule: its type, entrance, exit and overtime offsets, total and closing
 * hours, a break window stored as separate nullable hour and minute parts, break totals, and one
 * WorkingDay per weekday. BreakStart and BreakEnd rebuild the break window as TimeSpans from those
 * parts.
 */
using System;
using WorkingHours.Services;

namespace WorkingHours.Models
{
    public class WorkingSchedule
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public bool IsDefault { get; set; }

        public WorkingHourType Type { get; set; }

        public int? OffsetEntrance { get; set; }

        public int? OffsetExit { get; set; }

        public bool UseOffsetEntrance { get; set; }

        public int? OffsetOvertime { get; set; }

        public int? TotalHours { get; set; }

        public int? ClosingHours { get; set; }

        public int? BreakStartHour { get; set; }

        public int? BreakStartMinute { get; set; }

        public int? BreakEndHour { get; set; }

        public int? BreakEndMinute { get; set; }

        public int? BreakTotal { get; set; }

        public int? BreakTotalMax { get; set; }

        public virtual WorkingDay Monday { get; set; }

        public virtual WorkingDay Tuesday { get; set; }

        public virtual WorkingDay Wednesday { get; set; }

        public virtual WorkingDay Thursday { get; set; }

        public virtual WorkingDay Friday { get; set; }

        public virtual WorkingDay Saturday { get; set; }

        public virtual WorkingDay Sunday { get; set; }

        /// <summary>
        /// A null hour or minute counts as 0, so hour 12 with a null minute gives 12:00:00, and
        /// both parts null give 00:00:00.
        /// </summary>
        public TimeSpan BreakStart => new TimeSpan(BreakStartHour ?? 0, BreakStartMinute ?? 0, 0);

        public TimeSpan BreakEnd => new TimeSpan(BreakEndHour ?? 0, BreakEndMinute ?? 0, 0);
    }
}
