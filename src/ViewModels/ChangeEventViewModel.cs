/*
 * Extends the event and schedule form with who added, changed or removed the event and with an
 * Original copy of its time, type and schedule fields. Each Original is nullable, so an original
 * that was never set can be told apart from any real value.
 */
using System;
using WorkingHours.Services;

namespace WorkingHours.ViewModels
{
    public class ChangeEventViewModel : EventScheduleViewModel
    {
        public bool Added { get; set; }

        public string AddedBy { get; set; }

        public bool Changed { get; set; }

        public string ChangedBy { get; set; }

        public bool Removed { get; set; }

        public string RemovedBy { get; set; }

        public string Employee { get; set; }

        /// <summary>
        /// Created, EventType and ScheduleType are non-nullable in the base class, yet their
        /// originals here are nullable.
        /// </summary>
        public DateTime? CreatedOriginal { get; set; }

        public EventType? EventTypeOriginal { get; set; }

        public WorkingHourType? ScheduleTypeOriginal { get; set; }

        public int? StartHourOriginal { get; set; }

        public int? StartMinuteOriginal { get; set; }

        public int? EndHourOriginal { get; set; }

        public int? EndMinuteOriginal { get; set; }

        public bool? WorkingOriginal { get; set; }

        public bool? UseOffsetEntranceOriginal { get; set; }

        public int? OffsetOvertimeOriginal { get; set; }

        public int? OffsetEntranceOriginal { get; set; }

        public int? OffsetExitOriginal { get; set; }

        public int? TotalHoursOriginal { get; set; }

        public int? ClosingHoursOriginal { get; set; }

        public int? BreakStartHourOriginal { get; set; }

        public int? BreakStartMinuteOriginal { get; set; }

        public int? BreakEndHourOriginal { get; set; }

        public int? BreakEndMinuteOriginal { get; set; }

        public int? BreakTotalOriginal { get; set; }

        public int? BreakTotalMaxOriginal { get; set; }
    }
}
