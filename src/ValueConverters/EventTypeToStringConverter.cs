/*
 * Turns an EventType into its LocalizedEnumAttribute description, or its enum name when it has
 * none; ConvertForController passes that text through ControllerCommon.ConvertToASCII.
 */
using WorkingHours.Controllers;
using WorkingHours.Services;

namespace WorkingHours.ValueConverters
{
    public static class EventTypeToStringConverter
    {
        public static string ConvertFromCode(this EventType type)
        {
            return type.GetAttribute<LocalizedEnumAttribute>()?.Description ?? type.ToString();
        }

        public static string ConvertForController(EventType type)
        {
            return ControllerCommon.ConvertToASCII(ConvertFromCode(type));
        }
    }
}
