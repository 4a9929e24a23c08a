/*
 * Runs a polling exchange with one or more access controllers over a single serial port. A 500 ms
 * send timer takes the head of a command queue, gets the packet bytes from the matching
 * controller's Interface, writes them and marks that controller as waiting. When the queue is
 * empty, the send timer refills it with an event poll for each controller, or a clock set for
 * those marked offline. The port's DataReceived handler splits incoming bytes into packets by a
 * head byte and a length byte and queues them under a lock. A 200 ms receive timer handles one
 * queued packet per tick: it matches the packet to a controller, reports card command results,
 * records new events, queues their removal and clears the waiting flag so the next command can go
 * out. lastCommand is written when a command is sent and read when its reply arrives, which links
 * the two timers; the constructor queues a clock set and then calls Connect, which starts both
 * timers.
 */
namespace WorkingHours.Communications
{
    using System;
    using System.Collections.Generic;
    using System.IO.Ports;
    using System.Linq;
    using System.Text;
    using System.Windows.Threading;
    using WorkingHours.DAL;
    using WorkingHours.Resources;
    using WorkingHours.Services;
    using WorkingHours.ViewModels;

    /// <summary>
    /// The receive-side fields are changed on the port's DataReceived thread, while both timers
    /// tick on the dispatcher thread of the creating thread; receivedPackets is the hand-off
    /// between them and is locked on both sides.
    /// </summary>
    public class SerialCommunication
    {
        private delegate void UpdateUiTextDelegate(string text);

        private readonly LoggerService log = new LoggerService(log4net.LogManager.GetLogger(nameof(SerialCommunication)));

        private WorkingHoursDBContext db = new WorkingHoursDBContext();
        /// <summary>
        /// Count of bytes still expected in the frame being assembled: it is set from the length
        /// byte and lowered by one for each later byte. Zero or below means no frame is in
        /// progress, and only then can a head byte start a new frame.
        /// </summary>
        private int receivedDataLenght;
        /// <summary>
        /// True only for the byte right after a head byte, so that byte is taken as the frame
        /// length and not as data.
        /// </summary>
        private bool nextLenght;
        private SerialPort serial = new SerialPort();
        /// <summary>
        /// Bytes of the frame being assembled, with the head and length bytes included; once a
        /// frame is queued, it is replaced by a new list.
        /// </summary>
        private List<byte> receivedData = new List<byte>();
        /// <summary>
        /// Completed frames in arrival order; Receive appends to this queue and ReceiveTimer_Tick
        /// removes from its front, one frame per tick.
        /// </summary>
        private List<List<byte>> receivedPackets = new List<List<byte>>();
        private DispatcherTimer sendTimer = new DispatcherTimer();
        private DispatcherTimer receiveTimer = new DispatcherTimer();
        private CurrentEventsViewModel events;
        /// <summary>
        /// Pending commands in FIFO order. Entries come from the constructor, AddCommand, the
        /// receive timer (removals, re-polls, display writes) and the send timer's refills; the
        /// send timer sends only the head.
        /// </summary>
        private List<ControllerCommandViewModel> commands = new List<ControllerCommandViewModel>();
        /// <summary>
        /// The command most recently sent; the receive timer uses it to decide what an incoming
        /// echo acknowledges. It starts as a GetOldestEvent with the default NodeId, so a reply
        /// that arrives before any send is read against that.
        /// </summary>
        private ControllerCommandViewModel lastCommand = new ControllerCommandViewModel()
        {
            Command = ControllerCommandType.GetOldestEvent,
        };

        /// <summary>
        /// Used three ways: as the value SameCounter is reset to after a fresh event, as the
        /// CommandDelay for RemoveAllEvents, and times ten for RemoveAllCards. CommandDelay drops
        /// by one per 500 ms send tick, so 30 is 15 s and 300 is 150 s before a missing reply
        /// starts to lower the controller's activity rating.
        /// </summary>
        private const int sameMax = 30;

        /// <summary>
        /// Controllers that share this port. Commands and received packets are matched to them by
        /// NodeId, and any of their Interface.Head values can start a frame.
        /// </summary>
        public List<CurrentControllerViewModel> Controllers { get; set; }

        /// <summary>
        /// Port name, copied from the constructing controller and applied to the port in Connect.
        /// </summary>
        public string SerialPort { get; set; }

