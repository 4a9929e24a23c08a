/*
 * Maps an enum value to a boolean by comparing its text to the converter parameter, and maps true
 * back to the parameter parsed as the target enum type.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using WorkingHours.Services;

namespace WorkingHours.Views
{
    public class InterfaceTypeToBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value != null && parameter != null && value.ToString() == parameter.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is bool isChecked && isChecked && parameter != null)
            {
                return Enum.Parse(targetType, parameter.ToString());
            }

            // A false value leaves the bound enum unchanged, so only the element that becomes
            // checked sets it.
            return Binding.DoNothing;
        }
    }
}
