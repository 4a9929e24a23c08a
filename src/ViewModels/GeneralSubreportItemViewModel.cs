/*
 * One row of a general subreport. It holds an Index, the entrance date as a DateTime, and display
 * strings for the regular entrance and exit, their early/late deviations, the totals and the
 * holiday, Sunday and night-time parts, plus bool notice flags. Breaks, official leaves and
 * private leaves each come as a summary model plus a list of item models, so a row can carry any
 * number of intervals of each kind. ToString flattens only the scalar regular fields into
 * Name:value pairs and leaves out the break and leave models and lists.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace WorkingHours.ViewModels
{
    public class GeneralSubreportItemViewModel
    {
        /// <summary>
        /// Index is a plain int with no uniqueness or range enforced here; it defaults to 0.
        /// </summary>
        public int Index
        {
            get;
            set;
        }

        /// <summary>
        /// RegularEntranceDate is the only DateTime in this class; the other times are already
        /// strings, so any arithmetic or formatting on them must happen before assignment.
        /// </summary>
        public DateTime RegularEntranceDate
        {
            get;
            set;
        }

        public string RegularEntrance
        {
            get;
            set;
        }

        public string RegularEntranceEarlyLate
        {
            get;
            set;
        }

        public string RegularExit
        {
            get;
            set;
        }

        public string RegularExitEarlyLate
        {
            get;
            set;
        }

        public string RegularTotal
        {
            get;
            set;
        }

        /// <summary>
        /// RegularTotalNotice and RegularOvertimeNotice are bools kept apart from the RegularNotice
        /// string; each one is set independently.
        /// </summary>
        public bool RegularTotalNotice
        {
            get;
            set;
        }

        public string RegularOvertime
        {
            get;
            set;
        }

        public bool RegularOvertimeNotice
        {
            get;
            set;
        }

        public string RegularNotice
        {
            get;
            set;
        }

        public string RegularHoliday
        {
            get;
            set;
        }

        public string RegularSunday
        {
            get;
            set;
        }

        public string RegularNightTime
        {
            get;
            set;
        }

        /// <summary>
        /// The break summary and the break list are separate properties, and nothing here keeps the
        /// summary's Total consistent with the items.
        /// </summary>
        public GeneralSubreportBreakViewModel BreakModel
        {
            get;
            set;
        }

        public List<GeneralSubreportBreakItemViewModel> BreakItems
        {
            get;
            set;
        }

        /// <summary>
        /// Official and private leaves reuse the same summary and item types, so they differ only
        /// by which property holds them.
        /// </summary>
        public GeneralSubreportLeaveViewModel OfficialLeaveModel
        {
            get;
            set;
        }

        public List<GeneralSubreportLeaveItemViewModel> OfficialLeaveItems
        {
            get;
            set;
        }

        public GeneralSubreportLeaveViewModel PrivateLeaveModel
        {
            get;
            set;
        }

        public List<GeneralSubreportLeaveItemViewModel> PrivateLeaveItems
        {
            get;
            set;
        }

        /// <summary>
        /// Writes the fields in a fixed order that puts RegularNotice last and skips both notice
        /// flags. RegularEntranceDate uses DateTime's default ToString, so its text follows the
        /// current culture.
        /// </summary>
        public override string ToString()
        {
            StringBuilder timesheetData = new StringBuilder();
            timesheetData.Append($"Index:{Index};");
            timesheetData.Append($"RegularEntranceDate:{RegularEntranceDate};");
            timesheetData.Append($"RegularEntrance:{RegularEntrance};");
            timesheetData.Append($"RegularEntranceEarlyLate:{RegularEntranceEarlyLate};");
            timesheetData.Append($"RegularExit:{RegularExit};");
            timesheetData.Append($"RegularExitEarlyLate:{RegularExitEarlyLate};");
            timesheetData.Append($"RegularTotal:{RegularTotal};");
            timesheetData.Append($"RegularOvertime:{RegularOvertime};");
            timesheetData.Append($"RegularHoliday:{RegularHoliday};");
            timesheetData.Append($"RegularSunday:{RegularSunday};");
            timesheetData.Append($"RegularNightTime:{RegularNightTime};");
            timesheetData.Append($"RegularNotice:{RegularNotice};");
            return timesheetData.ToString();
        }
    }
}
