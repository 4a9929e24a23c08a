/*
 * Summary for a set of leaves, holding only their Total as text.
 */
namespace WorkingHours.ViewModels
{
    public class GeneralSubreportLeaveViewModel
    {
        public string Total
        {
            get;
            set;
        }
    }
}
