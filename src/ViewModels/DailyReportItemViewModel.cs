/*
 * One daily report row. Working is a string rather than a bool or a duration, so the caller
 * supplies its text.
 */
namespace WorkingHours.ViewModels
{
    public class DailyReportItemViewModel
    {
        public string FullName
        {
            get;
            set;
        }

        public int PersonalNumber
        {
            get;
            set;
        }

        public string Working
        {
            get;
            set;
        }
    }
}
