/*
 * Start and end times for one day, with missing hour or minute parts read as zero.
 */
using System;

namespace WorkingHours.Models
{
    public class WorkingDay
    {
        public int Id { get; set; }

        public int? StartHour { get; set; }

        public int? StartMinute { get; set; }

        public int? EndHour { get; set; }

        public int? EndMinute { get; set; }

        public bool Working { get; set; }

        /// <summary>
        /// StartHour 8 with a null StartMinute gives 08:00:00, and both null give midnight.
        /// </summary>
        public TimeSpan Start => new TimeSpan(StartHour ?? 0, StartMinute ?? 0, 0);

        public TimeSpan End => new TimeSpan(EndHour ?? 0, EndMinute ?? 0, 0);
    }
}
