/*
 * One weekday of a schedule form: whether it is a working day, plus its start and end hour and
 * minute.
 */
namespace WorkingHours.ViewModels
{
    public class WorkingDayViewModel
    {
        public int? StartHour { get; set; }

        public int? StartMinute { get; set; }

        public int? EndHour { get; set; }

        public int? EndMinute { get; set; }

        public bool Working { get; set; }
    }
}
