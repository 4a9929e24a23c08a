/*
 * Summary for a set of breaks: the Total as text, and a TotalExceeded flag that the caller sets.
 */
namespace WorkingHours.ViewModels
{
    public class GeneralSubreportBreakViewModel
    {
        public string Total
        {
            get;
            set;
        }

        public bool TotalExceeded
        {
            get;
            set;
        }
    }
}
