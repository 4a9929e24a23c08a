/*
 * Plain set of event filter values (date bounds, employee, type, unit, position and status flags)
 * that can print itself as semicolon-terminated name:value pairs.
 */
using System;
using System.Text;

namespace WorkingHours.ViewModels
{
    public class EventsViewModel
    {
        /// <summary>
        /// Nullable, so either bound may be unset. ToString then prints nothing after the colon.
        /// </summary>
        public DateTime? From { get; set; }

        public DateTime? To { get; set; }

        public int Employee { get; set; }

        public string EmployeeName { get; set; }

        public int Type { get; set; }

        public bool NoEntranceNoExit { get; set; }

        public int BusinessUnit { get; set; }

        public int WorkPosition { get; set; }

        /// <summary>
        /// The flags come in opposite pairs (NotRemoved/Removed, NotChanged/Changed,
        /// NotAdded/Added). They are independent booleans, so both, one or neither of a pair can be
        /// true.
        /// </summary>
        public bool NotRemoved { get; set; }

        public bool Removed { get; set; }

        public bool NotChanged { get; set; }

        public bool Changed { get; set; }

        public bool NotAdded { get; set; }

        public bool Added { get; set; }

        public bool Unemployed { get; set; }

        /// <summary>
        /// Writes all fifteen properties in declaration order. Dates use the current culture's
        /// default format, so the same values can print differently on another machine.
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();

            sb.Append($"From:{From};");
            sb.Append($"To:{To};");
            sb.Append($"Employee:{Employee};");
            sb.Append($"EmployeeName:{EmployeeName};");
            sb.Append($"Type:{Type};");
            sb.Append($"NoEntranceNoExit:{NoEntranceNoExit};");
            sb.Append($"BusinessUnit:{BusinessUnit};");
            sb.Append($"WorkPosition:{WorkPosition};");
            sb.Append($"NotRemoved:{NotRemoved};");
            sb.Append($"Removed:{Removed};");
            sb.Append($"NotChanged:{NotChanged};");
            sb.Append($"Changed:{Changed};");
            sb.Append($"NotAdded:{NotAdded};");
            sb.Append($"Added:{Added};");
            sb.Append($"Unemployed:{Unemployed};");

            return sb.ToString();
        }
    }
}
