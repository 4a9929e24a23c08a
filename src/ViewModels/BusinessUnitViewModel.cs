/*
 * Business unit form where only Name is required; Description and every other property validate as
 * error-free.
 */
using WorkingHours.Resources;

namespace WorkingHours.ViewModels
{
    public class BusinessUnitViewModel : DataErrorViewModel
    {
        public string Name { get; set; }

        public string Description { get; set; }

        protected override string Validate(string propertyName)
        {
            return propertyName == nameof(Name) ? Required(Name, Registers.BusinessUnit_Name_Error) : null;
        }
    }
}
