/*
 * Form data for a controller: its name, type, node id, how it is reached and the events bound to
 * its buttons. Validate checks only the fields of the chosen interface. Serial needs a port. IP
 * needs four address parts from 0 to 255 and a port. DNS needs a URL and a port. Name, type and
 * node id are always required.
 */
using System.Collections.Generic;
using WorkingHours.Resources;
using WorkingHours.Services;

namespace WorkingHours.ViewModels
{
    public class ControllerViewModel : DataErrorViewModel
    {
        private ControllerInterfaceType interfaceType;

        public string Name { get; set; }

        public IEnumerable<ControllerType> Types { get; set; }

        public ControllerType? Type { get; set; }

        public byte? NodeId { get; set; }

        /// <summary>
        /// The only property here that notifies on change. Its value decides which address fields
        /// Validate checks.
        /// </summary>
        public ControllerInterfaceType InterfaceType { get => interfaceType; set => Set(ref interfaceType, value); }

        public int? SerialPort { get; set; }

        public int? IpAddress1Part { get; set; }

        public int? IpAddress2Part { get; set; }

        public int? IpAddress3Part { get; set; }

        public int? IpAddress4Part { get; set; }

        public int? IpPort { get; set; }

        public string DnsUrl { get; set; }

        public int? DnsPort { get; set; }

        public IEnumerable<ControllerExtenderType> ExtenderTypes { get; set; }

        public ControllerExtenderType? ExtenderType { get; set; }

        public List<EventType> Events { get; set; }

        public EventType Button1 { get; set; }

        public EventType Button11 { get; set; }

        public EventType Button2 { get; set; }

        public EventType Button22 { get; set; }

        public EventType Button3 { get; set; }

        public EventType Button33 { get; set; }

        public EventType Button4 { get; set; }

        public EventType Button44 { get; set; }

        public bool Active { get; set; }

        protected override string Validate(string propertyName)
        {
            // The flags are worked out on each call, so a change of InterfaceType changes the
            // result for the address fields at once.
            bool serial = InterfaceType == ControllerInterfaceType.Serial;
            bool ip = InterfaceType == ControllerInterfaceType.IP;
            bool dns = InterfaceType == ControllerInterfaceType.DNS;

            switch (propertyName)
            {
                case nameof(Name):
                    return Required(Name, Registers.Controller_Name_Error);
                case nameof(Type):
                    return Required(Type, Registers.Controller_Type_Error);
                case nameof(NodeId):
                    return Required(NodeId, Registers.Controller_NodeId_Error);
                case nameof(SerialPort):
                    return serial ? Required(SerialPort, Registers.Controller_SerialPort_Error) : null;
                case nameof(IpAddress1Part):
                    // InRange also fails on null, so an empty part is an error; for example -1 or
                    // 256 fails, and 0 or 255 passes.
                    return ip ? InRange(IpAddress1Part, 255, Registers.Controller_IpAddress_Error) : null;
                case nameof(IpAddress2Part):
                    return ip ? InRange(IpAddress2Part, 255, Registers.Controller_IpAddress_Error) : null;
                case nameof(IpAddress3Part):
                    return ip ? InRange(IpAddress3Part, 255, Registers.Controller_IpAddress_Error) : null;
                case nameof(IpAddress4Part):
                    return ip ? InRange(IpAddress4Part, 255, Registers.Controller_IpAddress_Error) : null;
                case nameof(IpPort):
                    // Required accepts any non-null port, so no range is checked for it.
                    return ip ? Required(IpPort, Registers.Controller_Port_Error) : null;
                case nameof(DnsUrl):
                    return dns ? Required(DnsUrl, Registers.Controller_DnsUrl_Error) : null;
                case nameof(DnsPort):
                    return dns ? Required(DnsPort, Registers.Controller_Port_Error) : null;
                default:
                    return null;
            }
        }
    }
}
