using System.ComponentModel;
using System.Linq;

namespace WorkingHours.ViewModels
{
    /// <summary>
    /// Form whose fields show their errors (ValidatesOnDataErrors); it is valid when no property has an error.
    /// </summary>
    public abstract class DataErrorViewModel : ObservableViewModel, IDataErrorInfo
    {
        /// <summary>
        /// Text of the rule the property breaks, or null when it keeps them all
        /// </summary>
        protected abstract string Validate(string propertyName);

        public string this[string columnName] => Validate(columnName);

        public string Error => null;

        public bool IsValid => GetType().GetProperties().All(p => Validate(p.Name) == null);

        /// <summary>
        /// The error when the value is missing (null or blank text), else null
        /// </summary>
        protected static string Required(object value, string error)
        {
            return value == null || value is string text && string.IsNullOrWhiteSpace(text) ? error : null;
        }

        /// <summary>
        /// The error when the value is missing or outside 0 to the maximum, else null
        /// </summary>
        protected static string InRange(int? value, int maximum, string error)
        {
            return value >= 0 && value <= maximum ? null : error;
        }
    }
}