        /// <summary>
        /// Exceptions are logged and not rethrown, so a failure here leaves an object that may lack
        /// its timers or an open port.
        /// </summary>
        public SerialCommunication(CurrentControllerViewModel controller, CurrentEventsViewModel events)
        {
            try
            {
                Controllers = new List<CurrentControllerViewModel>() { controller };
                this.SerialPort = controller.SerialPort;
                this.events = events;
                this.sendTimer.Tick += SendTimer_Tick;
                // One command at most goes out per tick, so every send waits at least 500 ms after
                // the previous one.
                this.sendTimer.Interval = new TimeSpan(0, 0, 0, 0, 500);
                this.receiveTimer.Tick += ReceiveTimer_Tick;
                // Only one packet is handled per tick, so the receive side drains at most five
                // packets a second.
                this.receiveTimer.Interval = new TimeSpan(0, 0, 0, 0, 200);
                // Queued before Connect starts the timers, so setting the controller clock is the
                // first thing sent.
                commands.Add(new ControllerCommandViewModel()
                {
                    Command = ControllerCommandType.SetRTC,
                    NodeId = controller.NodeId,
                });
                // Called last because the timers it starts need their handlers and the command
                // queue to exist already.
                Connect();
                log.Info(nameof(SerialCommunication), UserService.username, "Controller:" + controller, "Success");
            }
            catch (Exception ex)
            {
                log.Error(nameof(SerialCommunication), UserService.username, "Serial port:" + this.SerialPort, "", ex);
            }
        }

        /// <summary>
        /// Opens the port at 9600 baud, 8 data bits, no parity, one stop bit, no handshake, with
        /// RTS and DTR asserted, then starts both timers. A read timeout of 200 ms and a write
        /// timeout of 50 ms bound each blocking port call.
        /// </summary>
        public void Connect()
        {
            try
            {
                this.serial.PortName = SerialPort;
                this.serial.BaudRate = 9600;
                this.serial.Handshake = Handshake.None;
                this.serial.RtsEnable = true;
                this.serial.DtrEnable = true;
                this.serial.Parity = Parity.None;
                this.serial.DataBits = 8;
                this.serial.StopBits = StopBits.One;
                this.serial.ReadTimeout = 200;
                this.serial.WriteTimeout = 50;
                // Attached on every call to Connect; Disconnect does not detach it.
                this.serial.DataReceived += Receive;
                this.serial.Open();
                this.sendTimer.Start();
                this.receiveTimer.Start();
                log.Debug(nameof(Connect), UserService.username, "Serial connection:" + serial?.ToString(), "Success");
            }
            catch (Exception ex)
            {
                // If opening fails, the timers are still started, so SendTimer_Tick tries to
                // reopen the port every 500 ms and marks the controllers offline while the port
                // stays unavailable.
                log.Error(nameof(Connect), UserService.username, "Serial port:" + this.SerialPort, "", ex);
                try
                {
                    this.sendTimer.Start();
                    this.receiveTimer.Start();
                }
                catch (Exception exTimer)
                {
                    log.Error(nameof(Connect), UserService.username, "Serial port:" + this.SerialPort, "Only timers", exTimer);
                }
            }
        }

        /// <summary>
        /// The port is closed before the timers are stopped, so if Close throws, both timers keep
        /// running. Queued commands and packets are kept for a later Connect.
        /// </summary>
        public void Disconnect()
        {
            try
            {
                this.serial.Close();
                this.sendTimer.Stop();
                this.receiveTimer.Stop();
                log.Debug(nameof(Disconnect), UserService.username, "Serial connection:" + serial?.ToString(), "Success");
            }
            catch (Exception ex)
            {
                log.Error(nameof(Disconnect), UserService.username, "Serial port:" + this.SerialPort, "", ex);
            }
        }

        /// <summary>
        /// Unlike the other public methods, this one logs a failure and then rethrows it to the
        /// caller.
        /// </summary>
        public bool IsOpen()
        {
            try
            {
                bool retVal = this.serial.IsOpen;
                log.Debug(nameof(IsOpen), UserService.username, "Serial connection:" + serial?.ToString(), "Success");
                return retVal;
            }
            catch (Exception ex)
            {
                log.Error(nameof(IsOpen), UserService.username, null, "", ex);
                throw ex;
            }
        }

        /// <summary>
        /// Logs the outgoing bytes in hex and hands them to SerialCmdSend; a null array is logged
        /// as the ASCII bytes of the text "null".
        /// </summary>
        private void SendData(byte[] data)
        {
            try
            {
                log.Debug(nameof(SendData), UserService.username, "Data:" + BitConverter.ToString(data ?? Encoding.ASCII.GetBytes("null")), "Success");
                this.SerialCmdSend(data);
            }
            catch (Exception ex)
            {
                log.Error(nameof(SendData), UserService.username, "Data:" + BitConverter.ToString(data ?? Encoding.ASCII.GetBytes("null")), "", ex);
            }
        }

