/*
 * Holds the connection settings and runtime state of one controller: address data, the IController
 * object, extender flag, command delay and counters. Only CommunicationActivity goes through Set;
 * the rest are plain properties. ToString writes every field except Interface as Name:value;
 * pairs, turning the stored long IP address back into text through
 * CommunicationService.LongToIPAddress.
 */
using System.Text;
using WorkingHours.Controllers;
using WorkingHours.Services;

namespace WorkingHours.ViewModels
{
    public class CurrentControllerViewModel : ObservableViewModel
    {
        private ControllerCommunicationActivity communicationActivity;

        public string Name { get; set; }

        public ControllerCommunicationActivity CommunicationActivity { get => communicationActivity; set => Set(ref communicationActivity, value); }

        public int Id { get; set; }

        public ControllerType Type { get; set; }

        public byte NodeId { get; set; }

        public IController Interface { get; set; }

        public bool IsExtender { get; set; }

        public string SerialPort { get; set; }

        /// <summary>
        /// IP address kept as a long; ToString prints it as text rather than as the raw number.
        /// </summary>
        public long IpAddress { get; set; }

        /// <summary>
        /// Nullable ports; when one is unset ToString prints an empty field, as in "IpPort:;".
        /// </summary>
        public int? IpPort { get; set; }

        public string DnsUrl { get; set; }

        public int? DnsPort { get; set; }

        public bool WaitingNewData { get; set; }

        public int CommandDelay { get; set; }

        public int SameCounter { get; set; }

        public override string ToString()
        {
            var sb = new StringBuilder();

            sb.Append($"Id:{Id};");
            sb.Append($"Name:{Name};");
            sb.Append($"Type:{Type};");
            sb.Append($"NodeId:{NodeId};");
            sb.Append($"IsExtender:{IsExtender};");
            sb.Append($"SerialPort:{SerialPort};");
            sb.Append($"IpAddress:{CommunicationService.LongToIPAddress(IpAddress)};");
            sb.Append($"IpPort:{IpPort};");
            sb.Append($"DnsUrl:{DnsUrl};");
            sb.Append($"DnsPort:{DnsPort};");
            sb.Append($"CommunicationActivity:{CommunicationActivity};");
            sb.Append($"WaitingNewData:{WaitingNewData};");
            sb.Append($"CommandDelay:{CommandDelay};");
            sb.Append($"SameCounter:{SameCounter};");

            return sb.ToString();
        }
    }
}
