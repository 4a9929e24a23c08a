/*
 * Builds command frames for an access controller and decodes the frames it sends back. Each
 * command method takes a fixed header array, joins it with payload bytes where needed, and passes
 * it to CreateStandardDataPacket. That method writes the node id at index 2 and returns whatever
 * ControllerCommon.AddXORandSUM makes of the array. Incoming byte lists are classified by
 * IsEchoHead or IsDataHead, read with GetNodeID and GetEchoCode, and decoded into
 * ParsedEventViewModel by ParseEvent. The extender flag set in the constructor or through
 * HasExtender decides the event type that ParseEvent reports. In every method here, each
 * ControllerDataPacketType value produces the same layout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using WorkingHours.Services;
using WorkingHours.ViewModels;

namespace WorkingHours.Controllers
{
    public class ControllerAR721HV3 : IController
    {
        private readonly LoggerService log = new LoggerService(log4net.LogManager.GetLogger("ControllerAR721HV3"));

        private readonly byte head = 0x7E;

        /// <summary>
        /// IsEchoHead accepts a packet whose first three bytes match any of these three headers.
        /// Only echoHead and echoHead_old are exposed as properties.
        /// </summary>
        private readonly byte[] echoHead = new byte[3] { 0x7E, 0x0A, 0x00 };
        private readonly byte[] echoHead_new = new byte[3] { 0x7E, 0x07, 0x00 };
        private readonly byte[] echoHead_old = new byte[3] { 0x7E, 0x05, 0x00 };
        private readonly byte echoData = 0x03;
        private readonly byte echoACK = 0x04;
        private readonly byte echoNACK = 0x05;
        private readonly byte functionPowerON = 0x18;
        private readonly byte alarmEvent = 0x11;
        /// <summary>
        /// The outgoing node id is written at this index and the index is also passed to
        /// AddXORandSUM. Incoming packets are read differently: GetNodeID takes the node id from
        /// index 4.
        /// </summary>
        private readonly int nodeIdIndex = 2;
        /// <summary>
        /// IsDataHead compares the first three bytes of incoming packets against this header.
        /// </summary>
        public readonly byte[] dataHead = new byte[3] { 0x7E, 0x1D, 0x00 };
        /// <summary>
        /// Templates passed to CreateStandardDataPacket without Concat have their index 2 byte
        /// overwritten in place. Those joined with Concat first produce a new array, so their
        /// header field stays unchanged.
        /// </summary>
        private readonly byte[] getOldestEvent = new byte[4] { 0x7E, 0x04, 0x01, 0x25 };
        private readonly byte[] removeOldestEvent = new byte[4] { 0x7E, 0x04, 0x01, 0x37 };
        private readonly byte[] removeAllEvents = new byte[4] { 0x7E, 0x04, 0x01, 0x2D };
        private readonly byte[] getStatus = new byte[6] { 0x7E, 0x04, 0x01, 0x18, 0xE6, 0xFF };
        private readonly byte[] setRTCHead = new byte[4] { 0x7E, 0x0B, 0x01, 0x23 };
        private readonly byte[] getRTC = new byte[6] { 0x7E, 0x04, 0x01, 0x24, 0xFF, 0x00 };
        private readonly byte[] setParametars = new byte[] { 0x7E, 0x38, 0x01, 0x20, 0x00, 0x01, 0x01, 0x02, 0x00, 0x01, 0xE2, 0x40, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x04, 0xD2, 0x00, 0x00, 0x00, 0x00, 0x01, 0x04, 0x00, 0x64, 0x02, 0xBC, 0x02, 0xBC, 0x05, 0xDC, 0x10, 0x11, 0x01, 0x11, 0x0F, 0x0F, 0x00, 0x08, 0x00, 0x01, 0x01, 0x41, 0x18, 0x19, 0x05, 0x00, 0x00, 0x00, 0x03, 0x03, 0x4C, 0x09, 0x00 };
        private readonly byte[] writeCardHead = new byte[4] { 0x7E, 0x0E, 0x01, 0x83 };
        private readonly byte[] removeCardHead = new byte[4] { 0x7E, 0x08, 0x01, 0x85 };
        private readonly byte[] removeAllCardHead = new byte[4] { 0x7E, 0x08, 0x01, 0x85 };

        public byte Head { get { return head; } }
        public byte[] EchoHead { get { return echoHead; } }
        public byte[] EchoHead_old { get { return echoHead_old; } }
        public byte EchoData { get { return echoData; } }
        public byte EchoACK { get { return echoACK; } }
        public byte EchoNACK { get { return echoNACK; } }
        public byte FunctionPowerON { get { return functionPowerON; } }
        /// <summary>
        /// Read only by GetEventType, so a change affects every later ParseEvent call.
        /// </summary>
        private bool hasExtender;
        public bool HasExtender { set { hasExtender = value; } }
        public byte AlarmEvent { get { return alarmEvent; } }
        
        ButtonsViewModel buttons;
        /// <summary>
        /// The setter copies the eight button values into the instance given to the constructor
        /// instead of replacing it. Any other holder of that reference therefore sees the new
        /// values.
        /// </summary>
        public ButtonsViewModel Buttons
        {
            set
            {
                buttons.Button1 = value.Button1;
                buttons.Button11 = value.Button11;
                buttons.Button2 = value.Button2;
                buttons.Button22 = value.Button22;
                buttons.Button3 = value.Button3;
                buttons.Button33 = value.Button33;
                buttons.Button4 = value.Button4;
                buttons.Button44 = value.Button44;
            }
        }

        /// <summary>
        /// Keeps the caller's ButtonsViewModel reference, which the Buttons setter later updates
        /// field by field, and logs the starting configuration.
        /// </summary>
        public ControllerAR721HV3(ButtonsViewModel buttons, bool hasExtender)
        {
            this.buttons = buttons;
            this.hasExtender = hasExtender;
            log.Info("ControllerAR721HV3", UserService.username, string.Format($"Buttons:{buttons.ToString()};Has extender:{hasExtender}"), "Success");
        }


        /// <summary>
        /// Builds the request for the oldest stored event. Every packet type produces the same
        /// frame from the getOldestEvent template.
        /// </summary>
        public byte[] GetOldestEvent(byte nodeId, ControllerDataPacketType type)
        {
            try
            {
                byte[] packet;
                switch (type)
                {
                    case ControllerDataPacketType.Standard:
                        packet = CreateStandardDataPacket(getOldestEvent, nodeId);
                        break;
                    case ControllerDataPacketType.Extended:
                        packet = CreateStandardDataPacket(getOldestEvent, nodeId);
                        break;
                    default:
                        packet = CreateStandardDataPacket(getOldestEvent, nodeId);
                        break;
                }
                log.Debug("GetOldestEvent", UserService.username, string.Format($"NodeId:{nodeId};Type:{type}"), "Success");
                return packet;         
            }
            catch (Exception ex)
            {
                // Failures are logged with the inputs and rethrown, so callers still see the
                // exception.
                log.Error("GetOldestEvent", UserService.username, string.Format($"NodeId:{nodeId};Type:{type}"), "", ex);
                throw ex;
            }
        }
        /// <summary>
        /// Builds the request that removes the oldest stored event. It is the same for every packet
        /// type.
        /// </summary>
        public byte[] RemoveOldestEvent(byte nodeId, ControllerDataPacketType type)
        {
            try
            {
                byte[] packet;
                switch (type)
                {
                    case ControllerDataPacketType.Standard:
                        packet = CreateStandardDataPacket(removeOldestEvent, nodeId);
                        break;
                    case ControllerDataPacketType.Extended:
                        packet = CreateStandardDataPacket(removeOldestEvent, nodeId);
                        break;
                    default:
                        packet = CreateStandardDataPacket(removeOldestEvent, nodeId);
                        break;
                }
                log.Debug("RemoveOldestEvent", UserService.username, string.Format($"NodeId:{nodeId};Type:{type}"), "Success");
                return packet;
            }
            catch (Exception ex)
            {
                log.Error("RemoveOldestEvent", UserService.username, string.Format($"NodeId:{nodeId};Type:{type}"), "", ex);
                throw ex;
            }
        }
        /// <summary>
        /// Builds the request that clears stored events. It is logged at Info level with the
        /// finished packet in hex, unlike the two event requests above, which log at Debug.
        /// </summary>
        public byte[] RemoveAllEvents(byte nodeId, ControllerDataPacketType type)
        {
            try
            {
                byte[] packet;
                switch (type)
                {
                    case ControllerDataPacketType.Standard:
                        packet = CreateStandardDataPacket(removeAllEvents, nodeId);
                        break;
                    case ControllerDataPacketType.Extended:
                        packet = CreateStandardDataPacket(removeAllEvents, nodeId);
                        break;
                    default:
                        packet = CreateStandardDataPacket(removeAllEvents, nodeId);
                        break;
                }
                // The "null" bytes fall back to a readable log value if the packet is null.
                log.Info("RemoveAllEvents", UserService.username, string.Format($"NodeId:{nodeId};Type:{type};Value:{BitConverter.ToString(packet ?? Encoding.ASCII.GetBytes("null"))}"), "Success");
                return packet;
            }
            catch (Exception ex)
            {
                log.Error("RemoveAllEvents", UserService.username, string.Format($"NodeId:{nodeId};Type:{type}"), "", ex);
                throw ex;
            }
        }
        /// <summary>
        /// Returns an empty array without building a frame. nodeId and type are not read.
        /// </summary>
        public byte[] SetParametars(byte nodeId, ControllerDataPacketType type)
        {
            log.Info("SetParametars", UserService.username, null, "Success");
            return new byte[0];
        }
        /// <summary>
        /// Encodes the local clock as seven bytes after setRTCHead, making 4 + 7 = 11 bytes before
        /// CreateStandardDataPacket finishes them.
        /// </summary>
        public byte[] SetRTC(byte nodeId, ControllerDataPacketType type)
        {
            try
            {
                DateTime date = DateTime.Now;
                byte[] dateBytes = new byte[7];
                // BitConverter.GetBytes(int)[0] is the lowest-order byte on a little-endian
                // platform. Every value here is below 256, so nothing is lost; 45 seconds becomes
                // 0x2D.
                dateBytes[0] = BitConverter.GetBytes(date.Second)[0];
                dateBytes[1] = BitConverter.GetBytes(date.Minute)[0];
                dateBytes[2] = BitConverter.GetBytes(date.Hour)[0];
                // DayOfWeek counts Sunday as 0, so the +1 sends 1 for Sunday through 7 for
                // Saturday.
                dateBytes[3] = BitConverter.GetBytes((int)date.DayOfWeek + 1)[0];
                dateBytes[4] = BitConverter.GetBytes(date.Day)[0];
                dateBytes[5] = BitConverter.GetBytes(date.Month)[0];
                // Only the last two digits of the year are sent, so a year ending in 07 becomes
                // 0x07. ParseEvent adds 2000 back when reading.
                dateBytes[6] = BitConverter.GetBytes((date.Year % 100))[0];

                byte[] packet;
                switch (type)
                {
                    case ControllerDataPacketType.Standard:
                        packet = CreateStandardDataPacket(setRTCHead.Concat(dateBytes).ToArray(), nodeId);
                        break;
                    case ControllerDataPacketType.Extended:
                        packet = CreateStandardDataPacket(setRTCHead.Concat(dateBytes).ToArray(), nodeId);
                        break;
                    default:
                        packet = CreateStandardDataPacket(setRTCHead.Concat(dateBytes).ToArray(), nodeId);
                        break;
                }
                log.Info("SetRTC", UserService.username, string.Format($"NodeId:{nodeId};Type:{type};Value:{BitConverter.ToString(packet ?? Encoding.ASCII.GetBytes("null"))}"), "Success");

                return packet;

            }
            catch (Exception ex)
            {
                log.Error("SetRTC", UserService.username, string.Format($"NodeId:{nodeId};Type:{type}"), "", ex);
                throw ex;
            }
        }
        /// <summary>
        /// Builds a ten-byte card record after writeCardHead. Each two-byte argument is written
        /// index 1 first, then index 0, which reverses its order. For example, user { 0x2C, 0x01 }
        /// is sent as 01 2C. Any argument shorter than two bytes throws IndexOutOfRangeException,
        /// which is logged and rethrown.
        /// </summary>
        public byte[] WriteCard(byte[] user, byte[] card1part, byte[] card2part, byte[] pin, AuthenticationByte authentication, byte nodeId, ControllerDataPacketType type)
        {
            try
            {
                // Byte 8 is the mapped authentication mode and byte 9 is always zero.
                byte[] carddata = new byte[10] { user[1], user[0], card1part[1], card1part[0], card2part[1], card2part[0], pin[1], pin[0], GetAuthenticationByte(authentication), 0x00 };

                byte[] packet;
                switch (type)
                {
                    case ControllerDataPacketType.Standard:
                        packet = CreateStandardDataPacket(writeCardHead.Concat(carddata).ToArray(), nodeId);
                        break;
                    case ControllerDataPacketType.Extended:
                        packet = CreateStandardDataPacket(writeCardHead.Concat(carddata).ToArray(), nodeId);
                        break;
                    default:
                        packet = CreateStandardDataPacket(writeCardHead.Concat(carddata).ToArray(), nodeId);
                        break;
                }
                // The PIN is logged as *** so its value does not reach the log.
                log.Info("WriteCard", UserService.username, string.Format($"User:{BitConverter.ToString(user ?? Encoding.ASCII.GetBytes("null"))};Card1Part:{BitConverter.ToString(card1part ?? Encoding.ASCII.GetBytes("null"))};Card2Part:{BitConverter.ToString(card2part ?? Encoding.ASCII.GetBytes("null"))};Pin:***;Authentication:{authentication};NodeId:{nodeId};Type:{type}"), "Success");

                return packet;
            }
            catch (Exception ex)
            {
                log.Error("WriteCard", UserService.username, string.Format($"User:{BitConverter.ToString(user ?? Encoding.ASCII.GetBytes("null"))};Card1Part:{BitConverter.ToString(card1part ?? Encoding.ASCII.GetBytes("null"))};Card2Part:{BitConverter.ToString(card2part ?? Encoding.ASCII.GetBytes("null"))};Pin:***;Authentication:{authentication};NodeId:{nodeId};Type:{type}"), "", ex);
                throw ex;
            }
        }
        /// <summary>
        /// Sends the same writeCardHead frame as WriteCard, but with both card parts and the PIN
        /// zeroed and authentication byte 1. The user slot is written with no card data.
        /// </summary>
        public byte[] RemoveCard(byte[] user, byte nodeId, ControllerDataPacketType type)
        {
            try
            {
                // The user number is reversed just as in WriteCard, so user { 0x05, 0x00 } goes
                // out as 00 05.
                byte[] carddata = new byte[10] { user[1], user[0], 0, 0, 0, 0, 0, 0, 1, 0 };

                byte[] packet;
                switch (type)
                {
                    case ControllerDataPacketType.Standard:
                        packet = CreateStandardDataPacket(writeCardHead.Concat(carddata).ToArray(), nodeId);
                        break;
                    case ControllerDataPacketType.Extended:
                        packet = CreateStandardDataPacket(writeCardHead.Concat(carddata).ToArray(), nodeId);
                        break;
                    default:
                        packet = CreateStandardDataPacket(writeCardHead.Concat(carddata).ToArray(), nodeId);
                        break;
                }
                log.Info("RemoveCard", UserService.username, string.Format($"User:{BitConverter.ToString(user ?? Encoding.ASCII.GetBytes("null"))};NodeId:{nodeId};Type:{type};Value:{BitConverter.ToString(packet ?? Encoding.ASCII.GetBytes("null"))}"), "Success");

                return packet;
            }
            catch (Exception ex)
            {
                log.Error("RemoveCard", UserService.username, string.Format($"User:{BitConverter.ToString(user ?? Encoding.ASCII.GetBytes("null"))};NodeId:{nodeId};Type:{type}"), "", ex);
                throw ex;
            }
        }
        /// <summary>
        /// Joins removeAllCardHead with four fixed payload bytes. It takes no user argument, and
        /// its success log records only the finished packet.
        /// </summary>
        public byte[] RemoveAllCard(byte nodeId, ControllerDataPacketType type)
        {
            try
            {
                byte[] carddata = new byte[4] { 0x00, 0x01, 0x00, 0x01 };

                byte[] packet;
                switch (type)
                {
                    case ControllerDataPacketType.Standard:
                        packet = CreateStandardDataPacket(removeAllCardHead.Concat(carddata).ToArray(), nodeId);
                        break;
                    case ControllerDataPacketType.Extended:
                        packet = CreateStandardDataPacket(removeAllCardHead.Concat(carddata).ToArray(), nodeId);
                        break;
                    default:
                        packet = CreateStandardDataPacket(removeAllCardHead.Concat(carddata).ToArray(), nodeId);
                        break;
                }
                log.Info("RemoveAllCard", UserService.username, string.Format($"Value:" + BitConverter.ToString(packet ?? Encoding.ASCII.GetBytes("null"))), "Success");

                return packet;
            }
            catch (Exception ex)
            {
                log.Error("RemoveAllCard", UserService.username, string.Format($"NodeId:{nodeId};Type:{type}"), "", ex);
                throw ex;
            }
        }
        /// <summary>
        /// Returns an empty array without building a frame. Event.ToString() runs for the log, so a
        /// null Event throws NullReferenceException.
        /// </summary>
        public byte[] WriteEventOnDisplay(byte nodeId, ControllerDataPacketType type, ParsedEventViewModel Event)
        {
            log.Info("WriteEventOnDisplay", UserService.username, string.Format($"NodeId:{nodeId};Type:{type};Event:{Event.ToString()}"), "Success");
            return new byte[0];
        }
        /// <summary>
        /// Decodes one event record by fixed offsets. data needs at least 25 bytes, or indexing
        /// throws ArgumentOutOfRangeException. Byte values that make an impossible date, such as a
        /// month of 0, make the DateTime constructor throw. Both failures are logged and rethrown.
        /// </summary>
        public ParsedEventViewModel ParseEvent(List<byte> data, ControllerDataPacketType type)
        {
            try
            {
                ParsedEventViewModel model;
                switch (type)
                {
                    case ControllerDataPacketType.Standard:
                        // Time fields sit from index 11 down to 5: year offset, month, day, then
                        // hour, minute, second at 7, 6, 5. Index 8 is skipped. Each 16-bit value
                        // takes its high byte from the lower index. With data[13] = 0x01 and
                        // data[14] = 0x2C, User is 0x012C = 300 on a little-endian platform.
                        // data[3] maps 0x0B to Card, 0x1C to Pin, 0x0A to CardWithPin, 0x27 to
                        // Fingerprint, 0x6C to Face, and anything else to Invalid. data[15] and
                        // data[18] go to GetEventType.
                        model = new ParsedEventViewModel()
                        {
                            Created = new DateTime(2000 + data[11], data[10], data[9], data[7], data[6], data[5]),
                            User = BitConverter.ToUInt16(new byte[] { data[14], data[13] }, 0),
                            Card1Part = BitConverter.ToUInt16(new byte[] { data[20], data[19] }, 0),
                            Card2Part = BitConverter.ToUInt16(new byte[] { data[24], data[23] }, 0),
                            Authentication = data[3] == 0x0B ? AuthenticationType.Card : data[3] == 0x1C ? AuthenticationType.Pin : data[3] == 0x0A ? AuthenticationType.CardWithPin : data[3] == 0x27 ? AuthenticationType.Fingerprint : data[3] == 0x6C ? AuthenticationType.Face : AuthenticationType.Invalid,
                            Type = GetEventType(data[15], data[18])
                        };
                        break;

                    // Same offsets and mapping as the Standard case.
                    case ControllerDataPacketType.Extended:
                        model = new ParsedEventViewModel()
                        {
                            Created = new DateTime(2000 + data[11], data[10], data[9], data[7], data[6], data[5]),
                            User = BitConverter.ToUInt16(new byte[] { data[14], data[13] }, 0),
                            Card1Part = BitConverter.ToUInt16(new byte[] { data[20], data[19] }, 0),
                            Card2Part = BitConverter.ToUInt16(new byte[] { data[24], data[23] }, 0),
                            Authentication = data[3] == 0x0B ? AuthenticationType.Card : data[3] == 0x1C ? AuthenticationType.Pin : data[3] == 0x0A ? AuthenticationType.CardWithPin : data[3] == 0x27 ? AuthenticationType.Fingerprint : data[3] == 0x6C ? AuthenticationType.Face : AuthenticationType.Invalid,
                            Type = GetEventType(data[15], data[18])
                        };
                        break;
                    // Any other type value is decoded with the Standard layout as well.
                    default:
                        model = new ParsedEventViewModel()
                        {
                            Created = new DateTime(2000 + data[11], data[10], data[9], data[7], data[6], data[5]),
                            User = BitConverter.ToUInt16(new byte[] { data[14], data[13] }, 0),
                            Card1Part = BitConverter.ToUInt16(new byte[] { data[20], data[19] }, 0),
                            Card2Part = BitConverter.ToUInt16(new byte[] { data[24], data[23] }, 0),
                            Authentication = data[3] == 0x0B ? AuthenticationType.Card : data[3] == 0x1C ? AuthenticationType.Pin : data[3] == 0x0A ? AuthenticationType.CardWithPin : data[3] == 0x27 ? AuthenticationType.Fingerprint : data[3] == 0x6C ? AuthenticationType.Face : AuthenticationType.Invalid,
                            Type = GetEventType(data[15], data[18])
                        };
                        break;
                }
                // The logged Model text comes from ParsedEventViewModel.ToString.
                log.Info("ParseEvent", UserService.username, string.Format($"Data:{BitConverter.ToString(data.ToArray() ?? Encoding.ASCII.GetBytes("null"))};Type:{type};Model:{model.ToString()}"), "Success");
                return model;
            }
            catch (Exception ex)
            {
                log.Error("ParseEvent", UserService.username, string.Format($"Data:{BitConverter.ToString(data.ToArray() ?? Encoding.ASCII.GetBytes("null"))};Type:{type}"), "", ex);
                throw ex;
            }
        }


        /// <summary>
        /// Writes nodeId into the caller's array at nodeIdIndex, then returns the array produced by
        /// ControllerCommon.AddXORandSUM. The input needs at least three bytes, or the write throws
        /// and is logged and rethrown.
        /// </summary>
        private byte[] CreateStandardDataPacket(byte[] packet, byte nodeId)
        {
            try
            {
                // The array passed in is modified, not a copy.
                packet[nodeIdIndex] = nodeId;
                return ControllerCommon.AddXORandSUM(packet, nodeIdIndex);
            }
            catch (Exception ex)
            {
                log.Error("CreateStandardDataPacket", UserService.username, string.Format($"Packet:{BitConverter.ToString(packet ?? Encoding.ASCII.GetBytes("null"))};NodeId:{nodeId}"), "", ex);
                throw ex;
            }
        }
        /// <summary>
        /// Returns true when the first three bytes match any of the three echo headers.
        /// </summary>
        public bool IsEchoHead(List<byte> packet)
        {
            try
            {
                bool result = false;
                // Take(3) on a list shorter than three gives a shorter sequence, which never
                // equals a three-byte header. Short or empty packets therefore return false
                // instead of throwing.
                if (packet.Take(3).SequenceEqual(echoHead))
                {
                    result = true;
                }
                else if (packet.Take(3).SequenceEqual(echoHead_old))
                {
                    result = true;

                }
                else if (packet.Take(3).SequenceEqual(echoHead_new))
                {
                    result = true;
                }

                log.Debug("IsEchoHead", UserService.username, string.Format($"Packet:{BitConverter.ToString(packet.ToArray() ?? Encoding.ASCII.GetBytes("null"))}"), "Success");

                return result;
            }
            catch (Exception ex)
            {
                log.Error("IsEchoHead", UserService.username, string.Format($"Packet:{BitConverter.ToString(packet.ToArray() ?? Encoding.ASCII.GetBytes("null"))}"), "", ex);
                throw ex;
            }
        }
        /// <summary>
        /// True only when the first three bytes equal dataHead. As in IsEchoHead, lists shorter
        /// than three bytes return false.
        /// </summary>
        public bool IsDataHead(List<byte> packet)
        {
            try
            {
                bool result = false;
                if (packet.Take(3).SequenceEqual(dataHead))
                {
                    result = true;
                }

                log.Debug("IsDataHead", UserService.username, string.Format($"Packet:{BitConverter.ToString(packet.ToArray() ?? Encoding.ASCII.GetBytes("null"))}"), "Success");
                return result;
            }
            catch (Exception ex)
            {
                log.Error("IsDataHead", UserService.username, string.Format($"Packet:{BitConverter.ToString(packet.ToArray() ?? Encoding.ASCII.GetBytes("null"))}"), "", ex);
                throw ex;
            }
        }
        /// <summary>
        /// Reads the node id at index 4 of an incoming packet, which differs from the outgoing
        /// nodeIdIndex of 2. Lists of five bytes or fewer throw ArgumentOutOfRangeException, which
        /// is logged and rethrown.
        /// </summary>
        public byte GetNodeID(List<byte> packet)
        {
            try
            {
                log.Debug("GetNodeID", UserService.username, string.Format($"Packet:{BitConverter.ToString(packet.ToArray() ?? Encoding.ASCII.GetBytes("null"))}"), "Success");

                return packet[4];
            }
            catch (Exception ex)
            {
                log.Error("GetNodeID", UserService.username, string.Format($"Packet:{BitConverter.ToString(packet.ToArray() ?? Encoding.ASCII.GetBytes("null"))}"), "", ex);
                throw ex;
            }
        }
        /// <summary>
        /// Returns byte 3 of an incoming packet. Callers can compare it with EchoACK, EchoNACK,
        /// EchoData or the other exposed codes. Lists of three bytes or fewer throw.
        /// </summary>
        public byte GetEchoCode(List<byte> packet)
        {
            try
            {
                log.Debug("GetEchoCode", UserService.username, string.Format($"Packet:{BitConverter.ToString(packet.ToArray() ?? Encoding.ASCII.GetBytes("null"))}"), "Success");

                return packet[3];
            }
            catch (Exception ex)
            {
                log.Error("GetEchoCode", UserService.username, string.Format($"Packet:{BitConverter.ToString(packet.ToArray() ?? Encoding.ASCII.GetBytes("null"))}"), "", ex);
                throw ex;
            }
        }

        /// <summary>
        /// Chooses the event type from the extender flag and the port byte only. The data argument
        /// appears in the log but does not affect the result.
        /// </summary>
        private EventType GetEventType(byte data, byte port)
        {
            try
            {
                EventType type = EventType.NotAssigned;
                // With an extender, a nonzero port gives Extender and port 0x00 gives RegularExit.
                // Without an extender, the port is ignored and the result is always
                // RegularEntrance.
                if (hasExtender && port != 0x00)
                {
                    type = EventType.Extender;
                }
                else
                {
                    type = EventType.RegularEntrance;
                    if (hasExtender)
                    {
                        type = EventType.RegularExit;
                    }
                }
                log.Debug("GetEventType", UserService.username, string.Format($"Event type:{type};Data:{data};Port:{port}"), "Success");

                return type;
            }
            catch (Exception ex)
            {
                log.Error("GetEventType", UserService.username, string.Format($"Data:{data};Port:{port}"), "", ex);
                throw ex;
            }
        }
        /// <summary>
        /// Maps the requested mode to the byte WriteCard sends. Card, Fingerprint, CardFingerprint
        /// and any unlisted value give 0x01. The Pin and CardOrPin groups both give 0x02. The
        /// CardAndPin group gives 0x03.
        /// </summary>
        private byte GetAuthenticationByte(AuthenticationByte authentication)
        {
            switch (authentication)
            {
                case AuthenticationByte.Card:
                case AuthenticationByte.Fingerprint:
                case AuthenticationByte.CardFingerprint:
                    return 0x01;
                case AuthenticationByte.Pin:
                case AuthenticationByte.PinFingerprint:
                    return 0x02;
                // These two cases return the same 0x02 as the Pin group above.
                case AuthenticationByte.CardOrPin:
                case AuthenticationByte.CardOrPinFingerprint:
                    return 0x02;
                case AuthenticationByte.CardAndPin:
                case AuthenticationByte.CardAndPinFingerprint:
                    return 0x03;
                default:
                    return 0x01;
            }
        }
    }
}
