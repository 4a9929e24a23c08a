/*
 * One row of the current report. Name, presence and last event are display strings, while
 * PersonalNumber is an int that defaults to 0 when unset.
 */
namespace WorkingHours.ViewModels
{
    public class CurrentReportItemViewModel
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

        public string Presence
        {
            get;
            set;
        }

        public string LastEvent
        {
            get;
            set;
        }
    }
}
