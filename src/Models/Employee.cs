/*
 * Stored employee record with its work position, business unit, up to three working schedules, an
 * optional card and its events.
 */
using System.Collections.Generic;

namespace WorkingHours.Models
{
    public class Employee
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public string Surname { get; set; }

        public int PersonalNumber { get; set; }

        public bool Active { get; set; }

        public bool Employed { get; set; }

        public int ControllerPosition { get; set; }

        public int PreviousControllerPosition { get; set; }

        public int WorkPositionId { get; set; }

        public virtual WorkPosition WorkPosition { get; set; }

        public int BusinessUnitId { get; set; }

        public virtual BusinessUnit BusinessUnit { get; set; }

        /// <summary>
        /// Required: the context maps this schedule as mandatory, while the second and third keys
        /// are nullable and optional.
        /// </summary>
        public int WorkingScheduleId { get; set; }

        public virtual WorkingSchedule WorkingSchedule { get; set; }

        public int? WorkingSchedule2Id { get; set; }

        public virtual WorkingSchedule WorkingSchedule2 { get; set; }

        public int? WorkingSchedule3Id { get; set; }

        public virtual WorkingSchedule WorkingSchedule3 { get; set; }

        public virtual Card Card { get; set; }

        public virtual ICollection<Event> Events { get; set; }

        public string FullName => Name + " " + Surname;

        /// <summary>
        /// For Name "N", Surname "S" and PersonalNumber 7 this gives "N S, 7".
        /// </summary>
        public string FullNameAndPersonalNumber => Name + " " + Surname + ", " + PersonalNumber;
    }
}
