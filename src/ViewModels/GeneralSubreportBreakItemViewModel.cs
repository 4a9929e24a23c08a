/*
 * Describes one break interval with exit, entrance and total as strings, each end carrying its own
 * Outside flag. It renders itself as semicolon-terminated Name:value pairs.
 */
using System.Text;

namespace WorkingHours.ViewModels
{
    public class GeneralSubreportBreakItemViewModel
    {
        public string Exit
        {
            get;
            set;
        }

        public bool ExitOutside
        {
            get;
            set;
        }

        public string Entrance
        {
            get;
            set;
        }

        public bool EntranceOutside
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
        /// Writes Entrance before Exit, unlike the declaration order. For example, Entrance 10:15,
        /// EntranceOutside false, Exit 10:00, ExitOutside false and Total 0:15 give
        /// "Entrance:10:15;EntranceOutside:False;Exit:10:00;ExitOutside:False;Total:0:15;". Null
        /// strings print as empty text.
        /// </summary>
        public override string ToString()
        {
            StringBuilder breakData = new StringBuilder();
            breakData.Append($"Entrance:{Entrance};");
            breakData.Append($"EntranceOutside:{EntranceOutside};");
            breakData.Append($"Exit:{Exit};");
            breakData.Append($"ExitOutside:{ExitOutside};");
            breakData.Append($"Total:{Total};");
            return breakData.ToString();
        }
    }
}
