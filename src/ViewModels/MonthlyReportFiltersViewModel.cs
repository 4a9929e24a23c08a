/*
 * Holds the monthly report's chosen period, the option lists with the selected work position,
 * business unit and employee ids, and the unemployed switch, and can render these choices as text.
 */
using System;
using System.Collections.Generic;
using System.Text;
using WorkingHours.Models;

namespace WorkingHours.ViewModels
{
    public class MonthlyReportFiltersViewModel
    {
        public DateTime From { get; set; }

        public DateTime To { get; set; }

        public List<WorkPosition> WorkPositions { get; set; }

        public int WorkPositionId { get; set; }

        public List<BusinessUnit> BusinessUnits { get; set; }

        public int BusinessUnitId { get; set; }

        public List<Employee> Employees { get; set; }

        public int EmployeeId { get; set; }

        public bool Unemployed { get; set; }

        /// <summary>
        /// Equal dates pass, so a one-day period is valid, but a From one day after To fails.
        /// </summary>
        public bool IsValid => From <= To;

        /// <summary>
        /// Writes each chosen value as name:value; pairs in a fixed order, e.g.
        /// "EmployeeId:0;Unemployed:False;", and leaves the option lists out.
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();

            sb.Append($"From:{From};");
            sb.Append($"To:{To};");
            sb.Append($"WorkPositionId:{WorkPositionId};");
            sb.Append($"BusinessUnitId:{BusinessUnitId};");
            sb.Append($"EmployeeId:{EmployeeId};");
            sb.Append($"Unemployed:{Unemployed};");

            return sb.ToString();
        }
    }
}
