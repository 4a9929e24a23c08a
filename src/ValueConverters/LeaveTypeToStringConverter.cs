/*
 * Gives a LeaveType's LocalizedEnumAttribute description, or its enum name when it carries none.
 */
using WorkingHours.Services;

namespace WorkingHours.ValueConverters
{
    public static class LeaveTypeToStringConverter
    {
        public static string ConvertFromCode(LeaveType type)
        {
            return type.GetAttribute<LocalizedEnumAttribute>()?.Description ?? type.ToString();
        }
    }
}
