/*
 * Builds command packets for an access-control unit and interprets the packets it sends back. Each
 * command method takes a fixed byte template held in a field, adds a body where one is needed
 * (clock, card data, display text), and passes the result to CreateStandardDataPacket. That method
 * writes the node id at index 2 and returns what ControllerCommon.AddXORandSUM produces. Incoming
 * bytes are sorted by their first three bytes with IsEchoHead and IsDataHead. ParseEvent turns an
 * event packet into a ParsedEventViewModel, and GetEventType uses the button mapping and extender
 * flag, which are set in the constructor or through the setters. Most methods log their inputs and
 * result, and rethrow any exception after logging it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace WorkingHours.Controllers
{
    /// <summary>
    /// State shared between calls: the buttons object and hasExtender decide how events are
    /// classified, and several template arrays are written in place each time a packet is built
    /// from them.
    /// </summary>
    public class ControllerAR837EF : IController
    {
        //LogService
        readonly Services.LoggerService log = new Services.LoggerService(log4net.LogManager.GetLogger("ControllerAR837EF"));

        //HEAD
        readonly byte head = 0x7E;

        /// <summary>
        /// 0x7E is also the first byte of every template array in this class.
        /// </summary>
        public byte Head { get { return head; } }

        //Echo HEAD
        readonly byte[] echoHead = new byte[] { 0x7E, 0X0F, 0X00 };

        /// <summary>
        /// Holds the same three bytes as echoHead_V401. IsEchoHead does not read this property; it
        /// compares against the three version-specific arrays instead.
        /// </summary>
        public byte[] EchoHead { get { return echoHead; } }

        //Echo DATA
        readonly byte echoData = 0x03;

        /// <summary>
        /// EchoData, EchoACK and EchoNACK are exposed only through their getters; nothing else in
        /// this class reads these fields.
        /// </summary>
        public byte EchoData { get { return echoData; } }

        //Echo ACK
        readonly byte echoACK = 0x04;

        public byte EchoACK { get { return echoACK; } }

        //Echo NACK
        readonly byte echoNACK = 0x05;

        public byte EchoNACK { get { return echoNACK; } }

        //Function POWER ON
        readonly byte functionPowerON = 0x18;

        public byte FunctionPowerON { get { return functionPowerON; } }

        //Has Extender
        bool hasExtender;

        /// <summary>
        /// Write-only. GetEventType reads hasExtender on each call, so a change affects every event
        /// parsed after it.
        /// </summary>
        public bool HasExtender { set { hasExtender = value; } }

        //Alarm Event
        readonly byte alarmEvent = 0x11;

        public byte AlarmEvent { get { return alarmEvent; } }

        //Node ID Index
        readonly int nodeIdIndex = 0x02;

        //Max Users
        public readonly byte[] maxUsers = new byte[] { 0x3e, 0x80 };

        //Echo Head V400
        public readonly byte[] echoHead_V400 = new byte[] { 0x7E, 0x0D, 0x00 };

        //Echo Head V401
        public readonly byte[] echoHead_V401 = new byte[] { 0x7E, 0x0F, 0x00 };

        //Echo Head V430
        public readonly byte[] echoHead_V430 = new byte[] { 0x7E, 0x07, 0x00 };

        //Data Head
        public readonly byte[] dataHead = new byte[] { 0x7E, 0x21, 0x00 };

        //Write Event On Display Head
        public readonly byte[] WriteEventOnDisplayHead = new byte[] { 0x7E, 0x26, 0x01, 0x27, 0x20 };

        //Get Oldest Event
        readonly byte[] getOldestEvent = new byte[] { 0x7E, 0x04, 0x01, 0x25 };

        //Remove Oldest Event
        readonly byte[] removeOldestEvent = new byte[] { 0x7E, 0x04, 0x01, 0x37 };

        //Remove All Events
        readonly byte[] removeAllEvents = new byte[] { 0x7E, 0x04, 0x01, 0x2d };

        //Get Status
        readonly byte[] getStatus = new byte[] { 0x7E, 0x04, 0x01, 0x18, 0xe6, 0xff };

        //Set RTC
        readonly byte[] setRTCHead = new byte[] { 0x7E, 0x0B, 0x01, 0x23 };

        //Get RTC
        readonly byte[] getRTC = new byte[] { 0x7E, 0x04, 0x01, 0x24, 0xff, 0x00 };

        //Set Parametars
        readonly byte[] setParametars = new byte[]
        {
            //Body Head
            0x7E, 0x38, 0x01, 0x20,
            //NodeId
            0x00,
            //Unknown (1 in all examples)
            0x01,
            //Date Format
            0x01,
            //Max Numbers on PAGE (2 in all examples)
            0x02,
            //Enable Alarm
            0x00,
            //Code Page Length
            0x01,
            //Entry Exit Button
            0xe2,
            //Button Delay Lock
            0x40,
            //Button Delay Mode Default
            0x00,
            //Button Delay Mode B
            0x00,
            //Button Delay Mode C
            0x00,
            //Button Delay Mode D
            0x00,
            //Button Delay Mode E
            0x00,
            //Button Delay Mode F
            0x00,
            //Button Delay Mode G
            0x00,
            //Button Delay Mode H
            0x00,
            //Reader Delay Time in Millisecons
            0x04, 0xd2,
            //Fire Alarm Mode (cards with fire alam mode 1 are defined as duplicates or on revocation list, mode 2 is actual fire)
            0x00,
            //Temper Alarm Mode
            0x00,
            //Lock Strike Mode
            0x00, 0x00,
            //Create Log on Card
            0x01,
            //Readers Mode
            0x04,
            //Buzzer OK Time
            0x00, 0x64,
            //Buzzer Warning Time
            0x02, 0xbc,
            //Buzzer Error Time 
            0x02, 0xbc,
            //Node ID (3 in all examples)
            0x05,
            //Bi Clock Hour (10 = 08:10)
            0xdc,
            //Mcb Relay
            0x10,
            //MCB Reader
            0x11,
            //Adapt Mode
            0x01,
            //Input1 Relay
            0x11,
            //Input 2 Relay 
            0x0f, 
            //Input 3 Relay (0x0e is off)
            0x0f, 
            //Pin delay 1st byte
            0x00, 
            //Pin delay 2st byte
            0x08, 
            //RFID Mode State
            0x00, 
            //Select Unit
            0x01,
            //NACK Delay Time
            0x01,
            //Normal Allowed Card Code
            0x41, 
            //Fire Check Light Mode
            0x18,
            //Use Wiegand
            0x19,
            //NACk Fragment
            0x05,
            //Fingerprint Code Max
            0x00, 
            //Fingerprint Compare Level
            0x00, 
            //Fingerprint Enroll Mode
            0x00,
            //Fingerprint ID Mode
            0x03,
            //Fingerprint Reader TypeA
            0x03, 
            //Verify Delay
            0x4c, 
            //Verify Delay 2nd byte
            0x09, 
            //System Mode
            0x00
        };

        //Write Card Head
        readonly byte[] writeCardHead = new byte[] { 0x7e, 0x1f, 0x01, 0x84, 0x01 };

        //Remove Card Head
        readonly byte[] removeCardHead = new byte[] { 0x7e, 0x08, 0x01, 0x85 };

        //Remove All Card Head
        readonly byte[] removeAllCardHead = new byte[] { 0x7e, 0x08, 0x01, 0x85 };

        //Buttons
        ViewModels.ButtonsViewModel buttons;
        /// <summary>
        /// Copies the eight button values into the buttons object already held, rather than
        /// replacing the reference. The object given to the constructor therefore changes as well,
        /// and both it and value must be non-null or a NullReferenceException is thrown.
        /// </summary>
        public ViewModels.ButtonsViewModel Buttons { set { buttons.Button1 = value.Button1; buttons.Button11 = value.Button11; buttons.Button2 = value.Button2; buttons.Button22 = value.Button22; buttons.Button3 = value.Button3; buttons.Button33 = value.Button33; buttons.Button4 = value.Button4; buttons.Button44 = value.Button44; } }

        //Constructor
        public ControllerAR837EF(ViewModels.ButtonsViewModel buttons, bool hasExtender)
        {
            // Kept by reference, so later changes the caller makes to this object change how
            // GetEventType maps events.
            this.buttons = buttons;
            this.hasExtender = hasExtender;
            // Calls buttons.ToString(), so a null buttons argument makes the constructor throw
            // here.
            log.Info($"{nameof(ControllerAR837EF)}", Services.UserService.username, $"Buttons:{buttons.ToString()};Has extender:{hasExtender}", "Success");
        }

        /// <summary>
        /// CreateStandardDataPacket writes nodeId into the getOldestEvent field itself, so the
        /// template keeps the last node id used. Each call overwrites index 2 again before
        /// building, so a stale id never reaches the next packet.
        /// </summary>
        public byte[] GetOldestEvent(byte nodeId, Services.ControllerDataPacketType type)
        {
            try
            {
                byte[] value;
                // All three branches call CreateStandardDataPacket with the same template, so
                // Standard, Extended and any other value give identical bytes. The same holds for
                // every switch on type in this class.
                switch (type)
                {
                    case Services.ControllerDataPacketType.Standard:
                        value = CreateStandardDataPacket(getOldestEvent, nodeId);
                        break;
                    case Services.ControllerDataPacketType.Extended:
                        value = CreateStandardDataPacket(getOldestEvent, nodeId);
                        break;
                    default:
                        value = CreateStandardDataPacket(getOldestEvent, nodeId);
                        break;
                }
                log.Debug($"{nameof(GetOldestEvent)}", Services.UserService.username, $"NodeId:{nodeId};Type:{type}", "Success");
                return value;
            }
            catch (Exception ex)
            {
                log.Error($"{nameof(GetOldestEvent)}", Services.UserService.username, $"NodeId:{nodeId};Type:{type}", "", ex);
                throw ex;
            }
        }

        /// <summary>
        /// Same build as GetOldestEvent with its own template, which differs only in the fourth
        /// byte (0x37 instead of 0x25). That template is likewise updated in place with the node
        /// id.
        /// </summary>
        public byte[] RemoveOldestEvent(byte nodeId, Services.ControllerDataPacketType type)
        {
            try
            {
                byte[] value;
                switch (type)
                {
                    case Services.ControllerDataPacketType.Standard:
                        value = CreateStandardDataPacket(removeOldestEvent, nodeId);
                        break;
                    case Services.ControllerDataPacketType.Extended:
                        value = CreateStandardDataPacket(removeOldestEvent, nodeId);
                        break;
                    default:
                        value = CreateStandardDataPacket(removeOldestEvent, nodeId);
                        break;
                }
                log.Debug($"{nameof(RemoveOldestEvent)}", Services.UserService.username, $"NodeId:{nodeId};Type:{type}", "Success");
                return value;
            }
            catch (Exception ex)
            {
                log.Error($"{nameof(RemoveOldestEvent)}", Services.UserService.username, $"NodeId:{nodeId};Type:{type}", "", ex);
                throw ex;
            }
        }

        /// <summary>
        /// Same build as the two methods above. This one logs at Info level and includes the
        /// finished packet bytes, where they log at Debug without them.
        /// </summary>
        public byte[] RemoveAllEvents(byte nodeId, Services.ControllerDataPacketType type)
        {
            try
            {
                byte[] value;
                switch (type)
                {
                    case Services.ControllerDataPacketType.Standard:
                        value = CreateStandardDataPacket(removeAllEvents, nodeId);
                        break;
                    case Services.ControllerDataPacketType.Extended:
                        value = CreateStandardDataPacket(removeAllEvents, nodeId);
                        break;
                    default:
                        value = CreateStandardDataPacket(removeAllEvents, nodeId);
                        break;
                }
                log.Info($"{nameof(RemoveAllEvents)}", Services.UserService.username, $"NodeId:{nodeId};Type:{type};Value:{BitConverter.ToString(value ?? Encoding.ASCII.GetBytes("null"))}", "Success");
                return value;
            }
            catch (Exception ex)
            {
                log.Error($"{nameof(RemoveAllEvents)}", Services.UserService.username, $"NodeId:{nodeId};Type:{type}", "", ex);
                throw ex;
            }
        }

        /// <summary>
        /// Returns the configuration packet built from the setParametars template, with the node id
        /// placed into it.
        /// </summary>
        public byte[] SetParametars(byte nodeId, Services.ControllerDataPacketType type)
        {
            try
            {
                // parametars is the setParametars field itself, not a copy. The write below, and
                // the node id written at index 2 by CreateStandardDataPacket, both stay in the
                // template for later calls.
                byte[] parametars = setParametars;
                // Writes the node id into index 5, the slot the template layout lists as unknown
                // with a default of 0x01. Index 4, listed as NodeId, keeps 0x00, and index 2 is
                // set separately by CreateStandardDataPacket.
                parametars[5] = nodeId;

                byte[] value;
                switch (type)
                {
                    case Services.ControllerDataPacketType.Standard:
                        value = CreateStandardDataPacket(parametars, nodeId);
                        break;
                    case Services.ControllerDataPacketType.Extended:
                        value = CreateStandardDataPacket(parametars, nodeId);
                        break;
                    default:
                        value = CreateStandardDataPacket(parametars, nodeId);
                        break;
                }
                log.Info($"{nameof(SetParametars)}", Services.UserService.username, $"NodeId:{nodeId};Type:{type};Value:{BitConverter.ToString(value ?? Encoding.ASCII.GetBytes("null"))}", "Success");
                return value;
            }
            catch (Exception ex)
            {
                log.Error($"{nameof(SetParametars)}", Services.UserService.username, $"NodeId:{nodeId};Type:{type}", "", ex);
                throw ex;
            }
        }

        public byte[] SetRTC(byte nodeId, Services.ControllerDataPacketType type)
        {
            try
            {
                // Uses local time, so the unit's clock is set to the PC's time zone.
                DateTime now = DateTime.Now;

                // The order is second, minute, hour, weekday, day, month and two-digit year. On a
                // little-endian machine, element 0 of BitConverter.GetBytes(int) is the low byte,
                // and it holds the whole value because every field is below 100. DayOfWeek counts
                // Sunday as 0, so the +1 gives Sunday 1 through Saturday 7. For example, 14:05:09
                // gives 0x09, 0x05, 0x0E.
                byte[] date = new byte[] {
                    BitConverter.GetBytes(now.Second)[0],
                    BitConverter.GetBytes(now.Minute)[0],
                    BitConverter.GetBytes(now.Hour)[0],
                    BitConverter.GetBytes((int)now.DayOfWeek + 1)[0],
                    BitConverter.GetBytes(now.Day)[0],
                    BitConverter.GetBytes(now.Month)[0],
                    BitConverter.GetBytes(now.Year % 100)[0] };

                byte[] value;
                switch (type)
                {
                    case Services.ControllerDataPacketType.Standard:
                        // The 4 head bytes plus 7 date bytes make 11, the same number as the
                        // head's second byte 0x0B. Concat creates a new array, so setRTCHead
                        // itself is never changed by CreateStandardDataPacket.
                        value = CreateStandardDataPacket(setRTCHead.Concat(date).ToArray(), nodeId);
                        break;
                    case Services.ControllerDataPacketType.Extended:
                        value = CreateStandardDataPacket(setRTCHead.Concat(date).ToArray(), nodeId);
                        break;
                    default:
                        value = CreateStandardDataPacket(setRTCHead.Concat(date).ToArray(), nodeId);
                        break;
                }
                log.Info($"{nameof(SetRTC)}", Services.UserService.username, $"NodeId:{nodeId};Type:{type};Value:{BitConverter.ToString(value ?? Encoding.ASCII.GetBytes("null"))}", "Success");
                return value;
            }
            catch (Exception ex)
            {
                log.Error($"{nameof(SetRTC)}", Services.UserService.username, $"NodeId:{nodeId};Type:{type}", "", ex);
                throw ex;
            }
        }

        /// <summary>
        /// Each two-byte input is written with its bytes swapped. Every input array must have at
        /// least two elements; a shorter array throws IndexOutOfRangeException, which is logged and
        /// rethrown.
        /// </summary>
        public byte[] WriteCard(byte[] user, byte[] card1part, byte[] card2part, byte[] pin, Services.AuthenticationByte authentication, byte nodeId, Services.ControllerDataPacketType type)
        {
            try
            {
                // The 26-byte body puts the user number at offsets 0-1, the two card parts at 6-7
                // and 8-9, the PIN at 12-13 and the access-mode byte from GetAuthenticationByte at
                // 14. The other bytes are constants sent unchanged for every card. Example: user
                // {0x2A, 0x00} is written as 0x00, 0x2A.
                byte[] value = new byte[] { user[1], user[0], 0x00, 0x00, 0x00, 0x00, card1part[1], card1part[0], card2part[1], card2part[0], 0x00, 0x00, pin[1], pin[0], GetAuthenticationByte(authentication), 0x00, 0xff, 0xff, 0x63, 0x01, 0x01, 0x00, 0x00, 0x00, 0x00, 0x00 };
                byte[] write;
                switch (type)
                {
                    case Services.ControllerDataPacketType.Standard:
                        // The 5-byte head plus the 26-byte body make 31, the same number as the
                        // head's second byte 0x1F. Concat builds a new array, so writeCardHead is
                        // left unchanged.
                        write = CreateStandardDataPacket(writeCardHead.Concat(value).ToArray(), nodeId);
                        break;
                    case Services.ControllerDataPacketType.Extended:
                        write = CreateStandardDataPacket(writeCardHead.Concat(value).ToArray(), nodeId);
                        break;
                    default:
                        write = CreateStandardDataPacket(writeCardHead.Concat(value).ToArray(), nodeId);
                        break;
                }
                // The PIN is masked as *** in the list of inputs; the other inputs and the built
                // packet are logged as hex.
                log.Info($"{nameof(WriteCard)}", Services.UserService.username, $"User:{BitConverter.ToString(user ?? Encoding.ASCII.GetBytes("null"))};Card1Part:{BitConverter.ToString(card1part ?? Encoding.ASCII.GetBytes("null"))};Card2Part:{BitConverter.ToString(card2part ?? Encoding.ASCII.GetBytes("null"))};Pin:***;Authentication:{authentication};NodeId:{nodeId};Type:{type};Value:{BitConverter.ToString(write ?? Encoding.ASCII.GetBytes("null"))}", "Success");
                return write;
            }
            catch (Exception ex)
            {
                log.Error($"{nameof(WriteCard)}", Services.UserService.username, $"User:{BitConverter.ToString(user ?? Encoding.ASCII.GetBytes("null"))};Card1Part:{BitConverter.ToString(card1part ?? Encoding.ASCII.GetBytes("null"))};Card2Part:{BitConverter.ToString(card2part ?? Encoding.ASCII.GetBytes("null"))};Pin:***;Authentication:{authentication};NodeId:{nodeId};Type:{type}", "", ex);
                throw ex;
            }
        }

        /// <summary>
        /// Returns a delete packet for one user number.
        /// </summary>
        public byte[] RemoveCard(byte[] user, byte nodeId, Services.ControllerDataPacketType type)
        {
            try
            {
                // The swapped user number is written twice. Example: user {0x05, 0x00} gives 0x00,
                // 0x05, 0x00, 0x05. The 4 head bytes plus these 4 make 8, the same number as the
                // head's second byte 0x08.
                byte[] value = new byte[] { user[1], user[0], user[1], user[0] };
                byte[] remove;
                switch (type)
                {
                    case Services.ControllerDataPacketType.Standard:
                        remove = CreateStandardDataPacket(removeCardHead.Concat(value).ToArray(), nodeId);
                        break;
                    case Services.ControllerDataPacketType.Extended:
                        remove = CreateStandardDataPacket(removeCardHead.Concat(value).ToArray(), nodeId);
                        break;
                    default:
                        remove = CreateStandardDataPacket(removeCardHead.Concat(value).ToArray(), nodeId);
                        break;
                }
                log.Info($"{nameof(RemoveCard)}", Services.UserService.username, $"User:{BitConverter.ToString(user ?? Encoding.ASCII.GetBytes("null"))};NodeId:{nodeId};Type:{type};Value:{BitConverter.ToString(remove ?? Encoding.ASCII.GetBytes("null"))}", "Success");
                return remove;
            }
            catch (Exception ex)
            {
                log.Error($"{nameof(RemoveCard)}", Services.UserService.username, $"User:{BitConverter.ToString(user ?? Encoding.ASCII.GetBytes("null"))};NodeId:{nodeId};Type:{type}", "", ex);
                throw ex;
            }
        }

        public byte[] RemoveAllCard(byte nodeId, Services.ControllerDataPacketType type)
        {
            try
            {
                // removeAllCardHead holds the same bytes as removeCardHead, so this packet differs
                // from RemoveCard's only in these four bytes. It sends 0x0001 followed by maxUsers
                // 0x3E80 (16000), where RemoveCard sends the same user number twice.
                byte[] value = new byte[] { 0x00, 0x01, maxUsers[0], maxUsers[1] };
                byte[] removeAll;
                switch (type)
                {
                    case Services.ControllerDataPacketType.Standard:
                        removeAll = CreateStandardDataPacket(removeAllCardHead.Concat(value).ToArray(), nodeId);
                        break;
                    case Services.ControllerDataPacketType.Extended:
                        removeAll = CreateStandardDataPacket(removeAllCardHead.Concat(value).ToArray(), nodeId);
                        break;
                    default:
                        removeAll = CreateStandardDataPacket(removeAllCardHead.Concat(value).ToArray(), nodeId);
                        break;
                }
                log.Info($"{nameof(RemoveAllCard)}", Services.UserService.username, $"Value:" + BitConverter.ToString(removeAll ?? Encoding.ASCII.GetBytes("null")), "Success");
                return removeAll;
            }
            catch (Exception ex)
            {
                log.Error($"{nameof(RemoveAllCard)}", Services.UserService.username, $"NodeId:{nodeId};Type:{type}", "", ex);
                throw ex;
            }
        }

        /// <summary>
        /// Builds a display packet with two fixed-width text fields: 17 bytes for the employee and
        /// 16 for the event type. Longer text is cut off and shorter text is padded with spaces
        /// (0x20). A null Event throws NullReferenceException.
        /// </summary>
        public byte[] WriteEventOnDisplay(byte nodeId, Services.ControllerDataPacketType type, ViewModels.ParsedEventViewModel Event)
        {
            try
            {
                List<byte> eventToWrite = new List<byte>();
                // A space is put before the employee text, which ControllerCommon.ConvertToASCII
                // converts before Encoding.Default encodes it. Example: "ABC" becomes " ABC", 4
                // bytes, followed by 13 padding spaces.
                byte[] encodedemployee = Encoding.Default.GetBytes(" " + ControllerCommon.ConvertToASCII(Event.Employee));
                int length = encodedemployee.Count();
                for (int i = 0; i < 17; i++)
                {
                    eventToWrite.Add(i < length ? encodedemployee[i] : (byte)0x20);
                }

                // The text for the event type comes from
                // EventTypeToStringConverter.ConvertForController and is fitted to exactly 16
                // bytes in the same way.
                byte[] encodedeventtype = Encoding.Default.GetBytes(ValueConverters.EventTypeToStringConverter.ConvertForController(Event.Type));
                length = encodedeventtype.Count();
                for (int i = 0; i < 16; i++)
                {
                    eventToWrite.Add(i < length ? encodedeventtype[i] : (byte)0x20);
                }

                byte[] writeevent;
                switch (type)
                {
                    case Services.ControllerDataPacketType.Standard:
                        // The 5-byte head plus the 33 text bytes make 38, the same number as the
                        // head's second byte 0x26. Concat makes a new array, so the public head
                        // field is not written.
                        writeevent = CreateStandardDataPacket(WriteEventOnDisplayHead.Concat(eventToWrite).ToArray(), nodeId);
                        break;
                    case Services.ControllerDataPacketType.Extended:
                        writeevent = CreateStandardDataPacket(WriteEventOnDisplayHead.Concat(eventToWrite).ToArray(), nodeId);
                        break;
                    default:
                        writeevent = CreateStandardDataPacket(WriteEventOnDisplayHead.Concat(eventToWrite).ToArray(), nodeId);
                        break;
                }
                log.Info($"{nameof(WriteEventOnDisplay)}", Services.UserService.username, $"NodeId:{nodeId};Type:{type};Event:{Event.ToString()};Value:{BitConverter.ToString(writeevent ?? Encoding.ASCII.GetBytes("null"))}", "Success");
                return writeevent;
            }
            catch (Exception ex)
            {
                log.Error($"{nameof(WriteEventOnDisplay)}", Services.UserService.username, $"NodeId:{nodeId};Type:{type};Event:{Event.ToString()}", "", ex);
                throw ex;
            }
        }

        /// <summary>
        /// Reads an event packet by fixed offsets. The packet needs at least 25 bytes, because
        /// index 24 is read, or an ArgumentOutOfRangeException is thrown. Impossible date values,
        /// such as month 0, make the DateTime constructor throw; either exception is logged and
        /// rethrown.
        /// </summary>
        public ViewModels.ParsedEventViewModel ParseEvent(List<byte> data, Services.ControllerDataPacketType type)
        {
            try
            {
                ViewModels.ParsedEventViewModel parsedevent;
                switch (type)
                {
                    case Services.ControllerDataPacketType.Standard:
                        // Time fields are read at indexes 5, 6, 7, 9, 10 and 11, as second,
                        // minute, hour, day, month and year minus 2000. This is the same order
                        // SetRTC writes, with index 8 standing where SetRTC places the weekday.
                        // Each two-byte number is read high byte first: on a little-endian
                        // machine, data[13]=0x01 and data[14]=0x2C give user 0x012C = 300. Index 3
                        // selects the authentication type, and these codes are not the values
                        // GetAuthenticationByte writes.
                        parsedevent = new ViewModels.ParsedEventViewModel() {
                            Created = new DateTime(2000 + data[11], data[10], data[9], data[7], data[6], data[5]),
                            User = BitConverter.ToUInt16(new byte[] { data[14], data[13] }, 0),
                            Card1Part = BitConverter.ToUInt16(new byte[] { data[20], data[19] }, 0),
                            Card2Part = BitConverter.ToUInt16(new byte[] { data[24], data[23] }, 0),
                            Authentication = data[3] == 0x0B ? Services.AuthenticationType.Card : data[3] == 0x1C ? Services.AuthenticationType.Pin : data[3] == 0x0A ? Services.AuthenticationType.CardWithPin : data[3] == 0x27 ? Services.AuthenticationType.Fingerprint : data[3] == 0x6C ? Services.AuthenticationType.Face : Services.AuthenticationType.Invalid,
                            Type = GetEventType(data[15], data[12]),
                        };
                        break;
                    case Services.ControllerDataPacketType.Extended:
                        parsedevent = new ViewModels.ParsedEventViewModel()
                        {
                            Created = new DateTime(2000 + data[11], data[10], data[9], data[7], data[6], data[5]),
                            User = BitConverter.ToUInt16(new byte[] { data[14], data[13] }, 0),
                            Card1Part = BitConverter.ToUInt16(new byte[] { data[20], data[19] }, 0),
                            Card2Part = BitConverter.ToUInt16(new byte[] { data[24], data[23] }, 0),
                            Authentication = data[3] == 0x0B ? Services.AuthenticationType.Card : data[3] == 0x1C ? Services.AuthenticationType.Pin : data[3] == 0x0A ? Services.AuthenticationType.CardWithPin : data[3] == 0x27 ? Services.AuthenticationType.Fingerprint : data[3] == 0x6C ? Services.AuthenticationType.Face : Services.AuthenticationType.Invalid,
                            Type = GetEventType(data[15], data[12]),
                        };
                        break;
                    default:
                        parsedevent = new ViewModels.ParsedEventViewModel()
                        {
                            Created = new DateTime(2000 + data[11], data[10], data[9], data[7], data[6], data[5]),
                            User = BitConverter.ToUInt16(new byte[] { data[14], data[13] }, 0),
                            Card1Part = BitConverter.ToUInt16(new byte[] { data[20], data[19] }, 0),
                            Card2Part = BitConverter.ToUInt16(new byte[] { data[24], data[23] }, 0),
                            Authentication = data[3] == 0x0B ? Services.AuthenticationType.Card : data[3] == 0x1C ? Services.AuthenticationType.Pin : data[3] == 0x0A ? Services.AuthenticationType.CardWithPin : data[3] == 0x27 ? Services.AuthenticationType.Fingerprint : data[3] == 0x6C ? Services.AuthenticationType.Face : Services.AuthenticationType.Invalid,
                            Type = GetEventType(data[15], data[12]),
                        };
                        break;
                }
                log.Info($"{nameof(ParseEvent)}", Services.UserService.username, $"Data:{BitConverter.ToString(data.ToArray() ?? Encoding.ASCII.GetBytes("null"))};Type:{type};Model:{parsedevent.ToString()}", "Success");
                return parsedevent;
            }
            catch (Exception ex)
            {
                log.Error($"{nameof(ParseEvent)}", Services.UserService.username, $"Data:{BitConverter.ToString(data.ToArray() ?? Encoding.ASCII.GetBytes("null"))};Type:{type}", "", ex);
                throw ex;
            }
        }

        /// <summary>
        /// Writes nodeId into the caller's array at index 2 in place, then returns the result of
        /// ControllerCommon.AddXORandSUM for that array and index. When a template field is passed
        /// directly, the field itself is changed. An array shorter than three bytes throws
        /// IndexOutOfRangeException.
        /// </summary>
        byte[] CreateStandardDataPacket(byte[] packet, byte nodeId)
        {
            try
            {
                packet[nodeIdIndex] = nodeId;

                return ControllerCommon.AddXORandSUM(packet, nodeIdIndex);
            }
            catch (Exception ex)
            {
                log.Error($"{nameof(CreateStandardDataPacket)}", Services.UserService.username, $"Packet:{BitConverter.ToString(packet ?? Encoding.ASCII.GetBytes("null"))};NodeId:{nodeId}", "", ex);
                throw ex;
            }
        }

        //Data Processing
        public bool IsEchoHead(List<byte> packet)
        {
            try
            {
                // Returns true when the first three bytes match any of the three echo heads, which
                // differ only in their second byte (0x0D, 0x0F or 0x07). A packet shorter than
                // three bytes yields fewer items from Take, so SequenceEqual returns false instead
                // of throwing.
                bool result = false;

                if (packet.Take(3).SequenceEqual(echoHead_V400))
                {
                    result = true;
                }
                else if (packet.Take(3).SequenceEqual(echoHead_V401))
                {
                    result = true;
                }
                else if (packet.Take(3).SequenceEqual(echoHead_V430))
                {
                    result = true;
                }
                log.Debug($"{nameof(IsEchoHead)}", Services.UserService.username, $"Packet:{BitConverter.ToString(packet.ToArray() ?? Encoding.ASCII.GetBytes("null"))}", "Success");
                return result;
            }
            catch (Exception ex)
            {
                log.Error($"{nameof(IsEchoHead)}", Services.UserService.username, $"Packet:{BitConverter.ToString(packet.ToArray() ?? Encoding.ASCII.GetBytes("null"))}", "", ex);
                throw ex;
            }
        }

        public bool IsDataHead(List<byte> packet)
        {
            try
            {
                // Only the first three bytes, 7E 21 00, are checked; the length and the rest of
                // the packet are not checked.
                bool result = false;

                if (packet.Take(3).SequenceEqual(dataHead))
                    result = true;

                log.Debug($"{nameof(IsDataHead)}", Services.UserService.username, $"Packet:{BitConverter.ToString(packet.ToArray() ?? Encoding.ASCII.GetBytes("null"))}", "Success");
                return result;
            }
            catch (Exception ex)
            {
                log.Error($"{nameof(IsDataHead)}", Services.UserService.username, $"Packet:{BitConverter.ToString(packet.ToArray() ?? Encoding.ASCII.GetBytes("null"))}", "", ex);
                throw ex;
            }
        }

        public byte GetNodeID(List<byte> packet)
        {
            try
            {
                // Received packets carry the node id at index 4, unlike built packets, where
                // CreateStandardDataPacket puts it at index 2. A list shorter than five bytes
                // throws ArgumentOutOfRangeException.
                log.Debug($"{nameof(GetNodeID)}", Services.UserService.username, $"Packet:{BitConverter.ToString(packet.ToArray() ?? Encoding.ASCII.GetBytes("null"))}", "Success");
                return packet[4];
            }
            catch (Exception ex)
            {
                log.Error($"{nameof(GetNodeID)}", Services.UserService.username, $"Packet:{BitConverter.ToString(packet.ToArray() ?? Encoding.ASCII.GetBytes("null"))}", "", ex);
                throw ex;
            }
        }

        public byte GetEchoCode(List<byte> packet)
        {
            try
            {
                // Returns the byte at index 3; a list shorter than four bytes throws
                // ArgumentOutOfRangeException.
                log.Debug($"{nameof(GetEchoCode)}", Services.UserService.username, $"Packet:{BitConverter.ToString(packet.ToArray() ?? Encoding.ASCII.GetBytes("null"))}", "Success");
                return packet[3];
            }
            catch (Exception ex)
            {
                log.Error($"{nameof(GetEchoCode)}", Services.UserService.username, $"Packet:{BitConverter.ToString(packet.ToArray() ?? Encoding.ASCII.GetBytes("null"))}", "", ex);
                throw ex;
            }
        }

        /// <summary>
        /// Decides an event's type from two bytes read by ParseEvent: data (packet index 15) picks
        /// a button, and port (index 12) is checked against the extender. Example: with hasExtender
        /// true, port 0x11 and data 0x20, an unassigned Button2 gives RegularEntrance, which then
        /// becomes RegularExit.
        /// </summary>
        Services.EventType GetEventType(byte data, byte port)
        {
            try
            {
                Services.EventType type = Services.EventType.NotAssigned;
                // With an extender present, port 0x11 is the only port that goes through the
                // button mapping; any other port gives Extender straight away.
                if (hasExtender && port != 0x11)
                {
                    type = Services.EventType.Extender;
                }
                else
                {
                    // Each pair of buttons differs only in the top bit: 0x00/0x80, 0x20/0xA0,
                    // 0x40/0xC0 and 0x60/0xE0. A button left NotAssigned, or any byte not listed,
                    // falls back to RegularEntrance.
                    switch (data)
                    {
                        case 0x00:
                            type = buttons.Button1 == Services.EventType.NotAssigned ? Services.EventType.RegularEntrance : buttons.Button1;
                            break;
                        case 0x80:
                            type = buttons.Button11 == Services.EventType.NotAssigned ? Services.EventType.RegularEntrance : buttons.Button11;
                            break;
                        case 0x20:
                            type = buttons.Button2 == Services.EventType.NotAssigned ? Services.EventType.RegularEntrance : buttons.Button2;
                            break;
                        case 0xA0:
                            type = buttons.Button22 == Services.EventType.NotAssigned ? Services.EventType.RegularEntrance : buttons.Button22;
                            break;
                        case 0x40:
                            type = buttons.Button3 == Services.EventType.NotAssigned ? Services.EventType.RegularEntrance : buttons.Button3;
                            break;
                        case 0xC0:
                            type = buttons.Button33 == Services.EventType.NotAssigned ? Services.EventType.RegularEntrance : buttons.Button33;
                            break;
                        case 0x60:
                            type = buttons.Button4 == Services.EventType.NotAssigned ? Services.EventType.RegularEntrance : buttons.Button4;
                            break;
                        case 0xE0:
                            type = buttons.Button44 == Services.EventType.NotAssigned ? Services.EventType.RegularEntrance : buttons.Button44;
                            break;
                        default:
                            type = Services.EventType.RegularEntrance;
                            break;
                    }

                    if (hasExtender)//ako ima extender, svi prethodni eventi koji nisu veze sa extenderom treba da se na ulazu menjaju u izlaz
                    {
                        // Only the four entrance types are swapped. Exit types and any other
                        // button value stay unchanged, and with no extender this step is skipped,
                        // so entrances stay entrances.
                        switch (type)
                        {
                            case Services.EventType.RegularEntrance:
                                type = Services.EventType.RegularExit;
                                break;
                            case Services.EventType.PauseEntrance:
                                type = Services.EventType.PauseExit;
                                break;
                            case Services.EventType.OfficialEntrance:
                                type = Services.EventType.OfficialExit;
                                break;
                            case Services.EventType.PrivateEntrance:
                                type = Services.EventType.PrivateExit;
                                break;
                        }
                    }
                }
                log.Debug($"{nameof(GetEventType)}", Services.UserService.username, $"Event type:{type};Data:{data};Port:{port}", "Success");
                return type;
            }
            catch (Exception ex)
            {
                log.Error($"{nameof(GetEventType)}", Services.UserService.username, $"Data:{data};Port:{port}", "", ex);
                throw ex;
            }
        }

        /// <summary>
        /// Maps the access mode to the byte WriteCard puts at body offset 14. Unlike the other
        /// methods it has no logging or try/catch. Pin and CardOrPin both give 0x88, and
        /// PinFingerprint and CardOrPinFingerprint both give 0x98. Any value not listed falls back
        /// to 0x48, the same as Card.
        /// </summary>
        byte GetAuthenticationByte(Services.AuthenticationByte authentication)
        {
            switch (authentication)
            {
                case Services.AuthenticationByte.Card:
                    return 0x48;
                case Services.AuthenticationByte.Pin:
                    return 0x88;
                case Services.AuthenticationByte.Fingerprint:
                    return 0x50;
                case Services.AuthenticationByte.CardOrPin:
                    return 0x88;
                case Services.AuthenticationByte.CardAndPin:
                    return 0xc8;
                case Services.AuthenticationByte.CardFingerprint:
                    return 0x58;
                case Services.AuthenticationByte.PinFingerprint:
                    return 0x98;
                case Services.AuthenticationByte.CardOrPinFingerprint:
                    return 0x98;
                case Services.AuthenticationByte.CardAndPinFingerprint:
                    return 0xd8;
                default:
                    return 0x48;
            }
        }
    }
}
