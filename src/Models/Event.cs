/*
 * Stored attendance event for one employee, with its creation and system times, type,
 * authentication and card parts.
 */
using System;
using WorkingHours.Services;

namespace WorkingHours.Models
{
    public class Event
    {
        public long Id { get; set; }

        public int EmployeeId { get; set; }

        public virtual Employee Employee { get; set; }

        /// <summary>
        /// The old-events job deletes rows by this timestamp.
        /// </summary>
        public DateTime Created { get; set; }

        /// <summary>
        /// Created, SystemDateTime and Type each have a nullable twin ending in Original that can
        /// hold a second value beside the current one.
        /// </summary>
        public DateTime? CreatedOriginal { get; set; }

        public DateTime SystemDateTime { get; set; }

        public DateTime? SystemDateTimeOriginal { get; set; }

        public EventType Type { get; set; }

        public EventType? TypeOriginal { get; set; }

        public EventType TypeFromController { get; set; }

        public AuthenticationType Authentication { get; set; }

        public int Card1Part { get; set; }

        public int Card2Part { get; set; }

        /// <summary>
        /// Kept as text, not as a link to a Controller row.
        /// </summary>
        public string Controller { get; set; }

        public bool Removed { get; set; }

        public string RemovedBy { get; set; }

        public bool Changed { get; set; }

        public string ChangedBy { get; set; }

        public bool Added { get; set; }

        public string AddedBy { get; set; }

        /// <summary>
        /// Required and sharing the event's key; the old-events job deletes it together with the
        /// event.
        /// </summary>
        public virtual EventWorkingSchedule WorkingSchedule { get; set; }
    }
}
