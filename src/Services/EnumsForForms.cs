/*
 * Supplies attributes and helpers for showing enum values in forms. LocalizedEnumAttribute swaps a
 * resource key for localized text, ControllerMaxPositionAttribute tags a value with a number,
 * EnumForCombobox holds an id-name pair, and GetAttribute reads an attribute from an enum member.
 */
using System;
using System.Linq;
using System.Reflection;

namespace WorkingHours.Services
{
    public class LocalizedEnumAttribute : System.ComponentModel.DescriptionAttribute
    {
        private PropertyInfo _nameProperty;
        private Type _resourceType;

        public LocalizedEnumAttribute(string displayNameKey)
            : base(displayNameKey)
        {

        }

        public Type NameResourceType
        {
            get
            {
                return _resourceType;
            }
            set
            {
                _resourceType = value;
                // The key given to the constructor names a public static property on the resource
                // type; if no such property exists, _nameProperty stays null and Description
                // returns the key itself.
                _nameProperty = _resourceType.GetProperty(Description, BindingFlags.Static | BindingFlags.Public);
            }
        }

        public override string Description
        {
            get
            {
                //check if nameProperty is null and return original display name value
                if (_nameProperty == null)
                {
                    return base.Description;
                }

                // The property is static, so the target passed to GetValue is ignored.
                return (string)_nameProperty.GetValue(_nameProperty.DeclaringType, null);
            }
        }
    }
    public class ControllerMaxPositionAttribute : Attribute
    {
        public int MaxPosition { get; private set; }

        public ControllerMaxPositionAttribute(int MaxPosition)
        {
            this.MaxPosition = MaxPosition;
        }
    }
    public class EnumForCombobox
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }
    public static class EnumExtensions
    {
        public static TAttribute GetAttribute<TAttribute>(this System.Enum value)
            where TAttribute : Attribute
        {
            var type = value.GetType();
            var name = Enum.GetName(type, value);
            // SingleOrDefault gives null when the member lacks the attribute and throws if the
            // member carries more than one.
            return type.GetField(name)
                .GetCustomAttributes(false)
                .OfType<TAttribute>()
                .SingleOrDefault();
        }
    }
}
