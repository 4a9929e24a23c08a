/*
 * Holds an event's time and type together with a full copy of the schedule fields: working window,
 * offsets, total and closing hours, break window and break totals. Validate chooses which fields
 * must be filled from ScheduleType and Working, so one form serves every schedule type.
 * DataErrorViewModel shows the returned texts on the fields, and IsValid needs all of them to be
 * null.
 */
using System;
using System.Collections.Generic;
using WorkingHours.Services;

namespace WorkingHours.ViewModels
{
    /// <summary>
    /// An event with the working schedule it is checked against, as the event dialogs edit it
    /// </summary>
    public abstract class EventScheduleViewModel : DataErrorViewModel
    {
        private int? startHour;
        private int? startMinute;
        private int? endHour;
        private int? endMinute;
        private bool working;
        private int? offsetEntrance;
        private int? offsetExit;
        private bool useOffsetEntrance;
        private int? offsetOvertime;
        private int? totalHours;
        private int? closingHours;
        private int? breakStartHour;
        private int? breakStartMinute;
        private int? breakEndHour;
        private int? breakEndMinute;
        private int? breakTotal;
        private int? breakTotalMax;

        public DateTime Created { get; set; }

        public List<EventType> Events { get; set; }

        public EventType EventType { get; set; }

        public WorkingHourType ScheduleType { get; set; }

        public int? StartHour { get => startHour; set => Set(ref startHour, value); }

        public int? StartMinute { get => startMinute; set => Set(ref startMinute, value); }

        public int? EndHour { get => endHour; set => Set(ref endHour, value); }

        public int? EndMinute { get => endMinute; set => Set(ref endMinute, value); }

        public bool Working { get => working; set => Set(ref working, value); }

        public int? OffsetEntrance { get => offsetEntrance; set => Set(ref offsetEntrance, value); }

        public int? OffsetExit { get => offsetExit; set => Set(ref offsetExit, value); }

        public bool UseOffsetEntrance { get => useOffsetEntrance; set => Set(ref useOffsetEntrance, value); }

        public int? OffsetOvertime { get => offsetOvertime; set => Set(ref offsetOvertime, value); }

        public int? TotalHours { get => totalHours; set => Set(ref totalHours, value); }

        public int? ClosingHours { get => closingHours; set => Set(ref closingHours, value); }

        public int? BreakStartHour { get => breakStartHour; set => Set(ref breakStartHour, value); }

        public int? BreakStartMinute { get => breakStartMinute; set => Set(ref breakStartMinute, value); }

        public int? BreakEndHour { get => breakEndHour; set => Set(ref breakEndHour, value); }

        public int? BreakEndMinute { get => breakEndMinute; set => Set(ref breakEndMinute, value); }

        public int? BreakTotal { get => breakTotal; set => Set(ref breakTotal, value); }

        public int? BreakTotalMax { get => breakTotalMax; set => Set(ref breakTotalMax, value); }

        protected override string Validate(string propertyName)
        {
            // Start and end times are checked only on a working day of a non-flexible schedule;
            // with Working false or a Flexible type, StartHour may even stay null.
            bool hasWorkingTime = Working && ScheduleType != WorkingHourType.Flexible;
            // Breaks depend on the type alone: every non-flexible schedule needs a full break
            // window, even when Working is false.
            bool hasBreakTime = ScheduleType != WorkingHourType.Flexible;

            switch (propertyName)
            {
                case nameof(Created):
                    // A moment later than now is rejected; DateTime.Now is read on each call, so
                    // the result can change as the clock moves on.
                    return Created > DateTime.Now ? Resources.Events.Event_DateTime_Error2 : null;
                case nameof(EventType):
                    // NotAssigned counts as no type chosen.
                    return EventType == EventType.NotAssigned ? Resources.Events.Event_EventType_Error : null;
                case nameof(StartHour):
                    // InRange also fails on null, so each part must be filled: hours 0 to 23,
                    // minutes 0 to 59, e.g. 24 or -1 fails.
                    return hasWorkingTime ? InRange(StartHour, 23, Resources.Events.Event_StartHour_Error) : null;
                case nameof(StartMinute):
                    return hasWorkingTime ? InRange(StartMinute, 59, Resources.Events.Event_StartMinute_Error) : null;
                case nameof(EndHour):
                    return hasWorkingTime ? InRange(EndHour, 23, Resources.Events.Event_EndHour_Error) : null;
                case nameof(EndMinute):
                    return hasWorkingTime ? InRange(EndMinute, 59, Resources.Events.Event_EndMinute_Error) : null;
                case nameof(TotalHours):
                    // Required for every type except Fixed; only presence is checked, so any
                    // number, negative included, passes.
                    return ScheduleType != WorkingHourType.Fixed ? Required(TotalHours, Resources.Events.Event_TotalHours_Error) : null;
                case nameof(OffsetEntrance):
                    // Needed when UseOffsetEntrance is on or the schedule is Fixed; for other
                    // types with the flag off it may stay null.
                    return UseOffsetEntrance || ScheduleType == WorkingHourType.Fixed ? Required(OffsetEntrance, Resources.Events.Event_OffsetEntrance_Error) : null;
                case nameof(OffsetExit):
                    // Needed only for a Fixed schedule.
                    return ScheduleType == WorkingHourType.Fixed ? Required(OffsetExit, Resources.Events.Event_OffsetExit_Error) : null;
                case nameof(BreakStartHour):
                    return hasBreakTime ? InRange(BreakStartHour, 23, Resources.Events.Event_BreakStartHour_Error) : null;
                case nameof(BreakStartMinute):
                    return hasBreakTime ? InRange(BreakStartMinute, 59, Resources.Events.Event_BreakStartMinute_Error) : null;
                case nameof(BreakEndHour):
                    return hasBreakTime ? InRange(BreakEndHour, 23, Resources.Events.Event_BreakEndHour_Error) : null;
                case nameof(BreakEndMinute):
                    return hasBreakTime ? InRange(BreakEndMinute, 59, Resources.Events.Event_BreakEndMinute_Error) : null;
                // OffsetOvertime, ClosingHours, BreakTotal, BreakTotalMax and every other property
                // fall here and never report an error.
                default:
                    return null;
            }
        }
    }
}