        /// <summary>
        /// Writes the whole array if the port is open, and otherwise logs a warning and drops it.
        /// Write errors, including the 50 ms write timeout, are logged and not passed on, so
        /// callers cannot tell whether the bytes went out.
        /// </summary>
        public void SerialCmdSend(byte[] data)
        {
            try
            {
                if (this.serial.IsOpen)
                {
                    this.serial.Write(data, 0, data.Length);
                }
                else
                {
                    log.Warn(nameof(SerialCmdSend), UserService.username, "Data:" + BitConverter.ToString(data ?? Encoding.ASCII.GetBytes("null")), "Serial is not open");
                }
            }
            catch (Exception ex)
            {
                log.Error(nameof(SerialCmdSend), UserService.username, "Data:" + BitConverter.ToString(data ?? Encoding.ASCII.GetBytes("null")), "", ex);
            }
        }

        /// <summary>
        /// Frames bytes as they arrive. With no frame in progress, a byte equal to any controller's
        /// head starts one, and the next byte gives N, the number of bytes that follow. Example:
        /// H,3,a,b,c leaves the count at 0 after H, sets it to 3, then lowers it through 2, 1 and
        /// 0, and queues the 5-byte packet [H,3,a,b,c]. A head-valued byte inside a frame counts as
        /// data.
        /// </summary>
        private void Receive(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                // Reads until the driver buffer is empty, because one DataReceived event can cover
                // many bytes or part of a frame.
                while (this.serial.BytesToRead > 0)
                {
                    int data = this.serial.ReadByte();

                    // The count of zero or below is what stops a data byte that equals the head
                    // value from restarting the frame.
                    if (this.Controllers.Any(c => c.Interface.Head == data) && receivedDataLenght <= 0)
                    {
                        receivedData = new List<byte>();
                        receivedDataLenght = 0;
                        nextLenght = true;
                    }
                    else if (nextLenght)
                    {
                        nextLenght = false;
                        receivedDataLenght = data;
                    }
                    else
                    {
                        // A stray non-head byte with no frame in progress also lands here: the
                        // count falls below zero, and the byte is queued alone as a one-byte
                        // packet, which the receive timer drops as too short.
                        receivedDataLenght--;
                    }

                    // ReadByte returns 0 to 255, so on little-endian machines the first byte of
                    // the int is the received byte itself.
                    receivedData.Add(BitConverter.GetBytes(data)[0]);

                    // A length byte of 0 completes the frame at once as a 2-byte packet.
                    if (!nextLenght && receivedDataLenght <= 0)
                    {
                        // Locked because ReceiveTimer_Tick reads and removes from this list on the
                        // dispatcher thread.
                        lock (receivedPackets)
                        {
                            receivedPackets.Add(receivedData);
                        }
                        log.Debug(nameof(Receive), UserService.username, string.Format("Bytes to read:{0};Data:{1}", this.serial.BytesToRead, BitConverter.ToString(receivedData.ToArray())), "Success");
                        // A new list rather than Clear, because the finished list object now
                        // belongs to receivedPackets.
                        receivedData = new List<byte>();
                    }
                }
            }
            catch (Exception ex)
            {
                // Reading BytesToRead can itself fail once the port is closed, so it is wrapped
                // separately to keep logging from throwing out of the event handler.
                try
                {
                    log.Error(nameof(Receive), UserService.username, string.Format("Bytes to read:{0}", this.serial.BytesToRead), "", ex);
                }
                catch (Exception exDescption)
                {
                    log.Error(nameof(Receive), UserService.username, "Serial port:" + this.SerialPort, "When trying to get numbers of bytes", exDescption);
                }
            }
        }

        /// <summary>
        /// Appends to the tail of the queue; the command goes out on a later send tick once every
        /// command ahead of it has been sent or dropped.
        /// </summary>
        public void AddCommand(ControllerCommandType command, byte nodeId, int userId = 0, int card1Part = 0, int card2Part = 0, int pin = 0, AuthenticationByte authentication = AuthenticationByte.Card)
        {
            try
            {
                var newCommand = new ControllerCommandViewModel()
                {
                    Command = command,
                    NodeId = nodeId,
                    UserId = userId,
                    Card1Part = card1Part,
                    Card2Part = card2Part,
                    Pin = pin,
                    Authentication = authentication,
                };
                this.commands.Add(newCommand);
                log.Debug(nameof(AddCommand), UserService.username, "Command:" + newCommand, "Success");
            }
            catch (Exception ex)
            {
                log.Error(nameof(AddCommand), UserService.username, $"Type:{command};NodeId:{nodeId};UserId:{userId};Card1Part:{card1Part};Card2Part:{card2Part};Pin:{pin};Authentication type:{authentication}", "", ex);
            }
        }

