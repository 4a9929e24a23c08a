/*
 * Work position form: Name goes through Required with the work position name error text, and every
 * other property returns null.
 */
using WorkingHours.Resources;

namespace WorkingHours.ViewModels
{
    public class WorkPositionViewModel : DataErrorViewModel
    {
        public string Name { get; set; }

        public string Description { get; set; }

        protected override string Validate(string propertyName)
        {
            return propertyName == nameof(Name) ? Required(Name, Registers.WorkPosition_Name_Error) : null;
        }
    }
}
