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

        public override string ToString()
        {
            StringBuilder breakData = new StringBuilder();
            breakData.Append($"Entrance:{Entrance};");
            breakData.Append($"Exit:{Exit};");
            breakData.Append($"Total:{Total};");
            return breakData.ToString();
        }
    }
}