        /// <summary>
        /// Handles the oldest queued packet: finds its controller, treats it as an echo or as event
        /// data, and removes it at the end whatever the outcome.
        /// </summary>
        private void ReceiveTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                // The count is read without the lock; this only decides whether to take the lock,
                // and removal happens under it.
                if (receivedPackets.Count != 0)
                {
                    lock (receivedPackets)
                    {
                        var packet = receivedPackets.First();
                        CurrentControllerViewModel controller;
                        bool zeroACK = false;

                        // Drops packets under 5 bytes, such as the one- and two-byte results of
                        // stray or zero-length frames, without clearing any controller's waiting
                        // flag.
                        if (packet.Count < 5) // If uknown package is smaller then fixed package size
                        {
                            this.receivedPackets.RemoveAt(0);
                            return;
                        }

                        // A packet whose fifth byte is 0, received after a RemoveOldestEvent while
                        // an AR721HV3 is present, is taken as that controller's acknowledgement
                        // instead of being matched by node ID. The AR721HV3 whose NodeId equals
                        // lastCommand's is preferred, then the first AR721HV3.
                        if (packet[4] == 0 && lastCommand.Command == ControllerCommandType.RemoveOldestEvent && this.Controllers.Any(c => c.Type == ControllerType.AR721HV3))
                        {
                            controller = this.Controllers.FirstOrDefault(c => c.Type == ControllerType.AR721HV3 && c.NodeId == lastCommand.NodeId);
                            if (controller == null) // Select first AR721
                            {
                                controller = this.Controllers.FirstOrDefault(c => c.Type == ControllerType.AR721HV3);
                            }

                            zeroACK = true;
                        }
                        else
                        {
                            // Each controller's own Interface reads the node ID from the packet. A
                            // packet that matches no controller is removed with no state change,
                            // so the sender keeps waiting and counts down.
                            controller = this.Controllers.FirstOrDefault(c => c.NodeId == c.Interface.GetNodeID(packet));
                        }

                        if (controller != null)
                        {
                            // The non-short-circuit | still calls IsEchoHead when zeroACK is set;
                            // zeroACK alone routes the packet to the echo branch.
                            if (controller.Interface.IsEchoHead(packet) | zeroACK)
                            {
                                // Only the five card commands produce a user-visible message on
                                // ACK or NACK; other commands acknowledged here just unblock the
                                // controller.
                                if (controller.Interface.GetEchoCode(packet) == controller.Interface.EchoACK)
                                {
                                    lock (lastCommand)
                                    {
                                        if (lastCommand.Command == ControllerCommandType.WriteCard)
                                        {
                                            App.UpdateWorker(controller.Name + Employees.SynCards_WritenSuccessfully, 1);
                                        }
                                        else if (lastCommand.Command == ControllerCommandType.RemoveCard)
                                        {
                                            App.UpdateWorker(controller.Name + Employees.SynCards_RemovedSuccessfully, 1);
                                        }
                                        else if (lastCommand.Command == ControllerCommandType.RemoveAllCards)
                                        {
                                            App.UpdateWorker(controller.Name + Employees.SynCards_RemovedSuccessfully, 1);
                                        }
                                        else if (lastCommand.Command == ControllerCommandType.WriteCardFromSync)
                                        {
                                            // The sync variants add the user id to the message so
                                            // each card in a batch can be told apart.
                                            App.UpdateWorker(controller.Name + " - " + lastCommand.UserId + Employees.SynCards_WritenSuccessfully, 1);
                                        }
                                        else if (lastCommand.Command == ControllerCommandType.RemoveCardFromSync)
                                        {
                                            App.UpdateWorker(controller.Name + " - " + lastCommand.UserId + Employees.SynCards_RemovedSuccessfully, 1);
                                        }
                                    }
                                }
                                else if (controller.Interface.GetEchoCode(packet) == controller.Interface.EchoNACK)
                                {
                                    lock (lastCommand)
                                    {
                                        if (lastCommand.Command == ControllerCommandType.WriteCard)
                                        {
                                            App.UpdateWorker(controller.Name + Employees.SynCards_WritenUnsuccessfully, 1);
                                        }
                                        else if (lastCommand.Command == ControllerCommandType.RemoveCard)
                                        {
                                            App.UpdateWorker(controller.Name + Employees.SynCards_RemovedUnsuccessfully, 1);
                                        }
                                        else if (lastCommand.Command == ControllerCommandType.RemoveAllCards)
                                        {
                                            App.UpdateWorker(controller.Name + Employees.SynCards_RemovedUnsuccessfully, 1);
                                        }
                                        else if (lastCommand.Command == ControllerCommandType.WriteCardFromSync)
                                        {
                                            App.UpdateWorker(controller.Name + " - " + lastCommand.UserId + Employees.SynCards_WritenUnsuccessfully, 1);
                                        }
                                        else if (lastCommand.Command == ControllerCommandType.RemoveCardFromSync)
                                        {
                                            App.UpdateWorker(controller.Name + " - " + lastCommand.UserId + Employees.SynCards_RemovedUnsuccessfully, 1);
                                        }
                                    }
                                }
                                else
                                {
                                    var echoType = controller.Interface.GetEchoCode(packet);
                                    var echoData = controller.Interface.EchoData;
                                }

                                // Any echo, whether ACK, NACK or some other code, clears the
                                // waiting flag and rates the link Excellent, which lets the send
                                // timer move on to the next command for this controller.
                                controller.WaitingNewData = false;
                                controller.CommunicationActivity = ControllerCommunicationActivity.Excellent;
                                log.Debug(nameof(ReceiveTimer_Tick), UserService.username, string.Format("Total packets:{0};Last command:{1};Controller:{2};Packet:{3};Zero ACK:{4}", this.receivedPackets.Count, lastCommand, controller, BitConverter.ToString(packet.ToArray()), zeroACK), "Success: echo received");
                            }
                            else if (controller.Interface.IsDataHead(packet))
                            {
                                // Event data. Power-on and alarm codes are not parsed or recorded,
                                // so isSame stays false and they fall through to
                                // RemoveOldestEvent, which clears them from the controller.
                                bool isSame = false;
                                if (controller.Interface.GetEchoCode(packet) != controller.Interface.FunctionPowerON && controller.Interface.GetEchoCode(packet) != controller.Interface.AlarmEvent)
                                {
                                    ParsedEventViewModel parsedEvent = controller.Interface.ParseEvent(packet, ControllerDataPacketType.Standard);
                                    parsedEvent.Controller = controller.Name;
                                    if (controller.IsExtender)
                                    {
                                        // Events from a controller flagged as an extender are
                                        // typed Extender before EventService decides what the
                                        // event is.
                                        parsedEvent.Type = EventType.Extender;
                                    }
                                    // A null result is neither Same nor inserted, but it still
                                    // leads to RemoveOldestEvent below.
                                    var newEvent = EventService.NewEvent(parsedEvent);
                                    if (newEvent != null && newEvent.EventValidity == EventValidityType.Same)
                                    {
                                        isSame = true;
                                    }
                                    else if (newEvent != null)
                                    {
                                        parsedEvent.Employee = newEvent.Employee;
                                        parsedEvent.Type = newEvent.Type;
                                        // Inserted at index 0 so the newest event is first in the
                                        // shared list.
                                        this.events.Events.Insert(0, newEvent);

                                        // Write event on display
                                        if (controller.Type != ControllerType.AR721HV3)
                                        {
                                            this.commands.Add(new ControllerCommandViewModel()
                                            {
                                                Command = ControllerCommandType.WriteEventOnDisplay,
                                                NodeId = controller.NodeId,
                                                Event = parsedEvent
                                            });
                                        }
                                    }
                                }
                                // A repeated event is read again rather than deleted while
                                // SameCounter is above zero. Example: after a reset to 30,
                                // duplicates 1 to 30 each queue GetOldestEvent and lower the
                                // counter to 0, and duplicate 31 takes the else branch, which
                                // queues RemoveOldestEvent and resets the counter to 30.
                                if (isSame && controller.SameCounter > 0)
                                {
                                    this.commands.Add(new ControllerCommandViewModel()
                                    {
                                        Command = ControllerCommandType.GetOldestEvent,
                                        NodeId = controller.NodeId,
                                    });
                                    controller.WaitingNewData = false;
                                    controller.CommunicationActivity = ControllerCommunicationActivity.Excellent;
                                    controller.SameCounter--;
                                    log.Warn(nameof(ReceiveTimer_Tick), UserService.username, string.Format("Total packets:{0};Last command:{1};Controller:{2};Packet:{3}", this.receivedPackets.Count, lastCommand, controller, BitConverter.ToString(packet.ToArray())), "Same data received");
                                }
                                else
                                {
                                    // A fresh event, or a duplicate once the counter is spent, is
                                    // removed from the controller so the next poll returns the
                                    // following event.
                                    this.commands.Add(new ControllerCommandViewModel()
                                    {
                                        Command = ControllerCommandType.RemoveOldestEvent,
                                        NodeId = controller.NodeId,
                                    });
                                    controller.WaitingNewData = false;
                                    controller.CommunicationActivity = ControllerCommunicationActivity.Excellent;
                                    controller.SameCounter = sameMax;
                                    log.Debug(nameof(ReceiveTimer_Tick), UserService.username, string.Format("Total packets:{0};Last command:{1};Controller:{2};Packet:{3}", this.receivedPackets.Count, lastCommand, controller, BitConverter.ToString(packet.ToArray())), "Success: data received");
                                }
                            }
                        }
                        // Reached for matched and unmatched packets alike, so each packet is
                        // handled only once.
                        this.receivedPackets.RemoveAt(0);
                    }
                }
            }
            catch (Exception ex)
            {
                // Rebuilds as much context as it can for the log by repeating the controller
                // lookup, and is wrapped in its own try because that lookup can fail on the same
                // bad packet.
                try
                {
                    if (receivedPackets.Count > 0 && receivedPackets.FirstOrDefault() != null)
                    {
                        var packet = receivedPackets.First();
                        if (packet.Count < 5)
                        {
                            log.Error(nameof(ReceiveTimer_Tick), UserService.username, string.Format("Total packets:{0};Last command:{1};Controller:N/A;First packet:{2}", this.receivedPackets.Count, lastCommand, BitConverter.ToString(this.receivedPackets.FirstOrDefault().ToArray())), "Packet less that 5", ex);
                        }

                        CurrentControllerViewModel controller;

                        if (packet[4] == 0 && lastCommand.Command == ControllerCommandType.RemoveOldestEvent && this.Controllers.Any(c => c.Type == ControllerType.AR721HV3))
                        {
                            controller = this.Controllers.FirstOrDefault(c => c.Type == ControllerType.AR721HV3 && c.NodeId == lastCommand.NodeId);
                            if (controller == null) // Select first AR721
                            {
                                controller = this.Controllers.FirstOrDefault(c => c.Type == ControllerType.AR721HV3);
                            }
                        }
                        else
                        {
                            controller = this.Controllers.FirstOrDefault(c => c.NodeId == c.Interface.GetNodeID(packet));
                        }
                        log.Error(nameof(ReceiveTimer_Tick), UserService.username, string.Format("Total packets:{0};Last command:{1};Controller:{2};First packet:{3}", this.receivedPackets.Count, lastCommand, controller, BitConverter.ToString(this.receivedPackets.FirstOrDefault().ToArray())), "", ex);
                    }
                    else
                    {
                        log.Error(nameof(ReceiveTimer_Tick), UserService.username, string.Format("Total packets:{0};Last command:{1};Controller: N/A;First packet:null", this.receivedPackets.Count, lastCommand), "", ex);
                    }

                }
                catch (Exception exSecond)
                {
                    log.Error(nameof(ReceiveTimer_Tick), UserService.username, "Serial port:" + this.SerialPort, "When getting parameters", exSecond);
                }

                // Drops the head packet after a failure, so a packet that throws is not handled
                // again every 200 ms.
                lock (receivedPackets)
                {
                    if (receivedPackets.Count > 0)
                    {
                        receivedPackets.RemoveAt(0);
                    }
                }
            }
        }

        /// <summary>
        /// Runs every 500 ms: reopens the port if it is closed, then sends the head command, waits
        /// on the controller's reply, or refills an empty queue.
        /// </summary>
        private void SendTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                // A successful reopen queues a clock set for each controller and rates them Slow;
                // a failed reopen rates them all Offline and skips the rest of this tick.
                if (!this.serial.IsOpen) // Check is port open
                {
                    try // Trying to open port if closed
                    {
                        this.serial.Open();
                        foreach (var controller in this.Controllers)
                        {
                            this.commands.Add(new ControllerCommandViewModel()
                            {
                                Command = ControllerCommandType.SetRTC,
                                NodeId = controller.NodeId,
                            });
                            controller.CommunicationActivity = ControllerCommunicationActivity.Slow;
                            controller.WaitingNewData = false;
                        }

                        log.Warn(nameof(SendTimer_Tick), UserService.username, "Serial port:" + this.SerialPort, "After serial reopen");
                    }
                    catch (Exception openEx)
                    {
                        foreach (var controller in this.Controllers)
                        {
                            controller.CommunicationActivity = ControllerCommunicationActivity.Offline;
                            controller.WaitingNewData = false;
                        }

                        log.Error(nameof(SendTimer_Tick), UserService.username, "Serial port:" + this.SerialPort, "Maybe comm port do not exist", openEx);
                        return;
                    }
                }
                if (this.commands.Count != 0)
                {
                    // A command whose NodeId matches no controller is dropped, one per tick.
                    var controller = this.Controllers.FirstOrDefault(c => c.NodeId == this.commands.First().NodeId);
                    if (controller == null)
                    {
                        log.Warn(nameof(SendTimer_Tick), UserService.username, string.Format("NodeId:{0}", this.commands.First().NodeId), "Controller is null");
                        this.commands.RemoveAt(0);
                        return;
                    }

                    // RemoveAllEvents skips the offline and waiting checks, so it is sent even
                    // while an earlier reply is still outstanding.
                    if (this.commands.First().Command != ControllerCommandType.RemoveAllEvents) // Make execption for RemoveAllEvents because is single command
                    {
                        // Commands for an offline controller are dropped one per tick until the
                        // queue empties, and then the refill below queues a clock set to bring it
                        // back.
                        if (controller.CommunicationActivity == ControllerCommunicationActivity.Offline)
                        {
                            log.Warn(nameof(SendTimer_Tick), UserService.username, string.Format("NodeId:{0};Controller:{1}", this.commands.First().NodeId, controller), "Controller is offline");
                            this.commands.RemoveAt(0);
                            controller.WaitingNewData = false;
                            return;
                        }

                        // While a reply is pending, the head command stays queued and the whole
                        // queue stalls, including commands for other controllers. CommandDelay
                        // counts down one per tick, and after it reaches 0 each tick raises
                        // CommunicationActivity by one enum step. Example: GetOldestEvent sets the
                        // delay to 1, so the first silent tick lowers it to 0 and the second
                        // raises the activity value.
                        if (controller.WaitingNewData)
                        {
                            if (controller.CommandDelay != 0)
                            {
                                controller.CommandDelay--;
                            }
                            else
                            {
                                controller.CommunicationActivity++;
                            }
                            log.Debug(nameof(SendTimer_Tick), UserService.username, string.Format("NodeId:{0};Controller:{1}", this.commands.First().NodeId, controller), "Controller waiting data");
                            return;
                        }
                    }

                    // Set before sending so the receive timer reads any reply against the command
                    // actually sent.
                    lock (lastCommand)
                    {
                        lastCommand = this.commands.First();
                        if (lastCommand.Command != ControllerCommandType.RemoveAllEvents)
                        {
                            this.commands.RemoveAt(0);
                        }
                        else
                        {
                            // The head has this controller's NodeId, so it is removed along with
                            // every other command queued for that controller.
                            foreach (var c in this.commands.ToList())
                            {
                                if (c.NodeId == controller.NodeId)
                                {
                                    this.commands.Remove(c);
                                }
                            }
                        }
                        // Each case sets how many silent ticks to allow before escalating: 1 for
                        // polls and clock sets, 3 for parameter, card and display writes, 30 for
                        // RemoveAllEvents and 300 for RemoveAllCards.
                        switch (lastCommand.Command)
                        {
                            case ControllerCommandType.GetOldestEvent:
                                controller.CommandDelay = 1;
                                this.SendData(controller.Interface.GetOldestEvent(controller.NodeId, ControllerDataPacketType.Standard));
                                break;

                            case ControllerCommandType.RemoveOldestEvent:
                                controller.CommandDelay = 1;
                                this.SendData(controller.Interface.RemoveOldestEvent(controller.NodeId, ControllerDataPacketType.Standard));
                                break;

                            case ControllerCommandType.RemoveAllEvents:
                                controller.CommandDelay = sameMax;
                                this.SendData(controller.Interface.RemoveAllEvents(controller.NodeId, ControllerDataPacketType.Standard));
                                break;

                            case ControllerCommandType.SetParametars:
                                controller.CommandDelay = 3;
                                this.SendData(controller.Interface.SetParametars(controller.NodeId, ControllerDataPacketType.Standard));
                                break;

                            case ControllerCommandType.SetRTC:
                                controller.CommandDelay = 1;
                                this.SendData(controller.Interface.SetRTC(controller.NodeId, ControllerDataPacketType.Standard));
                                break;

                            case ControllerCommandType.WriteCard:
                            case ControllerCommandType.WriteCardFromSync:
                                controller.CommandDelay = 3;
                                this.SendData(controller.Interface.WriteCard(lastCommand.UserIdByte, lastCommand.Card1PartByte, lastCommand.Card2PartByte, lastCommand.PinByte, lastCommand.Authentication, controller.NodeId, ControllerDataPacketType.Standard));
                                break;

                            case ControllerCommandType.RemoveCard:
                            case ControllerCommandType.RemoveCardForWrite:
                            case ControllerCommandType.RemoveCardFromSync:
                                controller.CommandDelay = 3;
                                this.SendData(controller.Interface.RemoveCard(lastCommand.UserIdByte, controller.NodeId, ControllerDataPacketType.Standard));
                                break;

                            case ControllerCommandType.RemoveAllCards:
                                controller.CommandDelay = sameMax * 10;
                                this.SendData(controller.Interface.RemoveAllCard(controller.NodeId, ControllerDataPacketType.Standard));
                                break;

                            case ControllerCommandType.WriteEventOnDisplay:
                                controller.CommandDelay = 3;
                                this.SendData(controller.Interface.WriteEventOnDisplay(controller.NodeId, ControllerDataPacketType.Standard, lastCommand.Event));
                                break;

                            // Sends nothing, but the controller is still marked waiting below.
                            case ControllerCommandType.Testing:
                                break;

                            // Any other command type is replaced by an event poll, and lastCommand
                            // is rewritten to match so the reply is read as a poll reply.
                            default:
                                controller.CommandDelay = 1;
                                lastCommand = new ControllerCommandViewModel()
                                {
                                    Command = ControllerCommandType.GetOldestEvent,
                                    NodeId = controller.NodeId,
                                };
                                this.SendData(controller.Interface.GetOldestEvent(controller.NodeId, ControllerDataPacketType.Standard));
                                break;
                        }
                        log.Debug(nameof(SendTimer_Tick), UserService.username, string.Format("Total commands:{0};Last command:{1};Controller:{2}", this.commands.Count, lastCommand, controller), "Success: packet sent");
                    }

                    // Set after the send attempt even if the write was dropped or failed, so the
                    // queue holds until the receive timer sees an echo or data from this
                    // controller, or the countdown escalates.
                    controller.WaitingNewData = true;
                }
                else
                {
                    // Queues one command for each controller: a clock set for those rated Offline,
                    // which are moved to Slow so their commands are no longer dropped, and an
                    // event poll for the rest. Example: with controllers A and B online, the queue
                    // becomes GetOldestEvent(A), GetOldestEvent(B).
                    foreach (var controller in this.Controllers)
                    {
                        if (controller.CommunicationActivity == ControllerCommunicationActivity.Offline)
                        {
                            this.commands.Add(new ControllerCommandViewModel()
                            {
                                Command = ControllerCommandType.SetRTC,
                                NodeId = controller.NodeId,
                            });
                            controller.CommunicationActivity = ControllerCommunicationActivity.Slow;
                        }
                        else
                        {
                            this.commands.Add(new ControllerCommandViewModel()
                            {
                                Command = ControllerCommandType.GetOldestEvent,
                                NodeId = controller.NodeId,
                            });
                        }
                    }
                    log.Debug(nameof(SendTimer_Tick), UserService.username, string.Format("Total commands:{0}", this.commands.Count), "Success: Added commands for controllers");
                }
            }
            catch (Exception ex)
            {
                // The queue is left unchanged here, so whether the failing command was already
                // removed depends on where the exception arose.
                try
                {
                    if (this.commands.Count > 0 && this.commands.FirstOrDefault() != null)
                    {
                        var controller = this.Controllers.FirstOrDefault(c => c.NodeId == this.commands.First().NodeId);
                        log.Error(nameof(SendTimer_Tick), UserService.username, string.Format("Total commands:{0};Command:{1};Last command:{2};Controller:{3}", this.commands.Count, this.commands.First(), lastCommand, controller), "", ex);
                    }
                    else
                    {
                        log.Error(nameof(SendTimer_Tick), UserService.username, string.Format("Total commands:{0};Command: N/A;Last command:{1};Controller: N/A", this.commands.Count, lastCommand), "", ex);
                    }
                }
                catch (Exception exSecond)
                {
                    log.Error(nameof(SendTimer_Tick), UserService.username, "Serial port:" + this.SerialPort, "When getting parameters", exSecond);
                }
            }
        }
    }
}
