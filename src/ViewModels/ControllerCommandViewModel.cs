/*
 * Holds the parameters of one controller command and exposes its integer fields as two-byte arrays
 * for packing into a message. ToString renders the identifying and open-door fields as
 * semicolon-separated Name:value pairs.
 */
using System.Linq;
using System.Text;
using WorkingHours.Services;
using WorkingHours.ViewModels;

namespace WorkingHours.ViewModels
{
    public class ControllerCommandViewModel
    {
        #region Standart Fields
        public ControllerCommandType Command { get; set; }
        public byte NodeId { get; set; }
        public int UserId { get; set; }
        /// <summary>
        /// GetBytes yields four bytes in machine byte order, and Take(2) keeps the first two. On a
        /// little-endian machine these are the low bytes: UserId 300 (0x012C) gives {0x2C, 0x01},
        /// and bits above 65535 are dropped.
        /// </summary>
        public byte[] UserIdByte => System.BitConverter.GetBytes(UserId).Take(2).ToArray();
        #endregion

        #region Open Door
        public int Card1Part { get; set; }
        /// <summary>
        /// Uses the same two-byte packing as UserIdByte, as do Card2PartByte and PinByte.
        /// </summary>
        public byte[] Card1PartByte => System.BitConverter.GetBytes(Card1Part).Take(2).ToArray();
        public int Card2Part { get; set; }
        public byte[] Card2PartByte => System.BitConverter.GetBytes(Card2Part).Take(2).ToArray();
        public int Pin { get; set; }
        public byte[] PinByte => System.BitConverter.GetBytes(Pin).Take(2).ToArray();
        public AuthenticationByte Authentication { get; set; }
        #endregion

        #region Lock,Unlock
        public ParsedEventViewModel Event { get; set; }

        #endregion



        public override string ToString()
        {
            StringBuilder command = new StringBuilder();
            command.Append($"Command:{Command};");
            command.Append($"NodeId:{NodeId};");
            command.Append($"UserId:{UserId};");
            command.Append($"Card1Part:{Card1Part};");
            command.Append($"Card2Part:{Card2Part};");
            command.Append($"Pin:{Pin};");
            command.Append($"Authentication:{Authentication};");
            return command.ToString();
        }

    }

}
