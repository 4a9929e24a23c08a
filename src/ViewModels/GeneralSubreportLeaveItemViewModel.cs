/*
 * Describes one leave interval by its exit, entrance and total strings, and renders them as
 * semicolon-terminated Name:value pairs.
 */
using System.Text;

namespace WorkingHours.ViewModels
{
    public class GeneralSubreportLeaveItemViewModel
    {
        public string Exit
        {
            get;
            set;
        }

        public string Entrance
        {
            get;
            set;
        }

        public string Total
        {
            get;
            set;
        }

        /// <summary>
        /// The order is Entrance, Exit, Total. For example, Entrance 14:00, Exit 13:00 and Total
        /// 1:00 give "Entrance:14:00;Exit:13:00;Total:1:00;", and null values print as empty.
        /// </summary>
        public override string ToString()
        {
            StringBuilder leaveData = new StringBuilder();
            leaveData.Append($"Entrance:{Entrance};");
            leaveData.Append($"Exit:{Exit};");
            leaveData.Append($"Total:{Total};");
            return leaveData.ToString();
        }
    }
}
