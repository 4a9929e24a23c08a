/*
 * Pairs one GeneralSubreportViewModel of totals with its list of item rows; Items is null until
 * assigned, not an empty list.
 */
using System.Collections.Generic;

namespace WorkingHours.ViewModels
{
    public class GeneralSubreportContainerViewModel
    {
        public GeneralSubreportViewModel Model
        {
            get;
            set;
        }

        public List<GeneralSubreportItemViewModel> Items
        {
            get;
            set;
        }
    }
}
