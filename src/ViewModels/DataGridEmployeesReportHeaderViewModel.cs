/*
 * Holds the column header texts for the employees report grid as plain settable strings, with one
 * header per column and no logic of its own.
 */
namespace WorkingHours.ViewModels
{
    /// <summary>
    /// Property names mirror the columns of DataGridEmployeesReportItemViewModel, one header string
    /// per column.
    /// </summary>
    public class DataGridEmployeesReportHeaderViewModel
    {
        public string TableHeaderFullName { get; set; }
        public string TableHeaderPersonalNumber { get; set; }
        public string TableHeaderBusinessUnit { get; set; }
        public string TableHeaderWorkPosition { get; set; }
        public string TableHeaderCard { get; set; }
        public string TableHeaderUsePin { get; set; }
        public string TableHeaderUseFingerprint { get; set; }
        public string TableHeaderWorkingSchedule { get; set; }
        public string TableHeaderActive { get; set; }
        public string TableHeaderEmployed { get; set; }
    }
}
