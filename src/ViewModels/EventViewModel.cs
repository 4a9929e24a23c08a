/*
 * One event row: when it happened, the employee with personal number and two card number parts,
 * the controller, type, authentication, notice, validity and Added, Changed and Removed flags.
 * Created, Type, Notice, EventValidity, Changed and Removed go through Set; the rest are plain
 * properties. ToString writes every property as Name:value; pairs.
 */
using System;
using System.Text;
using WorkingHours.Services;

namespace WorkingHours.ViewModels
{
    public class EventViewModel : ObservableViewModel
    {
        private DateTime created;
        private EventType type;
        private string notice;
        private EventValidityType eventValidity;
        private bool changed;
        private bool removed;

        /// <summary>
        /// A long, unlike the int Ids of the other row view models.
        /// </summary>
        public long Id { get; set; }

        public DateTime Created { get => created; set => Set(ref created, value); }

        public string Employee { get; set; }

        public int PersonalNumber { get; set; }

        public int Card1Part { get; set; }

        public int Card2Part { get; set; }

        public string Controller { get; set; }

        public EventType Type { get => type; set => Set(ref type, value); }

        public AuthenticationType Authentication { get; set; }

        public string Notice { get => notice; set => Set(ref notice, value); }

        public EventValidityType EventValidity { get => eventValidity; set => Set(ref eventValidity, value); }

        public bool Changed { get => changed; set => Set(ref changed, value); }

        /// <summary>
        /// Plain, unlike Changed and Removed, so setting it makes no Set call.
        /// </summary>
        public bool Added { get; set; }

        public bool Removed { get => removed; set => Set(ref removed, value); }

        public override string ToString()
        {
            var sb = new StringBuilder();

            sb.Append($"Id:{Id};");
            // Created is formatted with the current culture's default date and time pattern.
            sb.Append($"Created:{Created};");
            sb.Append($"Employee:{Employee};");
            sb.Append($"PersonalNumber:{PersonalNumber};");
            sb.Append($"Card1Part:{Card1Part};");
            sb.Append($"Card2Part:{Card2Part};");
            sb.Append($"Controller:{Controller};");
            sb.Append($"Type:{Type};");
            sb.Append($"Authentication:{Authentication};");
            sb.Append($"Notice:{Notice};");
            sb.Append($"EventValidity:{EventValidity};");
            sb.Append($"Changed:{Changed};");
            sb.Append($"Added:{Added};");
            sb.Append($"Removed:{Removed};");

            return sb.ToString();
        }
    }
}
