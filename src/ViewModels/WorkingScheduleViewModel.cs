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
        /// Named; working days with their start and end unless the schedule is flexible, which needs its total hours;
        /// the entrance offset when it is used
        /// </summary>
        public bool IsValid => !string.IsNullOrWhiteSpace(Name)
            && (Type == WorkingHourType.Flexible
                ? TotalHours.HasValue
                : new[] { Monday, Tuesday, Wednesday, Thursday, Friday, Saturday, Sunday }
                    .All(d => !d.Working || d.StartHour.HasValue && d.StartMinute.HasValue && d.EndHour.HasValue && d.EndMinute.HasValue))
            && (!UseOffsetEntrance || OffsetEntrance.HasValue);
    }
}
