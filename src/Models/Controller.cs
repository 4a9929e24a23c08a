/*
 * Stored settings for one access controller. InterfaceType decides which address fields
 * App.AddController reads: SerialPort for serial, IpAddress with IpPort for IP, DnsUrl with
 * DnsPort for DNS.
 */
using System.Collections.Generic;
using WorkingHours.Services;

namespace WorkingHours.Models
{
    public class Controller
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public ControllerType Type { get; set; }

        /// <summary>
        /// A byte, so node ids range from 0 to 255; commands on a shared line are queued with it.
        /// </summary>
        public byte NodeId { get; set; }

        public ControllerInterfaceType InterfaceType { get; set; }

        public string SerialPort { get; set; }

        public string IpAddress { get; set; }

        public int? IpPort { get; set; }

        public string DnsUrl { get; set; }

        public int? DnsPort { get; set; }

        public ControllerExtenderType? ExtenderType { get; set; }

        /// <summary>
        /// Inactive controllers are skipped when the live controller list is built.
        /// </summary>
        public bool Active { get; set; }

        public EventType Button1 { get; set; }

        public EventType Button11 { get; set; }

        public EventType Button2 { get; set; }

        public EventType Button22 { get; set; }

        public EventType Button3 { get; set; }

        public EventType Button33 { get; set; }

        public EventType Button4 { get; set; }

        public EventType Button44 { get; set; }

        public virtual ICollection<Card> Cards { get; set; }
    }
}
