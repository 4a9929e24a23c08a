/*
 * Flattens an EmployeesItemViewModel into one display-ready row of the employees report. Text and
 * number fields are copied as they are, and each boolean flag becomes localized yes/no text from
 * the Reports resources.
 */
using WorkingHours.ViewModels;
using R = WorkingHours.Resources.Reports;

namespace WorkingHours.ViewModels
{
    public class DataGridEmployeesReportItemViewModel
    {
        /// <summary>
        /// The source item is read at once and must not be null. Later changes to it do not reach
        /// this row.
        /// </summary>
        public DataGridEmployeesReportItemViewModel(EmployeesItemViewModel e)
        {
            FullName = e.FullName;
            PersonalNumber = e.PersonalNumber;
            BusinessUnit = e.BusinessUnit;
            WorkPosition = e.WorkPosition;
            Card = e.Card;
            // All four flags reuse the events report's Changed yes/no pair, so every flag column
            // shows the same two words.
            UsePin = e.UsePin ? R.DataGridEvents_Changed_Yes : R.DataGridEvents_Changed_No;
            UseFingerprint = e.UseFingerprint ? R.DataGridEvents_Changed_Yes : R.DataGridEvents_Changed_No;
            WorkingSchedule = e.WorkingSchedule;
            Active = e.Active ? R.DataGridEvents_Changed_Yes : R.DataGridEvents_Changed_No;
            Employed = e.Employed ? R.DataGridEvents_Changed_Yes : R.DataGridEvents_Changed_No;
        }

        public string FullName { get; set; }
        /// <summary>
        /// PersonalNumber stays an int rather than text.
        /// </summary>
        public int PersonalNumber { get; set; }
        public string BusinessUnit { get; set; }
        public string WorkPosition { get; set; }
        public string Card { get; set; }
        public string UsePin { get; set; }
        public string UseFingerprint { get; set; }
        public string WorkingSchedule { get; set; }
        public string Active { get; set; }
        public string Employed { get; set; }
    }
}
