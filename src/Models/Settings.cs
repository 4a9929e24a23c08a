/*
 * Holds one setting as a name paired with a text value.
 */
namespace WorkingHours.Models
{
    public class Settings
    {
        public string Name { get; set; }

        public string Value { get; set; }
    }
}
