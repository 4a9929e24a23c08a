/*
 * Holds the subreport's totals as strings: an overall total plus overtime, holiday, Sunday,
 * night-time, break, official and private totals. Nothing computes them here; callers fill each
 * one, and any total left unset stays null.
 */
namespace WorkingHours.ViewModels
{
    public class GeneralSubreportViewModel
    {
        public string Total
        {
           get;
           set;
        }

        public string OvertimeTotal
        {
            get;
            set;
        }

        public string HolidayTotal
        {
            get;
            set;
        }

        public string SundayTotal
        {
            get;
            set;
        }

        public string NightTimeTotal
        {
            get;
            set;
        }

        public string BreakTotal
        {
            get;
            set;
        }

        public string OfficialTotal
        {
            get;
            set;
        }

        public string PrivateTotal
        {
            get;
            set;
        }
    }
}
