using System.Linq;
using WorkingHours.Services;

namespace WorkingHours.ViewModels
{
    public class WorkingScheduleViewModel
    {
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

        public WorkingDayViewModel Monday { get; set; }

        public WorkingDayViewModel Tuesday { get; set; }

        public WorkingDayViewModel Wednesday { get; set; }

        public WorkingDayViewModel Thursday { get; set; }

        public WorkingDayViewModel Friday { get; set; }

        public WorkingDayViewModel Saturday { get; set; }

        public WorkingDayViewModel Sunday { get; set; }

        /// <summary>
        /// Named; working days with their start and end, and the break, unless the schedule is flexible, which needs its total hours;
        /// the total hours of a partly flexible schedule; the entrance and exit offsets of a fixed one; the entrance offset when it is used
        /// </summary>
        public bool IsValid => !string.IsNullOrWhiteSpace(Name)
            && (Type == WorkingHourType.Flexible
                ? TotalHours.HasValue
                : new[] { Monday, Tuesday, Wednesday, Thursday, Friday, Saturday, Sunday }
                    .All(d => !d.Working || d.StartHour.HasValue && d.StartMinute.HasValue && d.EndHour.HasValue && d.EndMinute.HasValue)
                    && BreakStartHour.HasValue && BreakStartMinute.HasValue && BreakEndHour.HasValue && BreakEndMinute.HasValue)
            && (Type != WorkingHourType.PartlyFlexible || TotalHours.HasValue)
            && (Type != WorkingHourType.Fixed || OffsetEntrance.HasValue && OffsetExit.HasValue)
            && (!UseOffsetEntrance || OffsetEntrance.HasValue);
    }
}
