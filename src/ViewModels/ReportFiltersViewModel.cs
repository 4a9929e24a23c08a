/*
 * Base for report filter forms: a nullable period, work position and business unit lists with
 * their chosen ids, and switches for which hour kinds and records to include, printable as one
 * text line.
 */
using System;
using System.Collections.Generic;
using System.Text;
using WorkingHours.Models;

namespace WorkingHours.ViewModels
{
    /// <summary>
    /// Filters the general and the cumulative report share
    /// </summary>
    public abstract class ReportFiltersViewModel
    {
        public DateTime? From { get; set; }

        public DateTime? To { get; set; }

        public List<WorkPosition> WorkPositions { get; set; }

        public int WorkPositionId { get; set; }

        public List<BusinessUnit> BusinessUnits { get; set; }

        public int BusinessUnitId { get; set; }

        public bool Overtime { get; set; }

        public bool Holiday { get; set; }

        public bool Sunday { get; set; }

        public bool NightTime { get; set; }

        public bool Break { get; set; }

        public bool Official { get; set; }

        public bool Private { get; set; }

        public bool Unemployed { get; set; }

        public bool Leaves { get; set; }

        /// <summary>
        /// Checks only that both dates are set; their order is not compared here.
        /// </summary>
        public bool IsValid => From.HasValue && To.HasValue;

        /// <summary>
        /// Emits name:value; pairs in a fixed order. An unset date prints empty, as in "From:;",
        /// because interpolating a null nullable value gives an empty string.
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();

            sb.Append($"From:{From};");
            sb.Append($"To:{To};");
            sb.Append($"WorkPositionId:{WorkPositionId};");
            sb.Append($"BusinessUnitId:{BusinessUnitId};");
            sb.Append($"Overtime:{Overtime};");
            sb.Append($"Holiday:{Holiday};");
            sb.Append($"Sunday:{Sunday};");
            sb.Append($"NightTime:{NightTime};");
            sb.Append($"Break:{Break};");
            sb.Append($"Official:{Official};");
            sb.Append($"Private:{Private};");
            sb.Append($"Unemployed:{Unemployed};");
            sb.Append($"Leaves:{Leaves};");

            return sb.ToString();
        }
    }
}
