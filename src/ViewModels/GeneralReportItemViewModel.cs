/*
 * Identifies one employee by an int id, a name and an int personal number; both ints default to 0.
 */
namespace WorkingHours.ViewModels
{
    public class GeneralReportItemViewModel
    {
        public int EmployeeId
        {
            get;
            set;
        }

        public string EmployeeName
        {
            get;
            set;
        }

        public int EmployeePersonalNumber
        {
            get;
            set;
        }
    }
}
