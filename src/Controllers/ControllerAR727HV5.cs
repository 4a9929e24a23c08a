/*
 * Builds the byte packets sent to a controller device and decodes the packets it sends back. Each
 * public builder joins a fixed header field with a payload and passes the result to
 * CreateStandardDataPacket. That method writes the node id into byte 2 and hands the array to
 * ControllerCommon.AddXORandSUM, whose return value is the finished packet. Incoming bytes go the
 * other way: IsEchoHead and IsDataHead classify a packet by its first three bytes, GetNodeID and
 * GetEchoCode read fixed offsets, and ParseEvent turns an event record into a
 * ParsedEventViewModel. Event types depend on the buttons mapping and the extender flag held by
 * the instance, both set at construction and changeable later.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using WorkingHours.Services;
using WorkingHours.ValueConverters;
using WorkingHours.ViewModels;

namespace WorkingHours.Controllers
{
    /// <summary>
    /// Every builder and ParseEvent take a packet type (Standard, Extended or any other value), but
    /// each switch produces the same bytes or the same decoding for all three cases, so in the
    /// shown methods the choice has no effect on output. Every method logs success and, on failure,
    /// logs the inputs and rethrows.
    /// </summary>
    public class ControllerAR727HV5 : IController
    {
        /// <summary>
        /// Every entry written through this logger also carries the static UserService.username.
        /// </summary>
        private readonly LoggerService log = new LoggerService(log4net.LogManager.GetLogger("ControllerAR727HV5"));
        private readonly byte head = 0x7E;
        /// <summary>
        /// Holds the same three bytes as echoHead_V401. It is only exposed through EchoHead, while
        /// IsEchoHead compares against the three versioned fields below.
        /// </summary>
        private readonly byte[] echoHead = new byte[] { 0x7E, 0x0F, 0x00 };
        private readonly byte echoData = 0x03;
        private readonly byte echoACK = 0x04;
        private readonly byte echoNACK = 0x05;
        private readonly byte functionPowerON = 0x18;
        private readonly byte alarmEvent = 0x11;
        /// <summary>
        /// This is the offset in every outgoing packet where CreateStandardDataPacket writes the
        /// node id. Every request header below carries 0x01 at this offset, and that byte is
        /// overwritten on each build.
        /// </summary>
        private readonly int nodeIdIndex = 2;

        /// <summary>
        /// RemoveAllCard sends these two bytes in this order as the second pair of its four-byte
        /// field. That is the pair where RemoveCard repeats the user number.
        /// </summary>
        public readonly byte[] maxUsers = { 0x3E, 0x80 };
        /// <summary>
        /// The three accepted echo prefixes differ only in their second byte. IsEchoHead therefore
        /// treats a reply as an echo when it starts with 0x7E, then 0x0D, 0x0F or 0x07, then 0x00.
        /// </summary>
        public readonly byte[] echoHead_V400 = { 0x7E, 0x0D, 0x00 };
        public readonly byte[] echoHead_V401 = { 0x7E, 0x0F, 0x00 };
        public readonly byte[] echoHead_V43T = { 0x7E, 0x07, 0x00 };
        /// <summary>
        /// IsDataHead looks for this prefix. It differs from the echo prefixes only in its second
        /// byte.
        /// </summary>
        public readonly byte[] dataHead = { 0x7E, 0x21, 0x00 };
        /// <summary>
        /// The second byte, 0x26, equals 38: the five header bytes plus the 17-byte name field and
        /// the 16-byte label field that WriteEventOnDisplay appends.
        /// </summary>
        public readonly byte[] WriteEventOnDisplayHead = { 0x7E, 0x26, 0x01, 0x27, 0x20 };
        /// <summary>
        /// These fixed four-byte requests are sent whole, and their second byte 0x04 matches their
        /// length. CreateStandardDataPacket writes into the array it receives, so after each call
        /// byte 2 of these fields holds the node id of the last call.
        /// </summary>
        private readonly byte[] getOldestEvent = { 0x7E, 0x04, 0x01, 0x25 };
        private readonly byte[] removeOldestEvent = { 0x7E, 0x04, 0x01, 0x37 };
        private readonly byte[] removeAllEvents = { 0x7E, 0x04, 0x01, 0x2D };
        private readonly byte[] getStatus = { 0x7E, 0x04, 0x01, 0x18, 0xE6, 0xFF };
        private readonly byte[] setRTCHead = new byte[] { 0x7E, 0x0B, 0x01, 0x23 };
        private readonly byte[] getRTC = { 0x7E, 0x04, 0x01, 0x24, 0xFF, 0x00 };
        /// <summary>
        /// SetParametars sends this block as it stands, except bytes 2 and 5. SetParametars and
        /// CreateStandardDataPacket overwrite both with the node id, in this same array.
        /// </summary>
        private readonly byte[] setParametars = new byte[]
        {
            0x7E, 0x38, 0x01, 0x20, 0x00, 0x01, 0x01, 0x02, 0x00, 0x01, 0xE2, 0x40, 0x00, 0x00, 0x00, 0x00, 0x00,
            0x00, 0x00, 0x00, 0x04, 0xD2, 0x00, 0x00, 0x00, 0x00, 0x01, 0x04, 0x00, 0x64, 0x02, 0xBC, 0x02, 0xBC,
            0x05, 0xDC, 0x10, 0x11, 0x01, 0x11, 0x0F, 0x0F, 0x00, 0x08, 0x00, 0x01, 0x01, 0x41, 0x18, 0x19, 0x05,
            0x00, 0x00, 0x00, 0x03, 0x03, 0x4C, 0x09, 0x00
        };
        /// <summary>
        /// The second byte, 0x1F, is 31: the five header bytes plus the 26 payload bytes that
        /// WriteCard builds.
        /// </summary>
        private readonly byte[] writeCardHead = new byte[] { 0x7E, 0x1F, 0x01, 0x84, 0x01 };
        /// <summary>
        /// RemoveCard and RemoveAllCard use identical header bytes, so the two requests differ only
        /// in their four payload bytes. The second byte, 0x08, matches the four header bytes plus
        /// the four payload bytes.
        /// </summary>
        private readonly byte[] removeCardHead = new byte[] { 0x7E, 0x08, 0x01, 0x85 };
        private readonly byte[] removeAllCardHead = new byte[] { 0x7E, 0x08, 0x01, 0x85 };

        /// <summary>
        /// GetEventType reads this button-to-event mapping on every parse. The Buttons setter
        /// copies into it field by field.
        /// </summary>
        private WorkingHours.ViewModels.ButtonsViewModel buttons;
        /// <summary>
        /// When true, GetEventType returns Extender for events from any port other than 0x11 and
        /// turns entrance types into exits for port 0x11 events.
        /// </summary>
        private bool hasExtender;
        public byte Head { get { return head; } }
        public byte[] EchoHead { get { return echoHead; } }
        public byte EchoData { get { return echoData; } }
        public byte EchoACK { get { return echoACK; } }
        public byte EchoNACK { get { return echoNACK; } }
        public byte FunctionPowerON { get { return functionPowerON; } }
        /// <summary>
        /// This property is write-only. A change takes effect on the next ParseEvent call, because
        /// GetEventType reads the field each time.
        /// </summary>
        public bool HasExtender { set { hasExtender = value; } }
        public byte AlarmEvent { get { return alarmEvent; } }
        /// <summary>
        /// The property has no getter. Its setter copies the eight button assignments one by one
        /// into the object stored by the constructor, instead of replacing the stored reference.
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
        /// Stores the mapping and extender flag that GetEventType uses. buttons.ToString() is
        /// called in the log line, so a null buttons argument throws here.
        /// </summary>
        public ControllerAR727HV5(WorkingHours.ViewModels.ButtonsViewModel buttons, bool hasExtender)
        {
            this.buttons = buttons;
            this.hasExtender = hasExtender;
            log.Info("ControllerAR727HV5", UserService.username,
                $"Buttons:{buttons.ToString()};Has extender:{hasExtender}", "Success");
        }

        /// <summary>
        /// Returns the fixed oldest-event request with the node id filled in, the same bytes for
        /// every packet type. Success is logged at Debug without the packet bytes, unlike
        /// RemoveAllEvents and the other Info-level builders.
        /// </summary>
        public byte[] GetOldestEvent(byte nodeId, ControllerDataPacketType type)
        {
            try
            {
                byte[] result;
                switch (type)
                {
                    case ControllerDataPacketType.Standard:
                        result = CreateStandardDataPacket(getOldestEvent, nodeId);
                        break;
                    case ControllerDataPacketType.Extended:
                        result = CreateStandardDataPacket(getOldestEvent, nodeId);
                        break;
                    default:
                        result = CreateStandardDataPacket(getOldestEvent, nodeId);
                        break;
                }
                log.Debug("GetOldestEvent", UserService.username, $"NodeId:{nodeId};Type:{type}", "Success");
                return result;
            }
            catch (Exception ex)
            {
                log.Error("GetOldestEvent", UserService.username, $"NodeId:{nodeId};Type:{type}", "", ex);
                throw ex;
            }
        }
        /// <summary>
        /// Follows the same flow as GetOldestEvent but uses removeOldestEvent. The two requests
        /// differ only in their fourth byte, 0x37 here versus 0x25.
        /// </summary>
        public byte[] RemoveOldestEvent(byte nodeId, ControllerDataPacketType type)
        {
            try
            {
                byte[] result;
                switch (type)
                {
                    case ControllerDataPacketType.Standard:
                        result = CreateStandardDataPacket(removeOldestEvent, nodeId);
                        break;
                    case ControllerDataPacketType.Extended:
                        result = CreateStandardDataPacket(removeOldestEvent, nodeId);
                        break;
                    default:
                        result = CreateStandardDataPacket(removeOldestEvent, nodeId);
                        break;
                }
                log.Debug("RemoveOldestEvent", UserService.username, $"NodeId:{nodeId};Type:{type}", "Success");
                return result;
            }
            catch (Exception ex)
            {
                log.Error("RemoveOldestEvent", UserService.username, $"NodeId:{nodeId};Type:{type}", "", ex);
                throw ex;
            }
        }
        /// <summary>
        /// Builds the request from removeAllEvents, whose fourth byte is 0x2D, and logs the
        /// finished packet in hex at Info level.
        /// </summary>
        public byte[] RemoveAllEvents(byte nodeId, ControllerDataPacketType type)
        {
            try
            {
                byte[] result;
                switch (type)
                {
                    case ControllerDataPacketType.Standard:
                        result = CreateStandardDataPacket(removeAllEvents, nodeId);
                        break;
                    case ControllerDataPacketType.Extended:
                        result = CreateStandardDataPacket(removeAllEvents, nodeId);
                        break;
                    default:
                        result = CreateStandardDataPacket(removeAllEvents, nodeId);
                        break;
                }
                // BitConverter.ToString renders bytes as dash-separated hex such as 7E-04-01. The
                // ?? fallback lets the log line be built even when the packet is null.
                log.Info("RemoveAllEvents", UserService.username, $"NodeId:{nodeId};Type:{type};Value:{BitConverter.ToString(result ?? Encoding.ASCII.GetBytes("null"))}", "Success");
                return result;
            }
            catch (Exception ex)
            {
                log.Error("RemoveAllEvents", UserService.username, $"NodeId:{nodeId};Type:{type}", "", ex);
                throw ex;
            }
        }
        /// <summary>
        /// Sends the parametars table with the node id written twice: at byte 5 inside the table
        /// and at the standard byte 2.
        /// </summary>
        public byte[] SetParametars(byte nodeId, ControllerDataPacketType type)
        {
            try
            {
                // This assignment copies the reference, not the bytes. The write below and the one
                // in CreateStandardDataPacket therefore change the setParametars field itself, and
                // calls for different nodes reuse and overwrite the same array.
                byte[] parametars = setParametars;
                parametars[5] = nodeId;
                byte[] result;
                switch (type)
                {
                    case ControllerDataPacketType.Standard:
                        result = CreateStandardDataPacket(parametars, nodeId);
                        break;
                    case ControllerDataPacketType.Extended:
                        result = CreateStandardDataPacket(parametars, nodeId);
                        break;
                    default:
                        result = CreateStandardDataPacket(parametars, nodeId);
                        break;
                }
                log.Info("SetParametars", UserService.username, $"NodeId:{nodeId};Type:{type};Value:{BitConverter.ToString(result ?? Encoding.ASCII.GetBytes("null"))}", "Success");
                return result;
            }
            catch (Exception ex)
            {
                log.Error("SetParametars", UserService.username, $"NodeId:{nodeId};Type:{type}", "", ex);
                throw ex;
            }
        }
        /// <summary>
        /// Builds a clock-setting request from the local time at the moment of the call. It is the
        /// four setRTCHead bytes plus seven time bytes, 11 in all, which matches the header's
        /// second byte 0x0B.
        /// </summary>
        public byte[] SetRTC(byte nodeId, ControllerDataPacketType type)
        {
            try
            {
                DateTime now = DateTime.Now;
                // Each field is the first byte of BitConverter.GetBytes(int), which on a
                // little-endian host is the low byte; every value here is below 256, so that byte
                // equals the number. Day of week runs from 1 for Sunday to 7 for Saturday, and the
                // year keeps only its last two digits, so a year ending in 09 gives 9. ParseEvent
                // reads event times in the same second-minute-hour-day-month-year order at offsets
                // 5 to 11, skipping offset 8, and adds 2000 to the year.
                byte[] datetime = {
                    BitConverter.GetBytes(now.Second)[0], //sec
                    BitConverter.GetBytes(now.Minute)[0], //min
                    BitConverter.GetBytes(now.Hour)[0], //hour
                    BitConverter.GetBytes((int)now.DayOfWeek + 1)[0], //day of week
                    BitConverter.GetBytes(now.Day)[0], //day
                    BitConverter.GetBytes(now.Month)[0], //month
                    BitConverter.GetBytes(now.Year % 100)[0]//year
                };
                byte[] result;
                switch (type)
                {
                    case ControllerDataPacketType.Standard:
                        // Concat followed by ToArray makes a new array, so
                        // CreateStandardDataPacket writes the node id into that copy. Unlike the
                        // fixed requests, the setRTCHead field is left unchanged.
                        result = CreateStandardDataPacket(setRTCHead.Concat(datetime).ToArray(), nodeId);
                        break;
                    case ControllerDataPacketType.Extended:
                        result = CreateStandardDataPacket(setRTCHead.Concat(datetime).ToArray(), nodeId);
                        break;
                    default:
                        result = CreateStandardDataPacket(setRTCHead.Concat(datetime).ToArray(), nodeId);
                        break;
                }
                log.Info("SetRTC", UserService.username, $"NodeId:{nodeId};Type:{type};Value:{BitConverter.ToString(result ?? Encoding.ASCII.GetBytes("null"))}", "Success");
                return result;
            }
            catch (Exception ex)
            {
                log.Error("SetRTC", UserService.username, $"NodeId:{nodeId};Type:{type}", "", ex);
                throw ex;
            }
        }


        /// <summary>
        /// Builds a card record: two bytes each from user, card1part, card2part and pin, plus the
        /// authentication byte, in a fixed 26-byte payload after writeCardHead. Only indexes 0 and
        /// 1 of each array are read. A shorter or null array throws; the failure is logged with the
        /// arrays in hex and the pin masked, then rethrown.
        /// </summary>
        public byte[] WriteCard(byte[] user, byte[] card1part, byte[] card2part, byte[] pin, AuthenticationByte authentication, byte nodeId, ControllerDataPacketType type)
        {
            try
            {
                // Every two-byte value is sent with index 1 before index 0. If user comes from
                // BitConverter.GetBytes on a little-endian host, user 300 (bytes 2C 01) goes out
                // as 01 2C; ParseEvent reverses the same swap when reading user and card values.
                // The zero and constant bytes are the same on every call.
                byte[] wcBytes = new byte[]
                {
                    user[1],
                    user[0],
                    0x00,
                    0x00,
                    0x00,
                    0x00,
                    card1part[1],
                    card1part[0],
                    card2part[1],
                    card2part[0],
                    0x00,
                    0x00,
                    pin[1],
                    pin[0],
                    GetAuthenticationByte(authentication), //authentication
                    0x00, //unknown
                    0xFF,
                    0xFF,
                    0x63,
                    0x01,
                    0x01,
                    0x00,
                    0x00,
                    0x00,
                    0x00,
                    0x00
                };
                byte[] result;
                switch (type)
                {
                    case ControllerDataPacketType.Standard:
                        result = CreateStandardDataPacket(writeCardHead.Concat(wcBytes).ToArray(), nodeId);
                        break;
                    case ControllerDataPacketType.Extended:
                        result = CreateStandardDataPacket(writeCardHead.Concat(wcBytes).ToArray(), nodeId);
                        break;
                    default:
                        result = CreateStandardDataPacket(writeCardHead.Concat(wcBytes).ToArray(), nodeId);
                        break;
                }
                // The pin is written as *** so its digits never reach the log, while the other
                // arrays are logged in hex.
                log.Info("WriteCard", UserService.username, $"User:{BitConverter.ToString(user ?? Encoding.ASCII.GetBytes("null"))};Card1Part:{BitConverter.ToString(card1part ?? Encoding.ASCII.GetBytes("null"))};Card2Part:{BitConverter.ToString(card2part ?? Encoding.ASCII.GetBytes("null"))};Pin:***;Authentication:{authentication};NodeId:{nodeId};Type:{type}", "Success");
                return result;
            }
            catch (Exception ex)
            {
                log.Error("WriteCard", UserService.username, $"User:{BitConverter.ToString(user ?? Encoding.ASCII.GetBytes("null"))};Card1Part:{BitConverter.ToString(card1part ?? Encoding.ASCII.GetBytes("null"))};Card2Part:{BitConverter.ToString(card2part ?? Encoding.ASCII.GetBytes("null"))};Pin:***;Authentication:{authentication};NodeId:{nodeId};Type:{type}", "", ex);
                throw ex;
            }
        }
        /// <summary>
        /// Builds the removal request for one user. The same two swapped user bytes are written
        /// twice, filling the four-byte field that RemoveAllCard fills with two different pairs.
        /// </summary>
        public byte[] RemoveCard(byte[] user, byte nodeId, ControllerDataPacketType type)
        {
            try
            {
                byte[] rcBytes = new byte[]
                {
                    user[1], //user
                    user[0],
                    user[1], //user
                    user[0]
                };
                byte[] result;
                switch (type)
                {
                    case ControllerDataPacketType.Standard:
                        result = CreateStandardDataPacket(removeCardHead.Concat(rcBytes).ToArray(), nodeId);
                        break;
                    case ControllerDataPacketType.Extended:
                        result = CreateStandardDataPacket(removeCardHead.Concat(rcBytes).ToArray(), nodeId);
                        break;
                    default:
                        result = CreateStandardDataPacket(removeCardHead.Concat(rcBytes).ToArray(), nodeId);
                        break;
                }
                log.Info("RemoveCard", UserService.username, $"User:{BitConverter.ToString(user ?? Encoding.ASCII.GetBytes("null"))};NodeId:{nodeId};Type:{type};Value:{BitConverter.ToString(result ?? Encoding.ASCII.GetBytes("null"))}", "Success");
                return result;
            }
            catch (Exception ex)
            {
                log.Error("RemoveCard", UserService.username, $"User:{BitConverter.ToString(user ?? Encoding.ASCII.GetBytes("null"))};NodeId:{nodeId};Type:{type}", "", ex);
                throw ex;
            }
        }
        /// <summary>
        /// Puts 0x00 0x01 in the first pair and the maxUsers bytes in the second, in the field that
        /// RemoveCard fills with one user twice. On success only the packet is logged, not the node
        /// id or type.
        /// </summary>
        public byte[] RemoveAllCard(byte nodeId, ControllerDataPacketType type)
        {
            try
            {
                byte[] rcBytes = new byte[]
                {
                    0x00, //0
                    0x01, //1
                    maxUsers[0], //62
                    maxUsers[1]  //128
                };
                byte[] result;
                switch (type)
                {
                    case ControllerDataPacketType.Standard:
                        result = CreateStandardDataPacket(removeAllCardHead.Concat(rcBytes).ToArray(), nodeId);
                        break;
                    case ControllerDataPacketType.Extended:
                        result = CreateStandardDataPacket(removeAllCardHead.Concat(rcBytes).ToArray(), nodeId);
                        break;
                    default:
                        result = CreateStandardDataPacket(removeAllCardHead.Concat(rcBytes).ToArray(), nodeId);
                        break;
                }
                log.Info("RemoveAllCard", UserService.username, $"Value:{BitConverter.ToString(result ?? Encoding.ASCII.GetBytes("null"))}", "Success");
                return result;
            }
            catch (Exception ex)
            {
                log.Error("RemoveAllCard", UserService.username, $"NodeId:{nodeId};Type:{type}", "", ex);
                throw ex;
            }
        }

        /// <summary>
        /// Builds a display request for an employee name and an event label. It is a 17-byte name
        /// field and a 16-byte label field, each truncated or padded with 0x20 spaces, after the
        /// five-byte header; the payload is always 33 bytes.
        /// </summary>
        public byte[] WriteEventOnDisplay(byte nodeId, ControllerDataPacketType type, ParsedEventViewModel Event)
        {
            try
            {
                List<byte> packet = new List<byte>();
                // A space is prepended before encoding, so it takes the first of the 17 name
                // bytes. For example, an employee "Ana" becomes " Ana", four bytes followed by 13
                // spaces. Truncation counts bytes from Encoding.Default, not characters.
                byte[] userName = Encoding.Default.GetBytes((" " + ControllerCommon.ConvertToASCII(Event.Employee)));
                int nameLength = userName.Count();
                for (int i = 0; i < 17; i++)
                {
                    packet.Add(i < nameLength ? userName[i] : (byte)0x20);
                }

                // EventTypeToStringConverter.ConvertForController supplies the label text.
                // Anything past 16 bytes is cut, and shorter labels are padded with spaces.
                byte[] eventName = Encoding.Default.GetBytes(EventTypeToStringConverter.ConvertForController(Event.Type));
                int eventNameLength = eventName.Count();
                for (int i = 0; i < 16; i++)
                {
                    packet.Add(i < eventNameLength ? eventName[i] : (byte)0x20);
                }

                byte[] result;
                switch (type)
                {
                    case ControllerDataPacketType.Standard:
                        // Concat over the header field and the list creates a new array, so the
                        // node id is written into the copy and WriteEventOnDisplayHead keeps its
                        // bytes.
                        result = CreateStandardDataPacket(WriteEventOnDisplayHead.Concat(packet).ToArray(), nodeId);
                        break;
                    case ControllerDataPacketType.Extended:
                        result = CreateStandardDataPacket(WriteEventOnDisplayHead.Concat(packet).ToArray(), nodeId);
                        break;
                    default:
                        result = CreateStandardDataPacket(WriteEventOnDisplayHead.Concat(packet).ToArray(), nodeId);
                        break;
                }
                log.Info("WriteEventOnDisplay", UserService.username, $"NodeId:{nodeId};Type:{type};Event:{Event.ToString()};Value:{BitConverter.ToString(result ?? Encoding.ASCII.GetBytes("null"))}", "Success");
                return result;
            }
            catch (Exception ex)
            {
                log.Error("WriteEventOnDisplay", UserService.username, $"NodeId:{nodeId};Type:{type};Event:{Event.ToString()}", "", ex);
                throw ex;
            }
        }

        /// <summary>
        /// Decodes one event record from fixed offsets: time from offsets 5 to 11, user from 13 and
        /// 14, card parts from 19, 20, 23 and 24, authentication from 3, and the button byte at 15
        /// with the port at 12. The list needs at least 25 bytes, otherwise
        /// ArgumentOutOfRangeException is thrown. An impossible date such as month 0 throws from
        /// the DateTime constructor. Both failures are logged with the raw bytes and rethrown.
        /// </summary>
        public ParsedEventViewModel ParseEvent(List<byte> data, ControllerDataPacketType type)
        {
            try
            {
                ParsedEventViewModel result;
                switch (type)
                {
                    case ControllerDataPacketType.Standard:
                        // Each pair is handed to BitConverter with the higher offset first. On a
                        // little-endian host, data[13] = 0x01 and data[14] = 0x2C give User
                        // 0x012C, which is 300. Authentication codes other than 0x0B, 0x1C, 0x0A,
                        // 0x27 and 0x6C become Invalid.
                        result = new ParsedEventViewModel()
                        {
                            Created = new DateTime(2000 + data[11], //year
                                data[10], //month
                                data[9], //day
                                data[7], //hour
                                data[6], //minute
                                data[5]), //second
                            User = BitConverter.ToUInt16(new byte[] { data[14], data[13] }, 0), //order is swaped
                            Card1Part = BitConverter.ToUInt16(new byte[] { data[20], data[19] }, 0), //order is swaped
                            Card2Part = BitConverter.ToUInt16(new byte[] { data[24], data[23] }, 0), //order is swaped
                            Authentication = (data[3] == 0x0B ? AuthenticationType.Card : data[3] == 0x1C ? AuthenticationType.Pin : data[3] == 0x0A ? AuthenticationType.CardWithPin : data[3] == 0x27 ? AuthenticationType.Fingerprint : data[3] == 0x6C ? AuthenticationType.Face : AuthenticationType.Invalid),
                            Type = GetEventType(data[15], data[12])
                        };
                        break;
                    case ControllerDataPacketType.Extended:
                        result = new ParsedEventViewModel()
                        {
                            Created = new DateTime(2000 + data[11], //year
                                data[10], //month
                                data[9], //day
                                data[7], //hour
                                data[6], //minute
                                data[5]), //second
                            User = BitConverter.ToUInt16(new byte[] { data[14], data[13] }, 0), //order is swaped
                            Card1Part = BitConverter.ToUInt16(new byte[] { data[20], data[19] }, 0), //order is swaped
                            Card2Part = BitConverter.ToUInt16(new byte[] { data[24], data[23] }, 0), //order is swaped
                            Authentication = (data[3] == 0x0B ? AuthenticationType.Card : data[3] == 0x1C ? AuthenticationType.Pin : data[3] == 0x0A ? AuthenticationType.CardWithPin : data[3] == 0x27 ? AuthenticationType.Fingerprint : data[3] == 0x6C ? AuthenticationType.Face : AuthenticationType.Invalid),
                            Type = GetEventType(data[15], data[12])
                        };
                        break;
                    default:
                        result = new ParsedEventViewModel()
                        {
                            Created = new DateTime(2000 + data[11], //year
                                data[10], //month
                                data[9], //day
                                data[7], //hour
                                data[6], //minute
                                data[5]), //second
                            User = BitConverter.ToUInt16(new byte[] { data[14], data[13] }, 0), //order is swaped
                            Card1Part = BitConverter.ToUInt16(new byte[] { data[20], data[19] }, 0), //order is swaped
                            Card2Part = BitConverter.ToUInt16(new byte[] { data[24], data[23] }, 0), //order is swaped
                            Authentication = (data[3] == 0x0B ? AuthenticationType.Card : data[3] == 0x1C ? AuthenticationType.Pin : data[3] == 0x0A ? AuthenticationType.CardWithPin : data[3] == 0x27 ? AuthenticationType.Fingerprint : data[3] == 0x6C ? AuthenticationType.Face : AuthenticationType.Invalid),
                            Type = GetEventType(data[15], data[12])
                        };
                        break;
                }
                // Logs the received bytes in hex next to the decoded model, so each field can be
                // checked against its offset.
                log.Info("ParseEvent", UserService.username, $"Data:{BitConverter.ToString(data.ToArray() ?? Encoding.ASCII.GetBytes("null"))};Type:{type};Model:{result.ToString()}", "Success");
                return result;
            }
            catch (Exception ex)
            {
                log.Error("ParseEvent", UserService.username, $"Data:{BitConverter.ToString(data.ToArray() ?? Encoding.ASCII.GetBytes("null"))};Type:{type}", "", ex);
                throw ex;
            }
        }

        /// <summary>
        /// Every builder passes through here. It overwrites byte 2 of the array it is given with
        /// nodeId, changing the caller's array. It then returns whatever
        /// ControllerCommon.AddXORandSUM produces from that array and index 2. A packet shorter
        /// than three bytes throws, and the failure is logged with the bytes in hex.
        /// </summary>
        private byte[] CreateStandardDataPacket(byte[] packet, byte nodeId)
        {
            try
            {
                packet[nodeIdIndex] = nodeId;
                return ControllerCommon.AddXORandSUM(packet, nodeIdIndex);

            }
            catch (Exception ex)
            {
                log.Error("CreateStandardDataPacket", UserService.username, $"Packet:{BitConverter.ToString(packet ?? Encoding.ASCII.GetBytes("null"))};NodeId:{nodeId}", "", ex);
                throw ex;
            }
        }
        /// <summary>
        /// Returns true when the first three bytes match the V400, V401 or V43T echo prefix.
        /// Take(3) on a shorter list yields fewer bytes, so SequenceEqual returns false instead of
        /// throwing; an empty list gives false.
        /// </summary>
        public bool IsEchoHead(List<byte> packet)
        {
            try
            {
                bool result = false;

                if (packet.Take(3).SequenceEqual(echoHead_V400))
                {
                    result = true;
                }
                else if (packet.Take(3).SequenceEqual(echoHead_V401))
                {
                    result = true;
                }
                else if (packet.Take(3).SequenceEqual(echoHead_V43T))
                {
                    result = true;
                }
                log.Debug("IsEchoHead", UserService.username, $"Packet:{BitConverter.ToString(packet.ToArray() ?? Encoding.ASCII.GetBytes("null"))}", "Success");
                return result;
            }
            catch (Exception ex)
            {
                log.Error("IsEchoHead", UserService.username, $"Packet:{BitConverter.ToString(packet.ToArray() ?? Encoding.ASCII.GetBytes("null"))}", "", ex);
                throw ex;
            }
        }
        /// <summary>
        /// Runs the same prefix test as IsEchoHead, against dataHead alone. Lists shorter than
        /// three bytes give false.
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
                log.Debug("IsDataHead", UserService.username, $"Packet:{BitConverter.ToString(packet.ToArray() ?? Encoding.ASCII.GetBytes("null"))}", "Success");
                return result;
            }
            catch (Exception ex)
            {
                log.Error("IsDataHead", UserService.username, $"Packet:{BitConverter.ToString(packet.ToArray() ?? Encoding.ASCII.GetBytes("null"))}", "", ex);
                throw ex;
            }
        }
        /// <summary>
        /// Reads the node id from byte 4 of a received packet, not byte 2 as in outgoing packets.
        /// The success entry is logged before the read, so it appears even when a list of fewer
        /// than five bytes then throws ArgumentOutOfRangeException, which is logged and rethrown.
        /// </summary>
        public byte GetNodeID(List<byte> packet)
        {
            try
            {
                log.Debug("GetNodeID", UserService.username, $"Packet:{BitConverter.ToString(packet.ToArray() ?? Encoding.ASCII.GetBytes("null"))}", "Success");
                return packet[4];
            }
            catch (Exception ex)
            {
                log.Error("GetNodeID", UserService.username, $"Packet:{BitConverter.ToString(packet.ToArray() ?? Encoding.ASCII.GetBytes("null"))}", "", ex);
                throw ex;
            }
        }
        /// <summary>
        /// Returns byte 3, the position right after the three-byte prefix that IsEchoHead checks.
        /// As in GetNodeID, the Debug entry comes before the read, and a list of fewer than four
        /// bytes throws.
        /// </summary>
        public byte GetEchoCode(List<byte> packet)
        {
            try
            {
                log.Debug("GetEchoCode", UserService.username, $"Packet:{BitConverter.ToString(packet.ToArray() ?? Encoding.ASCII.GetBytes("null"))}", "Success");
                return packet[3];
            }
            catch (Exception ex)
            {
                log.Error("GetEchoCode", UserService.username, $"Packet:{BitConverter.ToString(packet.ToArray() ?? Encoding.ASCII.GetBytes("null"))}", "", ex);
                throw ex;
            }
        }
        /// <summary>
        /// Maps the button byte and port byte of an event to an EventType, using the stored buttons
        /// and the extender flag. Without an extender the port is ignored. With one, any port other
        /// than 0x11 gives Extender before the button byte is looked at.
        /// </summary>
        private EventType GetEventType(byte data, byte port)
        {
            try
            {
                EventType result = EventType.NotAssigned;
                if (hasExtender && port != 0x11) //0x11 is controller internal state change           0x01 is extender in state 01
                {
                    result = EventType.Extender;
                }
                else
                {
                    // The eight case values step by 0x20 in the upper bits. 0x00, 0x20, 0x40 and
                    // 0x60 select Button1 to Button4, and the same values plus 0x80 select
                    // Button11 to Button44. A button left NotAssigned, or any other byte value,
                    // falls back to RegularEntrance, so this switch never yields NotAssigned.
                    switch (data)
                    {
                        case 0x00:
                            result = buttons.Button1 == EventType.NotAssigned ? EventType.RegularEntrance : buttons.Button1;
                            break;
                        case 0x80:
                            result = buttons.Button11 == EventType.NotAssigned ? EventType.RegularEntrance : buttons.Button11;
                            break;
                        case 0x20:
                            result = buttons.Button2 == EventType.NotAssigned ? EventType.RegularEntrance : buttons.Button2;
                            break;
                        case 0xA0:
                            result = buttons.Button22 == EventType.NotAssigned ? EventType.RegularEntrance : buttons.Button22;
                            break;
                        case 0x40:
                            result = buttons.Button3 == EventType.NotAssigned ? EventType.RegularEntrance : buttons.Button3;
                            break;
                        case 0xC0:
                            result = buttons.Button33 == EventType.NotAssigned ? EventType.RegularEntrance : buttons.Button33;
                            break;
                        case 0x60:
                            result = buttons.Button4 == EventType.NotAssigned ? EventType.RegularEntrance : buttons.Button4;
                            break;
                        case 0xE0:
                            result = buttons.Button44 == EventType.NotAssigned ? EventType.RegularEntrance : buttons.Button44;
                            break;
                        default:
                            result = EventType.RegularEntrance;
                            break;
                    }
                    // With hasExtender true this is reached only for port 0x11 events. The four
                    // entrance types become their exit counterparts, and every other type is kept.
                    // For example, data 0xA0 with Button22 NotAssigned gives RegularEntrance,
                    // which becomes RegularExit here.
                    if (hasExtender)
                    {
                        switch (result)
                        {
                            case EventType.RegularEntrance:
                                result = EventType.RegularExit;
                                break;
                            case EventType.PauseEntrance:
                                result = EventType.PauseExit;
                                break;
                            case EventType.OfficialEntrance:
                                result = EventType.OfficialExit;
                                break;
                            case EventType.PrivateEntrance:
                                result = EventType.PrivateExit;
                                break;
                        }
                    }
                }

                log.Debug("GetEventType", UserService.username, $"Event type:{result};Data:{data};Port:{port}", "Success");
                return result;
            }
            catch (Exception ex)
            {
                log.Error("GetEventType", UserService.username, $"Data:{data};Port:{port}", "", ex);
                throw ex;
            }
        }
        /// <summary>
        /// Converts the authentication choice passed to WriteCard into the byte placed in its
        /// payload. Pin and CardOrPin both give 0x88, and PinFingerprint and CardOrPinFingerprint
        /// both give 0x98. Any value not listed falls back to 0x48, the same byte as Card.
        /// </summary>
        private byte GetAuthenticationByte(AuthenticationByte authentication)
        {
            switch (authentication)
            {
                case AuthenticationByte.Card:
                    return 0x48;
                case AuthenticationByte.Pin:
                    return 0x88;
                case AuthenticationByte.Fingerprint:
                    return 0x50;
                case AuthenticationByte.CardOrPin:
                    return 0x88;
                case AuthenticationByte.CardAndPin:
                    return 0xC8;
                case AuthenticationByte.CardFingerprint:
                    return 0x58;
                case AuthenticationByte.PinFingerprint:
                    return 0x98;
                case AuthenticationByte.CardOrPinFingerprint:
                    return 0x98;
                case AuthenticationByte.CardAndPinFingerprint:
                    return 0xD8;
                default:
                    return 0x48;
            }
        }
    }
}
