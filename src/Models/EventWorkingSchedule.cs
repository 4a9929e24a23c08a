/*
 * Working-schedule values stored with a single event and keyed by the same Id as that event. Every
 * setting has a nullable twin ending in Original beside it, so the row can hold a second value for
 * each.
 */
using WorkingHours.Services;

namespace WorkingHours.Models
{
    public class EventWorkingSchedule
    {
        /// <summary>
        /// Equal to the owning event's Id; the database generates no separate identity for it.
        /// </summary>
        public long Id { get; set; }

        public WorkingHourType Type { get; set; }

        public WorkingHourType? TypeOriginal { get; set; }

        public bool Working { get; set; }

        public bool? WorkingOriginal { get; set; }

        /// <summary>
        /// Times are split into hour and minute, for example StartHour 8 and StartMinute 30, and
        /// all of them are nullable.
        /// </summary>
        public int? StartHour { get; set; }

        public int? StartHourOriginal { get; set; }

        public int? StartMinute { get; set; }

        public int? StartMinuteOriginal { get; set; }

        public int? EndHour { get; set; }

        public int? EndHourOriginal { get; set; }

        public int? EndMinute { get; set; }

        public int? EndMinuteOriginal { get; set; }

        /// <summary>
        /// Non-nullable fields such as Working and UseOffsetEntrance always have a value, so only
        /// their Original twins can be null.
        /// </summary>
        public bool UseOffsetEntrance { get; set; }

        public bool? UseOffsetEntranceOriginal { get; set; }

        public int? OffsetEntrance { get; set; }

        public int? OffsetEntranceOriginal { get; set; }

        public int? OffsetExit { get; set; }

        public int? OffsetExitOriginal { get; set; }

        public int? OffsetOvertime { get; set; }

        public int? OffsetOvertimeOriginal { get; set; }

        public int? TotalHours { get; set; }

        public int? TotalHoursOriginal { get; set; }

        public int? ClosingHours { get; set; }

        public int? ClosingHoursOriginal { get; set; }

        public int? BreakStartHour { get; set; }

        public int? BreakStartHourOriginal { get; set; }

        public int? BreakStartMinute { get; set; }

        public int? BreakStartMinuteOriginal { get; set; }

        public int? BreakEndHour { get; set; }

        public int? BreakEndHourOriginal { get; set; }

        public int? BreakEndMinute { get; set; }

        public int? BreakEndMinuteOriginal { get; set; }

        public int? BreakTotal { get; set; }

        public int? BreakTotalOriginal { get; set; }

        public int? BreakTotalMax { get; set; }

        public int? BreakTotalMaxOriginal { get; set; }
    }
}
