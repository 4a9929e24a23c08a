/*
 * One row of the controllers list: name, type, interface type, node id, connection addresses as
 * display strings, the active flag and the current communication activity, each going through Set
 * except Id.
 */
using WorkingHours.Services;

namespace WorkingHours.ViewModels
{
    public class ControllerItemViewModel : ObservableViewModel
    {
        private string name;
        private ControllerType type;
        private ControllerInterfaceType interfaceType;
        /// <summary>
        /// A byte, so node ids range from 0 to 255.
        /// </summary>
        private byte nodeId;
        private string serialPort;
        /// <summary>
        /// Address and port together in one string, unlike CurrentControllerViewModel, which keeps
        /// the address as a long and the port separately.
        /// </summary>
        private string ipAddressAndPort;
        private string dnsUrlAndPort;
        private bool active;
        private ControllerCommunicationActivity? communicationActivity;

        public int Id { get; set; }

        public string Name { get => name; set => Set(ref name, value); }

        public ControllerType Type { get => type; set => Set(ref type, value); }

        public ControllerInterfaceType InterfaceType { get => interfaceType; set => Set(ref interfaceType, value); }

        public byte NodeId { get => nodeId; set => Set(ref nodeId, value); }

        public string SerialPort { get => serialPort; set => Set(ref serialPort, value); }

        public string IpAddressAndPort { get => ipAddressAndPort; set => Set(ref ipAddressAndPort, value); }

        public string DnsUrlAndPort { get => dnsUrlAndPort; set => Set(ref dnsUrlAndPort, value); }

        public bool Active { get => active; set => Set(ref active, value); }

        /// <summary>
        /// Nullable, so a row can show no activity at all; CurrentControllerViewModel's activity
        /// always has a value.
        /// </summary>
        public ControllerCommunicationActivity? CommunicationActivity { get => communicationActivity; set => Set(ref communicationActivity, value); }
    }
}
