/*
 * Builds outgoing command frames for a controller that stores users and cards and records user
 * events, and interprets the byte lists the controller sends back, logging each step with the
 * static UserService.username. Each command builder takes a head array, appends a payload and
 * passes the result to CreateStandardDataPacket. That method writes the node id at index 2 and
 * returns whatever ControllerCommon.AddXORandSUM gives back. On receipt a caller can classify a
 * packet with IsEchoHead or IsDataHead, read its node with GetNodeID or its echo code with
 * GetEchoCode, and turn a data packet into a ParsedEventViewModel with ParseEvent. Event types
 * depend on the buttons instance and the hasExtender flag; both are set in the constructor and can
 * be changed later through the setters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using WorkingHours.ViewModels;
using WorkingHours.Services;

namespace WorkingHours.Controllers
{
    /// <summary>
    /// Nearly every public method wraps its work in try/catch. On failure it logs the arguments,
    /// with the PIN masked as ***, and rethrows, so callers still see the exception.
    /// </summary>
    public class ControllerAR727HV3 : IController
    {
        /// <summary>
        /// A single named logger serves every method. Each entry carries the method name,
        /// UserService.username, the arguments and an outcome string.
        /// </summary>
        private readonly LoggerService log = new LoggerService(log4net.LogManager.GetLogger("ControllerAR727HV3"));

        // Class variables
        private readonly byte head = 0x7E;
        /// <summary>
        /// Holds the same three bytes as echoHead_7V6. It is only read through the EchoHead
        /// property; IsEchoHead compares against the versioned arrays further down.
        /// </summary>
        private readonly byte[] echoHead = new byte[] { 0x7E, 0x0A, 0x00 };
        private readonly byte echoData = 0x03;
        /// <summary>
        /// IsEchoHead compares byte 3 of an incoming packet with this value, and GetEchoCode
        /// returns that same byte.
        /// </summary>
        private readonly byte echoACK = 0x04;
        private readonly byte echoNACK = 0x05;
        private readonly byte functionPowerON = 0x18;
        private readonly byte alarmEvent = 0x11;
        /// <summary>
        /// Position of the node id in every outgoing frame. CreateStandardDataPacket writes the
        /// node id there and also passes this index to AddXORandSUM.
        /// </summary>
        private readonly int nodeIdIndex = 2;
        /// <summary>
        /// When true, GetEventType reports events with a nonzero port byte as Extender and turns
        /// entrance types from port 0x00 into the matching exit types.
        /// </summary>
        private bool hasExtender;
        /// <summary>
        /// Maps the eight button codes read in GetEventType to event types. The constructor keeps
        /// the caller's reference, so changes the caller later makes to that object are seen here
        /// too.
        /// </summary>
        private ButtonsViewModel buttons;

        // Properties
        public byte Head { get { return head; } }
        /// <summary>
        /// These getters return the field arrays themselves, not copies, so a caller that writes
        /// into EchoHead changes the field.
        /// </summary>
        public byte[] EchoHead { get { return echoHead; } }
        public byte EchoData { get { return echoData; } }
        public byte EchoACK { get { return echoACK; } }
        public byte EchoNACK { get { return echoNACK; } }
        public byte FunctionPowerON { get { return functionPowerON; } }
        /// <summary>
        /// Write-only. The new value applies to every later ParseEvent call, because GetEventType
        /// reads the field each time.
        /// </summary>
        public bool HasExtender { set { hasExtender = value; } }
        public byte AlarmEvent { get { return alarmEvent; } }
        public ButtonsViewModel Buttons
        {
            // Copies the eight fields into the existing buttons object instead of replacing the
            // reference, so anyone holding the constructor's instance also sees the new mapping. A
            // null value throws NullReferenceException.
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

        // Echo head
        public readonly byte[] maxUsers = new byte[] { 0x3E, 0x80 };
        /// <summary>
        /// IsEchoHead accepts a packet whose first three bytes equal one of these six arrays. It
        /// also accepts any packet whose byte 3 equals echoACK.
        /// </summary>
        public readonly byte[] echoHead_6V6 = new byte[] { 0x7E, 0x05, 0x00 };
        public readonly byte[] echoHead_7V6 = new byte[] { 0x7E, 0x0A, 0x00 };
        public readonly byte[] echoHead_7V2 = new byte[] { 0x7E, 0x05, 0xE4 };
        public readonly byte[] echoHead_7V1 = new byte[] { 0x7E, 0xCD, 0x15 };
        public readonly byte[] echoHead_6V8 = new byte[] { 0x7E, 0x04, 0x01 };
        public readonly byte[] echoHead_Unknown = new byte[] { 0x7E, 0x06, 0x00 };

        // Data head
        public readonly byte[] dataHead = new byte[] { 0x7E, 0x1D, 0x00 };
        /// <summary>
        /// WriteEventOnDisplay appends 33 text bytes to this five-byte head. Concat copies it
        /// first, so the field is never modified by framing.
        /// </summary>
        public readonly byte[] WriteEventOnDisplayHead = new byte[] { 0x7E, 0x26, 0x01, 0x27, 0x20 };
        /// <summary>
        /// These three command arrays are passed to CreateStandardDataPacket directly, not copied.
        /// Byte 2 of each field is therefore overwritten in place on every call and holds the node
        /// id of the most recent call.
        /// </summary>
        private readonly byte[] getOldestEvent = new byte[] { 0x7E, 0x04, 0x01, 0x25 };
        private readonly byte[] removeOldestEvent = new byte[] { 0x7E, 0x04, 0x01, 0x37 };
        private readonly byte[] removeAllEvents = new byte[] { 0x7E, 0x04, 0x01, 0x2D };
        private readonly byte[] getStatus = new byte[] { 0x7E, 0x04, 0x01, 0x18, 0xE6, 0xFF };
        /// <summary>
        /// SetRTC appends seven time bytes to a Concat copy of this four-byte head, so the field
        /// itself keeps its bytes.
        /// </summary>
        private readonly byte[] setRTCHead = new byte[] { 0x7E, 0x0B, 0x01, 0x23 };
        private readonly byte[] getRTC = new byte[] { 0x7E, 0x04, 0x01, 0x24, 0xFF, 0x00 };
        private readonly byte[] setParametars = new byte[] { 0x7E, 0x38, 0x01, 0x20, 0x00, 0x01, 0x01, 0x02, 0x00, 0x01, 0xE2, 0x40, 0x00, 0x00, 0x00, 0x00,
                                                  0x00, 0x00, 0x00, 0x00, 0x04, 0xD2, 0x00, 0x00, 0x00, 0x00, 0x01, 0x04, 0x00, 0x64, 0x02, 0xBC,
                                                  0x02, 0xBC, 0x05, 0xDC, 0x10, 0x11, 0x01, 0x11, 0x0F, 0x0F, 0x00, 0x08, 0x00, 0x01, 0x01, 0x41,
                                                  0x18, 0x19, 0x05, 0x00, 0x00, 0x00, 0x03, 0x03, 0x4C, 0x09, 0x00 };

        // Card/User head
        private readonly byte[] writeCardHead = new byte[] { 0x7E, 0x0E, 0x01, 0x83 };
        private readonly byte[] removeCardHead = new byte[] { 0x7E, 0x08, 0x01, 0x85 };
        /// <summary>
        /// RemoveAllCard appends a fixed four-byte payload to a copy of this head, so the field is
        /// left unchanged.
        /// </summary>
        private readonly byte[] removeAllCardHead = new byte[] { 0x7E, 0x08, 0x01, 0x85 };

        // Constructor
        public ControllerAR727HV3(ButtonsViewModel buttons, bool hasExtender)
        {    
            // Stores the reference, not a copy, so the caller and this controller share one
            // ButtonsViewModel.
            this.buttons = buttons;
            this.hasExtender = hasExtender;

            // If buttons is null, the ToString call here throws NullReferenceException and the
            // constructor never completes.
            log.Info(nameof(ControllerAR727HV3), UserService.username, $"Buttons:{buttons.ToString()};Has extender:{hasExtender}", "Success");
        }

        // Common
        public byte[] GetOldestEvent(byte nodeId, ControllerDataPacketType type)
        {
            try
            {
                byte[] result;

                // Standard, Extended and any other value all produce the same frame here: the
                // command bytes with the node id at index 2, passed through AddXORandSUM.
                switch (type)
                {
                    case ControllerDataPacketType.Standard:
                        // Passes the shared field itself, so getOldestEvent's byte 2 now holds
                        // this nodeId.
                        result = CreateStandardDataPacket(getOldestEvent, nodeId);
                        break;
                    case ControllerDataPacketType.Extended:
                        result = CreateStandardDataPacket(getOldestEvent, nodeId);
                        break;
                    default:
                        result = CreateStandardDataPacket(getOldestEvent, nodeId);
                        break;
                }

                log.Debug(nameof(GetOldestEvent), UserService.username, $"NodeId:{nodeId};Type:{type}", "Success");
                return result;
            }
            catch (Exception err)
            {
                // Logs the node and packet type, then rethrows to the caller. The same pattern is
                // used by every method below.
                log.Error(nameof(GetOldestEvent), UserService.username, $"NodeId:{nodeId};Type:{type}", "", err);
                throw err;
            }
        }
        public byte[] RemoveOldestEvent(byte nodeId, ControllerDataPacketType type)
        {
            try
            {
                byte[] result;

                switch (type)
                {
                    case ControllerDataPacketType.Standard:
                        // Follows the same pattern as GetOldestEvent. removeOldestEvent's byte 2
                        // is overwritten in place with the node id.
                        result = CreateStandardDataPacket(removeOldestEvent, nodeId);
                        break;
                    case ControllerDataPacketType.Extended:
                        result = CreateStandardDataPacket(removeOldestEvent, nodeId);
                        break;
                    default:
                        result = CreateStandardDataPacket(removeOldestEvent, nodeId);
                        break;
                }

                log.Debug(nameof(RemoveOldestEvent), UserService.username, $"NodeId:{nodeId};Type:{type}", "Success");
                return result;
            }
            catch (Exception err)
            {
                log.Error(nameof(RemoveOldestEvent), UserService.username, $"NodeId:{nodeId};Type:{type}", "", err);
                throw err;
            }
        }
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
                 
                // Logs the full framed bytes in hex at Info level. The two methods above log at
                // Debug level without the value.
                log.Info(nameof(RemoveAllEvents), UserService.username, $"NodeId:{nodeId};Type:{type};Value:{BitConverter.ToString(result ?? Encoding.ASCII.GetBytes("null"))}", "Success");
                return result;
            }
            catch(Exception err)
            {
                log.Error(nameof(RemoveAllEvents), UserService.username, $"NodeId:{nodeId};Type:{type}", "", err);
                throw err;
            }
        }
        public byte[] SetParametars(byte nodeId, ControllerDataPacketType type)
        {
            log.Info(nameof(SetParametars), UserService.username, null, "Success");
            return new byte[] { };
        }
        public byte[] SetRTC(byte nodeId, ControllerDataPacketType type)
        {
            try
            {
                // Host local time, read once so that all seven fields come from the same instant.
                DateTime time = DateTime.Now;
                // GetBytes(int)[0] is the low byte on a little-endian host, and every value here
                // is below 256, so the plain binary number is sent; 45 seconds becomes 0x2D.
                // DayOfWeek counts Sunday as 0, so adding 1 sends 1 for Sunday through 7 for
                // Saturday. Year % 100 keeps only the last two decimal digits.
                byte[] timeToSet = new byte[] { BitConverter.GetBytes(time.Second)[0],
                                                BitConverter.GetBytes(time.Minute)[0],
                                                BitConverter.GetBytes(time.Hour)[0],
                                                BitConverter.GetBytes((int)time.DayOfWeek + 1)[0],
                                                BitConverter.GetBytes(time.Day)[0],
                                                BitConverter.GetBytes(time.Month)[0],
                                                BitConverter.GetBytes(time.Year % 100)[0]};
                byte[] result;

                switch (type)
                {
                    case ControllerDataPacketType.Standard:
                        // Concat builds a new 11-byte array, so setRTCHead keeps its bytes and
                        // only the copy receives the node id.
                        result = CreateStandardDataPacket(setRTCHead.Concat(timeToSet).ToArray(), nodeId);
                        break;
                    case ControllerDataPacketType.Extended:
                        result = CreateStandardDataPacket(setRTCHead.Concat(timeToSet).ToArray(), nodeId);
                        break;
                    default:
                        result = CreateStandardDataPacket(setRTCHead.Concat(timeToSet).ToArray(), nodeId);
                        break;
                }

                log.Info(nameof(SetRTC), UserService.username, $"NodeId:{nodeId};Type:{type};Value:{BitConverter.ToString(result ?? Encoding.ASCII.GetBytes("null"))}", "Success");
                return result;
            }
            catch (Exception err)
            {
                log.Error(nameof(SetRTC), UserService.username, $"NodeId:{nodeId};Type:{type}", "", err);
                throw err;
            }
        }

        // Card/User
        public byte[] WriteCard(byte[] user, byte[] card1part, byte[] card2part, byte[] pin, AuthenticationByte authentication, byte nodeId, ControllerDataPacketType type)
        {
            try
            {
                // Builds a 10-byte record. Each two-byte argument is written in reverse order, so
                // user {0x02, 0x01} goes out as 0x01, 0x02. Then come the value from
                // GetAuthenticationByte and a trailing 0x00. Each array needs at least two
                // elements, or an IndexOutOfRangeException is logged and rethrown.
                byte[] card = new byte[] {  user[1], user[0], card1part[1], card1part[0], card2part[1], card2part[0],
                                            pin[1], pin[0], GetAuthenticationByte(authentication), 0x00 };
                byte[] result;

                switch (type)
                {
                    case ControllerDataPacketType.Standard:
                        result = CreateStandardDataPacket(writeCardHead.Concat(card).ToArray(), nodeId);
                        break;
                    case ControllerDataPacketType.Extended:
                        result = CreateStandardDataPacket(writeCardHead.Concat(card).ToArray(), nodeId);
                        break;
                    default:
                        result = CreateStandardDataPacket(writeCardHead.Concat(card).ToArray(), nodeId);
                        break;
                }

                // The PIN is only ever logged as ***. The user and card parts are logged as hex,
                // and a null array is shown as the bytes of "null".
                log.Info(nameof(WriteCard), UserService.username, $"User:{BitConverter.ToString(user ?? Encoding.ASCII.GetBytes("null"))};Card1Part:{BitConverter.ToString(card1part ?? Encoding.ASCII.GetBytes("null"))};Card2Part:{BitConverter.ToString(card2part ?? Encoding.ASCII.GetBytes("null"))};Pin:***;Authentication:{authentication};NodeId:{nodeId};Type:{type}", "Success");
                return result;
            }
            catch (Exception err)
            {
                log.Error(nameof(WriteCard), UserService.username, $"User:{BitConverter.ToString(user ?? Encoding.ASCII.GetBytes("null"))};Card1Part:{BitConverter.ToString(card1part ?? Encoding.ASCII.GetBytes("null"))};Card2Part:{BitConverter.ToString(card2part ?? Encoding.ASCII.GetBytes("null"))};Pin:***;Authentication:{authentication};NodeId:{nodeId};Type:{type}", "", err);
                throw err;
            }
        }
        public byte[] RemoveCard(byte[] user, byte nodeId, ControllerDataPacketType type)
        {
            try
            {
                // Uses the same 10-byte layout as WriteCard, with both card parts and the PIN
                // zeroed. Index 8, the authentication slot, holds 0x01, which is the value
                // GetAuthenticationByte returns for Card.
                byte[] card = new byte[] { user[1], user[0], 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x01, 0x00 };
                byte[] result;

                switch (type)
                {
                    case ControllerDataPacketType.Standard:
                        // Uses writeCardHead, the same head WriteCard uses, so the controller
                        // receives this user written with the zeroed fields above.
                        result = CreateStandardDataPacket(writeCardHead.Concat(card).ToArray(), nodeId);
                        break;
                    case ControllerDataPacketType.Extended:
                        result = CreateStandardDataPacket(writeCardHead.Concat(card).ToArray(), nodeId);
                        break;
                    default:
                        result = CreateStandardDataPacket(writeCardHead.Concat(card).ToArray(), nodeId);
                        break;
                }

                log.Info(nameof(RemoveCard), UserService.username, $"User:{BitConverter.ToString(user ?? Encoding.ASCII.GetBytes("null"))};NodeId:{nodeId};Type:{type};Value:{BitConverter.ToString(result ?? Encoding.ASCII.GetBytes("null"))}", "Success");
                return result;
            }
            catch (Exception err)
            {
                log.Error(nameof(RemoveCard), UserService.username, $"User:{BitConverter.ToString(user ?? Encoding.ASCII.GetBytes("null"))};NodeId:{nodeId};Type:{type}", "", err);
                throw err;
            }
        }
        public byte[] RemoveAllCard(byte nodeId, ControllerDataPacketType type)
        {
            try
            {
                // A fixed four-byte payload placed after removeAllCardHead. The nodeId argument
                // only affects the framing.
                byte[] data = new byte[] { 0x00, 0x01, 0x00, 0x01 };
                byte[] result;

                switch (type)
                {
                    case ControllerDataPacketType.Standard:
                        result = CreateStandardDataPacket(removeAllCardHead.Concat(data).ToArray(), nodeId);
                        break;
                    case ControllerDataPacketType.Extended:
                        result = CreateStandardDataPacket(removeAllCardHead.Concat(data).ToArray(), nodeId);
                        break;
                    default:
                        result = CreateStandardDataPacket(removeAllCardHead.Concat(data).ToArray(), nodeId);
                        break;
                }

                log.Info(nameof(RemoveAllCard), UserService.username, $"Value:" + BitConverter.ToString(result ?? Encoding.ASCII.GetBytes("null")), "Success");
                return result;
            }
            catch (Exception err)
            {
                log.Error(nameof(RemoveAllCard), UserService.username, $"NodeId:{nodeId};Type:{type}", "", err);
                throw err;
            }
        }

        // Write on controller display
        public byte[] WriteEventOnDisplay(byte nodeId, ControllerDataPacketType type, ParsedEventViewModel Event)
        {
            try
            {
                // Collects exactly 33 text bytes: 17 for the employee and 16 for the event type.
                // Each field is padded with spaces (0x20) or cut to its length.
                List<byte> eventToWrite = new List<byte>();

                // A leading space is added before the result of ConvertToASCII, and
                // Encoding.Default depends on the runtime and host. For an employee "AB", " AB" is
                // 3 bytes and 14 spaces fill the rest of the 17-byte field; a longer name is cut
                // after byte 17.
                byte[] user = Encoding.Default.GetBytes(" " + ControllerCommon.ConvertToASCII(Event.Employee));
                int userCount = user.Count();

                for (int i = 0; i < 17; i++)
                {
                    eventToWrite.Add(i < userCount ? user[i] : (byte)0x20);
                }

                // The controller text for the event type is handled the same way in a 16-byte
                // field. A string of exactly 16 bytes gets no padding.
                byte[] eventType = Encoding.Default.GetBytes(ValueConverters.EventTypeToStringConverter.ConvertForController(Event.Type));
                int eventTypeCount = eventType.Count();

                for (int i = 0; i < 16; i++)
                {
                    eventToWrite.Add(i < eventTypeCount ? eventType[i] : (byte)0x20);
                }

                byte[] result;

                switch (type)
                {
                    case ControllerDataPacketType.Standard:
                        // Concat copies the head, so WriteEventOnDisplayHead stays unchanged and
                        // only the copy receives the node id at byte 2.
                        result = CreateStandardDataPacket(WriteEventOnDisplayHead.Concat(eventToWrite).ToArray(), nodeId);
                        break;
                    case ControllerDataPacketType.Extended:
                        result = CreateStandardDataPacket(WriteEventOnDisplayHead.Concat(eventToWrite).ToArray(), nodeId);
                        break;
                    default:
                        result = CreateStandardDataPacket(WriteEventOnDisplayHead.Concat(eventToWrite).ToArray(), nodeId);
                        break;
                }

                log.Info(nameof(WriteEventOnDisplay), UserService.username, $"NodeId:{nodeId};Type:{type};Event:{Event.ToString()};Value:{BitConverter.ToString(result ?? Encoding.ASCII.GetBytes("null"))}", "Success");
                return result;
            }
            catch (Exception err)
            {
                log.Error(nameof(WriteEventOnDisplay), UserService.username, $"NodeId:{nodeId};Type:{type};Event:{Event.ToString()}", "", err);
                throw err;
            }
        }

        // Data parsers
        public ParsedEventViewModel ParseEvent(List<byte> data, ControllerDataPacketType type)
        {
            try
            {
                ParsedEventViewModel result;

                // All three cases decode identically from fixed offsets. The list must hold at
                // least 25 bytes, because index 24 is read; otherwise an
                // ArgumentOutOfRangeException is logged and rethrown.
                switch (type)
                {
                    // User and both card parts are stored high byte first, and the pair is
                    // reversed before BitConverter.ToUInt16. On a little-endian host,
                    // data[13]=0x01 and data[14]=0x02 give User 0x0102 = 258. Byte 3 picks the
                    // authentication type; any value other than the five listed gives Invalid.
                    case ControllerDataPacketType.Standard:
                        // Created takes second, minute and hour from indices 5 to 7, and day,
                        // month and year from 9 to 11, adding 2000 to the year; index 8 is not
                        // read. Impossible values make the DateTime constructor throw. Type comes
                        // from GetEventType, using the button byte at 15 and the port byte at 18.
                        result = new ParsedEventViewModel
                        {
                            Created = new DateTime(2000 + data[11], data[10], data[9], data[7], data[6], data[5]),
                            User = BitConverter.ToUInt16(new byte[] { data[14], data[13] }, 0),
                            Card1Part = BitConverter.ToUInt16(new byte[] { data[20], data[19] }, 0),
                            Card2Part = BitConverter.ToUInt16(new byte[] { data[24], data[23] }, 0),
                            Authentication = (data[3] == 0x0B) ? AuthenticationType.Card :
                                                (data[3] == 0x1C) ? AuthenticationType.Pin :
                                                (data[3] == 0x0A) ? AuthenticationType.CardWithPin :
                                                (data[3] == 0x27) ? AuthenticationType.Fingerprint :
                                                (data[3] == 0x6C) ? AuthenticationType.Face : AuthenticationType.Invalid,
                            Type = GetEventType(data[15], data[18])
                        };
                        break;
                    case ControllerDataPacketType.Extended:
                        result = new ParsedEventViewModel
                        {
                            Created = new DateTime(2000 + data[11], data[10], data[9], data[7], data[6], data[5]),
                            User = BitConverter.ToUInt16(new byte[] { data[14], data[13] }, 0),
                            Card1Part = BitConverter.ToUInt16(new byte[] { data[20], data[19] }, 0),
                            Card2Part = BitConverter.ToUInt16(new byte[] { data[24], data[23] }, 0),
                            Authentication = (data[3] == 0x0B) ? AuthenticationType.Card :
                                                (data[3] == 0x1C) ? AuthenticationType.Pin :
                                                (data[3] == 0x0A) ? AuthenticationType.CardWithPin :
                                                (data[3] == 0x27) ? AuthenticationType.Fingerprint :
                                                (data[3] == 0x6C) ? AuthenticationType.Face : AuthenticationType.Invalid,
                            Type = GetEventType(data[15], data[18])
                        };
                        break;
                    default:
                        result = new ParsedEventViewModel
                        {
                            Created = new DateTime(2000 + data[11], data[10], data[9], data[7], data[6], data[5]),
                            User = BitConverter.ToUInt16(new byte[] { data[14], data[13] }, 0),
                            Card1Part = BitConverter.ToUInt16(new byte[] { data[20], data[19] }, 0),
                            Card2Part = BitConverter.ToUInt16(new byte[] { data[24], data[23] }, 0),
                            Authentication = (data[3] == 0x0B) ? AuthenticationType.Card :
                                                (data[3] == 0x1C) ? AuthenticationType.Pin :
                                                (data[3] == 0x0A) ? AuthenticationType.CardWithPin :
                                                (data[3] == 0x27) ? AuthenticationType.Fingerprint :
                                                (data[3] == 0x6C) ? AuthenticationType.Face : AuthenticationType.Invalid,
                            Type = GetEventType(data[15], data[18])
                        };
                        break;
                }

                // Every parsed event is logged at Info level, with the raw bytes in hex and the
                // resulting model.
                log.Info(nameof(ParseEvent), UserService.username, $"Data:{BitConverter.ToString(data.ToArray() ?? Encoding.ASCII.GetBytes("null"))};Type:{type};Model:{result.ToString()}", "Success");
                return result;
            }
            catch (Exception err)
            {
                log.Error(nameof(ParseEvent), UserService.username, $"Data:{BitConverter.ToString(data.ToArray() ?? Encoding.ASCII.GetBytes("null"))};Type:{type}", "", err);
                throw err;
            }
        }

        // Packet managment
        private byte[] CreateStandardDataPacket(byte[] packet, byte nodeId)
        {
            try
            {
                // Writes into the array it is given. A field passed directly, as in
                // GetOldestEvent, is changed, while Concat results are fresh copies. The array
                // needs at least three elements.
                packet[nodeIdIndex] = nodeId;
                // The node id index is handed on as well. The array returned here is what every
                // command builder in this class returns.
                return ControllerCommon.AddXORandSUM(packet, nodeIdIndex);
            }
            catch (Exception err)
            {
                log.Error(nameof(CreateStandardDataPacket), UserService.username, $"Packet:{BitConverter.ToString(packet ?? Encoding.ASCII.GetBytes("null"))};NodeId:{nodeId}", "", err);
                throw err;
            }
        }
        public bool IsEchoHead(List<byte> packet)
        {
            try
            {
                bool result = false;

                // Checked first and on byte 3 alone, so any packet with echoACK there counts as an
                // echo whatever its head. Reading index 3 also means a list shorter than four
                // bytes throws, and the error is logged and rethrown.
                if (packet[3] == echoACK)
                {
                    result = true;
                }
                else if (packet.Take(3).SequenceEqual(echoHead_6V6))
                {
                    // Otherwise the first three bytes must equal one of the six versioned heads.
                    // Every branch only sets true, so the order of these checks does not change
                    // the result.
                    result = true;
                }
                else if (packet.Take(3).SequenceEqual(echoHead_7V6))
                {
                    result = true;
                }
                else if (packet.Take(3).SequenceEqual(echoHead_6V8))
                {
                    result = true;
                }
                else if (packet.Take(3).SequenceEqual(echoHead_7V2))
                {
                    result = true;
                }
                else if (packet.Take(3).SequenceEqual(echoHead_7V1))
                {
                    result = true;
                }
                else if (packet.Take(3).SequenceEqual(echoHead_Unknown))
                {
                    result = true;
                }

                log.Debug(nameof(IsEchoHead), UserService.username, "Packet:" + BitConverter.ToString(packet.ToArray() ?? Encoding.ASCII.GetBytes("null")), "Success");
                return result;
            }
            catch (Exception err)
            {
                log.Error(nameof(IsEchoHead), UserService.username, "Packet:" + BitConverter.ToString(packet.ToArray() ?? Encoding.ASCII.GetBytes("null")), "", err);
                throw err;
            }
        }
        public bool IsDataHead(List<byte> packet)
        {
            try
            {
                bool result = false;

                // Take(3) on a shorter list yields fewer items and SequenceEqual then returns
                // false. Short packets therefore give false here instead of throwing.
                if (packet.Take(3).SequenceEqual(dataHead))
                {
                    result = true;
                }

                log.Debug(nameof(IsDataHead), UserService.username, "Packet:" + BitConverter.ToString(packet.ToArray() ?? Encoding.ASCII.GetBytes("null")), "Success");
                return result;
            }
            catch (Exception err)
            {
                log.Error(nameof(IsDataHead), UserService.username, "Packet:" + BitConverter.ToString(packet.ToArray() ?? Encoding.ASCII.GetBytes("null")), "", err);
                throw err;
            }
        }

        public byte GetNodeID(List<byte> packet)
        {
            try
            {
                // Echo packets carry the node id at index 4; anything IsEchoHead rejects is read
                // at index 12, whether or not it has the data head. The list then needs at least
                // 13 bytes.
                if (IsEchoHead(packet))
                {
                    log.Debug(nameof(GetNodeID), UserService.username, "Packet:" + BitConverter.ToString(packet.ToArray() ?? Encoding.ASCII.GetBytes("null")), "Success: Echo head");
                    return packet[4];
                }
                else
                {
                    log.Debug(nameof(GetNodeID), UserService.username, "Packet:" + BitConverter.ToString(packet.ToArray() ?? Encoding.ASCII.GetBytes("null")), "Success: Not echo head");
                    return packet[12];
                }
            }
            catch (Exception err)
            {
                log.Error(nameof(GetNodeID), UserService.username, "Packet:" + BitConverter.ToString(packet.ToArray() ?? Encoding.ASCII.GetBytes("null")), "", err);
                throw err;
            }
        }
        public byte GetEchoCode(List<byte> packet)
        {
            try
            {
                log.Debug(nameof(GetEchoCode), UserService.username, "Packet:" + BitConverter.ToString(packet.ToArray() ?? Encoding.ASCII.GetBytes("null")), "Success");
                // Returns byte 3, the same position IsEchoHead compares with echoACK.
                return packet[3];
            }
            catch (Exception err)
            {
                log.Error(nameof(GetEchoCode), UserService.username, "Packet:" + BitConverter.ToString(packet.ToArray() ?? Encoding.ASCII.GetBytes("null")), "", err);
                throw err;
            }
        }

        // Helpers
        private EventType GetEventType(byte data, byte port)
        {
            try
            {
                EventType result = EventType.NotAssigned;

                // The port byte is only looked at when an extender is configured. Without one the
                // port is ignored and the button byte alone decides the type.
                if (hasExtender && port != 0x00)
                {
                    result = EventType.Extender;
                }
                else
                {
                    // Each of the eight known codes selects one field of buttons; for example,
                    // data 0xA0 reads Button22. A field set to NotAssigned and any unknown code
                    // both give RegularEntrance.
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

                    // This point is reached with hasExtender true only when the port is 0x00, so
                    // these events become exits. The four entrance types map to their exit types
                    // and every other type passes through; for example, data 0x20 with Button2 =
                    // PauseEntrance yields PauseExit.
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

                log.Debug(nameof(GetEventType), UserService.username, $"Event type:{result};Data:{data};Port:{port}", "Success");
                return result;
            }
            catch (Exception err)
            {
                log.Error(nameof(GetEventType), UserService.username, $"Data:{data};Port:{port}", "", err);
                throw err;
            }
        }
        private byte GetAuthenticationByte(AuthenticationByte authentication)
        {
            // Reduces the AuthenticationByte values to 0x01, 0x02 or 0x03, which WriteCard stores
            // at index 8 of the card record. Fingerprint variants map like the option without
            // fingerprint; for example, CardAndPinFingerprint gives 0x03 like CardAndPin. Unlisted
            // values fall back to 0x01, the same as Card.
            switch (authentication)
            {
                case AuthenticationByte.Card:
                    return 0x01;
                case AuthenticationByte.Fingerprint:
                    return 0x01;
                case AuthenticationByte.CardFingerprint:
                    return 0x01;
                case AuthenticationByte.Pin:
                    return 0x02;
                case AuthenticationByte.PinFingerprint:
                    return 0x02;
                case AuthenticationByte.CardOrPin:
                    return 0x02;
                case AuthenticationByte.CardOrPinFingerprint:
                    return 0x02;
                case AuthenticationByte.CardAndPin:
                    return 0x03;
                case AuthenticationByte.CardAndPinFingerprint:
                    return 0x03;
                default:
                    return 0x01;
            }
        }
    }
}
