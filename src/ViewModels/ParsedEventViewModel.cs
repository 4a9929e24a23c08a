/*
 * Carries one event record: time, card validity, user number, employee name, two card parts,
 * controller, authentication type and event type. It prints them as name:value pairs, each ending
 * in a semicolon.
 */
using System;
using System.Text;
using WorkingHours.Services;

namespace WorkingHours.ViewModels
{
    public class ParsedEventViewModel
    {
        public DateTime Created { get; set; }

        public bool IsValidCard { get; set; }

        public int User { get; set; }

        public string Employee { get; set; }

        public int Card1Part { get; set; }

        public int Card2Part { get; set; }

        public string Controller { get; set; }

        public AuthenticationType Authentication { get; set; }

        public EventType Type { get; set; }

        /// <summary>
        /// Created is formatted with the current culture. A null Employee or Controller leaves an
        /// empty value after its colon rather than failing.
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();

            sb.Append($"Created:{Created};");
            sb.Append($"IsValidCard:{IsValidCard};");
            sb.Append($"User:{User};");
            sb.Append($"Employee:{Employee};");
            sb.Append($"Card1Part:{Card1Part};");
            sb.Append($"Card2Part:{Card2Part};");
            sb.Append($"Controller:{Controller};");
            sb.Append($"Authentication:{Authentication};");
            sb.Append($"Type:{Type};");

            return sb.ToString();
        }
    }
}
