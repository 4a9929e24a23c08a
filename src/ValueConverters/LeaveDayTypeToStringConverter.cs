/*
 * Gives a LeaveDayType's LocalizedEnumAttribute description, or its enum name when it carries
 * none.
 */
using WorkingHours.Services;

namespace WorkingHours.ValueConverters
{
    public static class LeaveDayTypeToStringConverter
    {
        public static string ConvertFromCode(LeaveDayType type)
        {
            return type.GetAttribute<LocalizedEnumAttribute>()?.Description ?? type.ToString();
        }
    }
}
