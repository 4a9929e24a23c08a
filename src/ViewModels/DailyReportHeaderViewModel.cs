/*
 * Carries the report date as a string, plus three caption strings whose names match the fields of
 * DailyReportItemViewModel.
 */
namespace WorkingHours.ViewModels
{
    public class DailyReportHeaderViewModel
    {
        public string Date
        {
            get;
            set;
        }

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

        public string TableHeaderWorking
        {
            get;
            set;
        }
    }
}
