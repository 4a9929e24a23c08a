/*
 * Plain data carrier for a cumulative report. The From and To strings mark the period, ten
 * TableHeader strings hold column captions, and seven bool flags share their names with seven of
 * those captions. No property is validated or defaulted, so the strings start null and the flags
 * start false until a caller sets them.
 */
namespace WorkingHours.ViewModels
{
    public class CumulativeReportViewModel
    {
        /// <summary>
        /// From and To are strings rather than dates, so any date formatting has to happen before
        /// they are assigned.
        /// </summary>
        public string From
        {
            get;
            set;
        }

        public string To
        {
            get;
            set;
        }

        public string TableHeaderFullname
        {
            get;
            set;
        }

        public string TableHeaderPersonalNumber
        {
            get;
            set;
        }

        public string TableHeaderTotal
        {
            get;
            set;
        }

        public string TableHeaderOvertime
        {
            get;
            set;
        }

        public string TableHeaderHoliday
        {
            get;
            set;
        }

        public string TableHeaderSunday
        {
            get;
            set;
        }

        public string TableHeaderNightTime
        {
            get;
            set;
        }

        public string TableHeaderBreaks
        {
            get;
            set;
        }

        public string TableHeaderOfficialLeaves
        {
            get;
            set;
        }

        public string TableHeaderPrivateLeaves
        {
            get;
            set;
        }

        /// <summary>
        /// Each flag's name matches a TableHeader property, but the class does not link them, so
        /// setting a flag leaves the caption unchanged.
        /// </summary>
        public bool Overtime
        {
            get;
            set;
        }

        public bool Holiday
        {
            get;
            set;
        }

        public bool Sunday
        {
            get;
            set;
        }

        public bool NightTime
        {
            get;
            set;
        }

        public bool Breaks
        {
            get;
            set;
        }

        public bool OfficialLeaves
        {
            get;
            set;
        }

        public bool PrivateLeaves
        {
            get;
            set;
        }
    }
}
