/*
 * Holds the other-settings form: minimum time between events, logger area switches, break
 * handling, night-time bounds and deletion of old events, with one validity check over the
 * numbers.
 */
namespace WorkingHours.ViewModels
{
    public class OtherSettingsViewModel
    {
        public int? MinimumTimeBetweenEvents { get; set; }

        public bool LoggerAreaCommunication { get; set; }

        public bool LoggerAreaControllers { get; set; }

        public bool LoggerAreaReports { get; set; }

        public bool LoggerAreaEvents { get; set; }

        public bool AdditionalBreaksMinusTotal { get; set; }

        public int? NightTimeStartHour { get; set; }

        public int? NightTimeStartMinute { get; set; }

        public int? NightTimeEndHour { get; set; }

        public int? NightTimeEndMinute { get; set; }

        public bool EnableDeletingEvents { get; set; }

        public int? NumberOfDaysForOldEvents { get; set; }

        /// <summary>
        /// Every value given and none above its maximum; the number of days only when old events are deleted
        /// </summary>
        public bool IsValid => UpTo(MinimumTimeBetweenEvents, 255)
            && UpTo(NightTimeStartHour, 23) && UpTo(NightTimeStartMinute, 59)
            && UpTo(NightTimeEndHour, 23) && UpTo(NightTimeEndMinute, 59)
            && (!EnableDeletingEvents || UpTo(NumberOfDaysForOldEvents, 31));

        /// <summary>
        /// A missing value fails and the maximum itself passes, so UpTo(59, 59) is true, while
        /// UpTo(60, 59) and UpTo(null, 59) are false.
        /// </summary>
        private static bool UpTo(int? value, int maximum)
        {
            return value.HasValue && value <= maximum;
        }
    }
}
