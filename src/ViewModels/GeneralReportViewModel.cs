/*
 * Collects what a general report layout needs apart from its row data: the From and To period
 * strings, caption strings for each table column and for three footer totals, and bool flags.
 * Several flags share a name with a caption (Overtime, Holiday, Sunday, NightTime, Breaks,
 * OfficialLeaves, PrivateLeaves, Description), but the class keeps no link between them. All
 * members are auto-properties with no defaults, so captions are null and flags false until
 * assigned.
 */
namespace WorkingHours.ViewModels
{
    public class GeneralReportViewModel
    {
        /// <summary>
        /// The period bounds are plain strings, so this class never parses or compares them as
        /// dates.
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

        public string TableHeaderDate
        {
            get;
            set;
        }

        public string TableHeaderRegular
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

        public string TableHeaderEntrance
        {
            get;
            set;
        }

        public string TableHeaderExit
        {
            get;
            set;
        }

        public string TableHeaderTotal
        {
            get;
            set;
        }

        public string TableHeaderNotice
        {
            get;
            set;
        }

        public string TableHeaderEarlyLate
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

        public string TableHeaderDescription
        {
            get;
            set;
        }

        /// <summary>
        /// Footer captions exist only for breaks, official leaves and private leaves; the other
        /// columns have header text but no footer text here.
        /// </summary>
        public string TableFooterBreaks
        {
            get;
            set;
        }

        public string TableFooterOfficialLeaves
        {
            get;
            set;
        }

        public string TableFooterPrivateLeaves
        {
            get;
            set;
        }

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

        /// <summary>
        /// Entrance and exit each get their own early/late flag, while a single
        /// TableHeaderEarlyLate caption serves both.
        /// </summary>
        public bool EntranceEarlyLate
        {
            get;
            set;
        }

        public bool ExitEarlyLate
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

        public bool Description
        {
            get;
            set;
        }

        /// <summary>
        /// Cumulative is the only flag with no caption property sharing or matching its name.
        /// </summary>
        public bool Cumulative
        {
            get;
            set;
        }
    }
}
