/*
 * Holds four column caption strings whose names match the four fields of
 * CurrentReportItemViewModel: full name, personal number, presence and last event.
 */
namespace WorkingHours.ViewModels
{
    public class CurrentReportHeaderViewModel
    {
        public string TableHeaderFullName
        {
            get;
            set;
        }

        public string TableHeaderPersonalNumber
        {
            get;
            set;
        }

        public string TableHeaderPresence
        {
            get;
            set;
        }

        public string TableHeaderLastEvent
        {
            get;
            set;
        }
    }
}
