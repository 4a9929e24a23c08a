/*
 * Filters for the general report, adding an employee choice and several on/off display options to
 * ReportFiltersViewModel.
 */
using System.Collections.Generic;
using System.Text;
using WorkingHours.Models;

namespace WorkingHours.ViewModels
{
    public class GeneralReportFiltersViewModel : ReportFiltersViewModel
    {
        public List<Employee> Employees { get; set; }

        public int EmployeeId { get; set; }

        public bool EntranceEarlyLate { get; set; }

        public bool ExitEarlyLate { get; set; }

        public bool OnlyHolidays { get; set; }

        public bool Cumulative { get; set; }

        public bool Description { get; set; }

        public bool EmptyDays { get; set; }

        public override string ToString()
        {
            // Starts from base.ToString(), so the text is the base pairs followed by this class's
            // Name:value; pairs; the Employees list is left out.
            var sb = new StringBuilder(base.ToString());

            sb.Append($"EmployeeId:{EmployeeId};");
            sb.Append($"EntranceEarlyLate:{EntranceEarlyLate};");
            sb.Append($"ExitEarlyLate:{ExitEarlyLate};");
            sb.Append($"OnlyHolidays:{OnlyHolidays};");
            sb.Append($"Cumulative:{Cumulative};");
            sb.Append($"Description:{Description};");
            sb.Append($"EmptyDays:{EmptyDays};");

            return sb.ToString();
        }
    }
}
