/*
 * Keeps one TCP connection to a host found by DNS name and port, and over it polls one or more
 * controllers for events and sends them queued commands. Three dispatcher timers drive the work:
 * every 500 ms the send timer sends the command at the head of a queue, every 200 ms the receive
 * timer handles one reassembled reply packet, and every 1750 ms the connection timer reconnects if
 * the socket is not connected. Socket callbacks run asynchronously and cut the incoming byte
 * stream into packets, which they put in a locked list for the receive timer. The send and receive
 * sides share the command queue, the last sent command (replies are read against it) and each
 * controller's waiting flag, delay counter, activity level and repeat counter. Connect must run
 * first; its callback starts the send and receive timers and the first read, and Disconnect stops
 * them again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using WorkingHours.Resources;
using WorkingHours.Services;
using WorkingHours.ViewModels;

namespace WorkingHours.Communications
{
    /// <summary>
    /// Owns a socket, three timers and the shared queues for the controllers in Controllers, and
    /// routes their replies into the event list and the app's status reports.
    /// </summary>
    public class DnsCommunication
    {
        private readonly LoggerService log = new LoggerService(log4net.LogManager.GetLogger("DnsCommunication"));
        private readonly DAL.WorkingHoursDBContext db = new DAL.WorkingHoursDBContext();

        private static ManualResetEvent connectDone =
            new ManualResetEvent(false);
        private static ManualResetEvent sendDone =
            new ManualResetEvent(false);
        private static ManualResetEvent receiveDone =
            new ManualResetEvent(false);

        /// <summary>
        /// Event list shown to the user; each newly accepted event is inserted at index 0, so the
        /// newest event comes first.
        /// </summary>
        private CurrentEventsViewModel events = null;
        /// <summary>
        /// Complete packets, added by the socket callback thread and taken from the front by the
        /// receive timer; every change is made while holding a lock on this list.
        /// </summary>
        private List<List<byte>> receivedPackets = new List<List<byte>>();
        /// <summary>
        /// Bytes of the packet being assembled now, across as many reads as needed; it is cleared
        /// when a connection is made so that leftover bytes from an old connection are dropped.
        /// </summary>
        private List<byte> receivedBytes = new List<byte>();
        /// <summary>
        /// First address the DNS lookup returned; it stays null until Connect resolves the host,
        /// which is why some log calls use ?. on it.
        /// </summary>
        private IPAddress ipAddress = null;

        /// <summary>
        /// A new socket is created by each Connect; every send and read uses whichever one this
        /// field holds at that moment.
        /// </summary>
        private Socket socket = null;
        /// <summary>
        /// The constructor adds a single controller; commands and replies are matched to entries in
        /// this list by NodeId.
        /// </summary>
        public List<CurrentControllerViewModel> Controllers { get; set; }
        public string DnsUrl { get; set; }
        public int DnsPort { get; set; }

        private DispatcherTimer sendTimer = new DispatcherTimer();
        private DispatcherTimer receiveTimer = new DispatcherTimer();
        private DispatcherTimer connectionTimer = new DispatcherTimer();

        /// <summary>
        /// FIFO of commands waiting to be sent; AddCommand and both timer handlers append to it,
        /// and only the send timer removes entries from the front.
        /// </summary>
        private List<ControllerCommandViewModel> commands = new List<ControllerCommandViewModel>();
        /// <summary>
        /// The command sent most recently, or the default GetOldestEvent with a default NodeId
        /// before anything is sent; ACK/NACK reports and the zero-ack case are read against it.
        /// </summary>
        private ControllerCommandViewModel lastCommand = new ControllerCommandViewModel() { Command = ControllerCommandType.GetOldestEvent };

        /// <summary>
        /// Number of times an event reported as Same is fetched again before it is removed, and
        /// also the delay in send ticks given after RemoveAllEvents.
        /// </summary>
        private const int sameMax = 30;

        /// <summary>
        /// Sets up the timer handlers and intervals before it calls Connect, because
        /// ConnectCallback starts these timers; exceptions are logged and not rethrown, so the
        /// caller always gets an object back.
        /// </summary>
        public DnsCommunication(CurrentControllerViewModel controller, CurrentEventsViewModel events)
        {
            try
            {
                Controllers = new List<CurrentControllerViewModel>() { controller };
                DnsUrl = controller.DnsUrl;
                DnsPort = (int)controller.DnsPort;
                this.events = events;
                sendTimer.Tick += SendTimer_Tick;
                sendTimer.Interval = new TimeSpan(0, 0, 0, 0, 500);
                receiveTimer.Tick += ReceiveTimer_Tick;
                receiveTimer.Interval = new TimeSpan(0, 0, 0, 0, 200);
                connectionTimer.Tick += ConnectionTimer_Tick;
                connectionTimer.Interval = new TimeSpan(0, 0, 0, 0, 1750);
                Connect();
                log.Info("DnsCommunication", UserService.username, "Controller:" + controller, "Success");
            }
            catch (Exception ex)
            {
                log.Error("DnsCommunication", UserService.username, null, "",ex);
            }
        }

        /// <summary>
        /// Starts a non-blocking connect, then queues a SetRTC command for every controller; the
        /// connection timer is stopped first so its tick cannot start a second connect while this
        /// one is pending.
        /// </summary>
        public void Connect()
        {
            try
            {
                connectionTimer.Stop();
                // When there are no controllers this returns and leaves the connection timer
                // stopped, so no further reconnect attempts are made.
                if (Controllers.Count == 0)
                {
                    return;
                }

                // Blocking DNS lookup; only the first returned address is used, and an empty list
                // throws and falls through to the catch, which retries.
                IPHostEntry ipHostInfo = Dns.GetHostEntry(DnsUrl);
                ipAddress = ipHostInfo.AddressList[0];
                IPEndPoint remoteEP = new IPEndPoint(ipAddress, DnsPort);
                socket = new Socket(SocketType.Stream, ProtocolType.Tcp);
                // BeginConnect returns at once, so the loop below runs before the connection is
                // up; ConnectCallback finishes the work later.
                socket.BeginConnect(remoteEP, new AsyncCallback(ConnectCallback), socket);

                foreach (var item in Controllers)
                {
                    // A SetRTC is queued only if none is queued for that node yet, so repeated
                    // reconnects do not pile up duplicate clock-set commands.
                    if (!commands.Any(c => c.Command == ControllerCommandType.SetRTC && c.NodeId == item.NodeId))
                    {
                        commands.Add(new ControllerCommandViewModel() { Command = ControllerCommandType.SetRTC, NodeId = item.NodeId });
                    }
                    item.CommunicationActivity = ControllerCommunicationActivity.Slow;
                    // Clearing the waiting flag lets the send timer send the next command for this
                    // controller on its first tick and not treat it as still waiting for a reply.
                    item.WaitingNewData = false;
                }
                log.Debug("Connect", UserService.username, "Dns url:" + DnsUrl + ";Ip port:" + DnsUrl + ";Ip address:" + ipAddress.ToString(), "Success");
            }
            catch (Exception ex)
            {
                log.Error("Connect", UserService.username, "Dns url:" + DnsUrl + ";Ip port:" + DnsUrl + ";Ip address:" + ipAddress?.ToString(), "",ex);
                // Any failure while resolving or creating the socket is retried on the next
                // connection timer tick, 1750 ms later.
                connectionTimer.Start();
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread when the connect finishes; EndConnect throws if the connect
        /// failed, and that case is handled in the catch.
        /// </summary>
        private void ConnectCallback(IAsyncResult ar)
        {
            try
            {
                Socket client = (Socket)ar.AsyncState;
                client.EndConnect(ar);
                sendTimer.Start();
                receiveTimer.Start();
                // The connection timer keeps running while connected, so a later drop is noticed
                // and a reconnect is started.
                connectionTimer.Start();
                // A half-assembled packet from an earlier connection would misalign the framing,
                // so assembly starts empty and waits for a head byte.
                receivedBytes.Clear();
                Receive(socket);
                log.Debug("ConnectCallback", UserService.username, "Dns url:" + DnsUrl + ";Ip port:" + DnsUrl + ";Ip address:" + ipAddress.ToString(), "Success");
            }
            catch (Exception ex)
            {
                try
                {
                    log.Error("ConnectCallback", UserService.username, "Dns url:" + DnsUrl + ";Ip port:" + DnsUrl + ";Ip address:" + ipAddress.ToString(), "",ex);
                    // Disconnect stops the send and receive timers; the connection timer restarted
                    // on the next line then calls Connect on its tick.
                    Disconnect();
                    connectionTimer.Start();
                }
                catch(Exception e)
                {
                    log.Error("ConnectCallback", UserService.username, "Dns url:" + DnsUrl + ";Ip port:" + DnsUrl + ";Ip address:" + ipAddress.ToString(), "Only connect and disconnect",e);
                }
            }
        }

        /// <summary>
        /// Stops the send and receive timers but not the connection timer, so after a disconnect
        /// the periodic check still reconnects.
        /// </summary>
        public void Disconnect()
        {
            try
            {
                sendTimer.Stop();
                receiveTimer.Stop();
                if (socket != null)
                {
                    // Shutdown is called only on a connected socket; Close is called in every case
                    // and releases the socket.
                    if (socket.Connected)
                    {
                        socket.Shutdown(SocketShutdown.Both);
                    }
                    socket.Close();
                }
                log.Debug("Disconnect", UserService.username, "Dns url:" + DnsUrl + ";Ip port:" + DnsUrl + ";Ip address:" + ipAddress.ToString(), "Success");
            }
            catch (Exception ex)
            {
                log.Error("Disconnect", UserService.username, "Dns url:" + DnsUrl + ";Ip port:" + DnsUrl + ";Ip address:" + ipAddress.ToString(), "",ex);
            }
        }

        /// <summary>
        /// Socket.Poll with SelectRead waits 1000 microseconds and returns true when data can be
        /// read or the connection was closed; true together with zero available bytes means the
        /// peer closed. Example: peer closed gives Poll true and Available 0, so the result is
        /// false; data waiting or nothing happening gives true.
        /// </summary>
        public bool IsOpen()
        {
            try
            {
                bool result = !(socket.Poll(1000, SelectMode.SelectRead) && socket.Available == 0);
                log.Debug("IsOpen", UserService.username, "Dns url:" + DnsUrl + ";Ip port:" + DnsUrl + ";Ip address:" + ipAddress.ToString(), "Success");
                return result;
            }
            catch (Exception ex)
            {
                log.Error("IsOpen", UserService.username, "Dns url:" + DnsUrl + ";Ip port:" + DnsUrl + ";Ip address:" + ipAddress.ToString(), "",ex);
                // Unlike the other methods, this one rethrows after logging, so callers see
                // failures, including a null socket.
                throw ex;
            }
        }

        /// <summary>
        /// Posts one asynchronous read into a fresh state object; ReceiveCallback calls this again
        /// after each read, so one read is always pending while data keeps arriving.
        /// </summary>
        private void Receive(Socket client)
        {
            try
            {
                TcpIpStateObject state = new TcpIpStateObject();
                state.workSocket = client;
                client.BeginReceive(state.buffer, 0, TcpIpStateObject.BufferSize, 0, new AsyncCallback(ReceiveCallback), state);
                log.Debug("Receive", UserService.username, "Dns url:" + DnsUrl + ";Ip port:" + DnsUrl + ";Ip address:" + ipAddress.ToString(), "Success");
            }
            catch (Exception ex)
            {
                log.Error("Receive", UserService.username, "Dns url:" + DnsUrl + ";Ip port:" + DnsUrl + ";Ip address:" + ipAddress.ToString(), "",ex);
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread for each completed read; a read of zero bytes means the
        /// peer closed the connection, so it disconnects instead of reading again.
        /// </summary>
        private void ReceiveCallback(IAsyncResult ar)
        {
            try
            {
                TcpIpStateObject state = (TcpIpStateObject)ar.AsyncState;
                Socket socket = state.workSocket;
                int bytesRead = socket.EndReceive(ar);
                if (bytesRead > 0)
                {
                    // A packet is its head, its length byte and that many bytes; a read may hold part of one or several
                    foreach (byte data in state.buffer.Take(bytesRead))
                    {
                        // While no packet is being assembled, any byte that is not the head byte
                        // of some controller's interface is skipped, so framing picks up again at
                        // the next head after stray bytes.
                        if (receivedBytes.Count == 0 && !Controllers.Any(c => c.Interface.Head == data))
                        {
                            continue;
                        }
                        receivedBytes.Add(data);
                        // receivedBytes[1] is the length byte, so a packet is complete when the
                        // count equals that value plus 2; for example, a length byte of 7
                        // completes the packet at its ninth byte, and any following bytes in the
                        // same read start a new packet.
                        if (receivedBytes.Count > 1 && receivedBytes.Count == receivedBytes[1] + 2)
                        {
                            // The lock is needed because the receive timer removes packets from
                            // this list on the dispatcher thread while this callback runs on a
                            // pool thread.
                            lock (receivedPackets)
                            {
                                receivedPackets.Add(receivedBytes);
                            }
                            // A new list is made instead of clearing the old one, because the old
                            // list now belongs to receivedPackets.
                            receivedBytes = new List<byte>();
                        }
                    }
                    receiveDone.Set();
                    // Posts the next read; if an exception is thrown above, this line is skipped
                    // and no new read is started.
                    Receive(socket);
                }
                else
                {
                    Disconnect();
                }
                log.Debug("ReceiveCallback", UserService.username, "Dns url:" + DnsUrl + ";Ip port:" + DnsUrl + ";Ip address:" + ipAddress.ToString(), "Success");
            }
            catch (Exception ex)
            {
                log.Error("ReceiveCallback", UserService.username, "Dns url:" + DnsUrl + ";Ip port:" + DnsUrl + ";Ip address:" + ipAddress.ToString(), "",ex);
            }
        }

        /// <summary>
        /// Starts an asynchronous send of a packet built by a controller interface; if BeginSend
        /// throws, the connection is torn down and Connect is called at once.
        /// </summary>
        private void Send(Socket client, byte[] data)
        {
            try
            {
                client.BeginSend(data, 0, data.Length, 0,new AsyncCallback(SendCallback), client);
                log.Debug("Send", UserService.username, "Dns url:" + DnsUrl + ";Ip port:" + DnsUrl + ";Ip address:" + ipAddress.ToString() + ";Data:" + BitConverter.ToString(data ?? System.Text.Encoding.ASCII.GetBytes("null")), "Success");
            }
            catch (Exception ex)
            {
                try
                {
                    log.Error("Send", UserService.username, "Dns url:" + DnsUrl + ";Ip port:" + DnsUrl + ";Ip address:" + ipAddress.ToString(), "",ex);
                    Disconnect();
                    Connect();
                }
                catch(Exception e)
                {
                    log.Error("Send", UserService.username, "Dns url:" + DnsUrl + ";Ip port:" + DnsUrl + ";Ip address:" + ipAddress.ToString(), "Only connect and disconnect",e);
                }
            }
        }

        /// <summary>
        /// Finishes the asynchronous send started by Send; errors are only logged here and do not
        /// start a reconnect.
        /// </summary>
        private void SendCallback(IAsyncResult ar)
        {
            try
            {
                Socket client = (Socket)ar.AsyncState;
                client.EndSend(ar);
                sendDone.Set();
                log.Debug("SendCallback", UserService.username, "Dns url:" + DnsUrl + ";Ip port:" + DnsUrl + ";Ip address:" + ipAddress.ToString(), "");
            }
            catch (Exception ex)
            {
                log.Error("SendCallback", UserService.username, "Dns url:" + DnsUrl + ";Ip port:" + DnsUrl + ";Ip address:" + ipAddress.ToString(), "",ex);
            }
        }

        /// <summary>
        /// Appends a command to the tail of the queue without checking for duplicates; the send
        /// timer sends it once it reaches the front and its controller is not waiting.
        /// </summary>
        public void AddCommand(ControllerCommandType command, byte nodeId, int userId = 0, int card1Part = 0, int card2Part = 0, int pin = 0, AuthenticationByte authentication = AuthenticationByte.Card)
        {
            try
            { 
                ControllerCommandViewModel addedCommand = new ControllerCommandViewModel() { Command = command, NodeId = nodeId, UserId = userId, Card1Part = card1Part, Card2Part = card2Part, Pin = pin, Authentication = authentication };
                commands.Add(addedCommand);
                log.Debug("AddCommand", UserService.username, "Command:" + addedCommand.ToString(), "Success");
            }
            catch (Exception ex)
            {
                log.Error("AddCommand", UserService.username, "Type:" + command 
                    + ";NodeId:" + nodeId
                    + ";UserId:" + userId
                    + ";Card1Part:" + card1Part
                    + ";Card2Part:" + card2Part
                    + ";Pin:" + pin
                    + ";Authentication type:" + authentication, "", ex);
            }
        }

        /// <summary>
        /// Handles at most one packet per 200 ms tick: it finds the controller the packet came from
        /// and, for an echo, reports the result of the last command, or for an event, stores the
        /// event and queues the next poll command.
        /// </summary>
        private void ReceiveTimer_Tick(object sender, EventArgs e)
        {
            try
            { 
                if (receivedPackets.Count != 0)
                {
                    lock (receivedPackets)
                    {
                        List<byte> packet = receivedPackets.First();
                        // Packets shorter than 6 bytes are removed without parsing, because the
                        // code below reads packet[4] and passes the packet to the interface
                        // parsers.
                        if (packet.Count < 6)
                        {
                            receivedPackets.RemoveAt(0);
                            return;
                        }
                        CurrentControllerViewModel controller;
                        bool zeroAck = false;
                        // A reply with byte 4 equal to zero after a RemoveOldestEvent is assigned
                        // to an AR721HV3 controller: the one whose node matches the last command,
                        // or else the first AR721HV3 in the list. zeroAck then forces the echo
                        // branch.
                        if (packet[4] == 0 && lastCommand.Command == ControllerCommandType.RemoveOldestEvent && Controllers.Any(c => c.Type == ControllerType.AR721HV3))
                        {
                            controller = Controllers.FirstOrDefault(c => c.Type == ControllerType.AR721HV3 && c.NodeId == lastCommand.NodeId);
                            if (controller == null)
                            {
                                controller = Controllers.FirstOrDefault(c => c.Type == ControllerType.AR721HV3);
                            }
                            zeroAck = true;
                        }
                        else
                            controller = Controllers.FirstOrDefault(c => c.NodeId == c.Interface.GetNodeID(packet));
                        if (controller != null)
                        {
                            // The single | evaluates both operands, so IsEchoHead is called even
                            // in the zero-ack case.
                            if (controller.Interface.IsEchoHead(packet) | zeroAck)
                            {
                                // An ACK is reported to the status area only for card commands;
                                // this assumes the reply answers lastCommand, meaning the most
                                // recently sent command.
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
                                            App.UpdateWorker(controller.Name + " - " + lastCommand.UserId.ToString() + Employees.SynCards_WritenSuccessfully, 1);
                                        }
                                        else if (lastCommand.Command == ControllerCommandType.RemoveCardFromSync)
                                        {
                                            App.UpdateWorker(controller.Name + " - " + lastCommand.UserId.ToString() + Employees.SynCards_RemovedSuccessfully, 1);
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
                                            App.UpdateWorker(controller.Name + " - " + lastCommand.UserId.ToString() + Employees.SynCards_WritenUnsuccessfully, 1);
                                        }
                                        else if (lastCommand.Command == ControllerCommandType.RemoveCardFromSync)
                                        {
                                            App.UpdateWorker(controller.Name + " - " + lastCommand.UserId.ToString() + Employees.SynCards_RemovedUnsuccessfully, 1);
                                        }
                                    }
                                }
                                else
                                {
                                    var code = controller.Interface.GetEchoCode(packet);
                                    var data = controller.Interface.EchoData;
                                }
                                // Any echo clears the waiting flag so the send timer can send the
                                // next command, and it resets the activity level to Excellent.
                                controller.WaitingNewData = false;
                                controller.CommunicationActivity = ControllerCommunicationActivity.Excellent;
                                log.Debug("ReceiveTimer_Tick", UserService.username, "Total packets:" + receivedPackets.Count + ";Last command:" + lastCommand?.ToString() + ";Controller:" + controller + ";Packet:" + BitConverter.ToString(packet.ToArray()) + ";Zero ACK:" + zeroAck, "Success: echo received");
                            }
                            else if (controller.Interface.IsDataHead(packet))
                            {
                                bool sameEvent = false;
                                // Packets whose code is power-on or alarm are not stored as
                                // events, but sameEvent stays false, so they still take the remove
                                // branch below and are cleared from the controller.
                                if(controller.Interface.GetEchoCode(packet) != controller.Interface.FunctionPowerON && controller.Interface.GetEchoCode(packet) != controller.Interface.AlarmEvent)
                                {
                                    ParsedEventViewModel newEvent = controller.Interface.ParseEvent(packet, ControllerDataPacketType.Standard);
                                    newEvent.Controller = controller.Name;
                                    if (controller.IsExtender)
                                        newEvent.Type = EventType.Extender;
                                    // EventService.NewEvent reports whether the event repeats a
                                    // stored one; a null result sets nothing here and still leads
                                    // to removal.
                                    EventViewModel addedEvent = EventService.NewEvent(newEvent);
                                    if (addedEvent != null && addedEvent.EventValidity == EventValidityType.Same)
                                    {
                                        sameEvent = true;
                                    }
                                    else if (addedEvent != null)
                                    {
                                        newEvent.Employee = addedEvent.Employee;
                                        newEvent.Type = addedEvent.Type;
                                        events.Events.Insert(0, addedEvent);
                                        // Controllers other than AR721HV3 also get a command that
                                        // shows the accepted event on their display.
                                        if (controller.Type != ControllerType.AR721HV3)
                                            commands.Add(new ControllerCommandViewModel() { Command = ControllerCommandType.WriteEventOnDisplay, NodeId = controller.NodeId, Event = newEvent });
                                    }
                                }
                                // A repeated event is fetched again instead of removed while
                                // SameCounter is above zero. Example: with the counter at 30,
                                // thirty Same replies each queue a GetOldestEvent and count down
                                // to 0; the next Same reply takes the else branch, removes the
                                // event and resets the counter to 30.
                                if(sameEvent && controller.SameCounter > 0)
                                {
                                    commands.Add(new ControllerCommandViewModel() { Command = ControllerCommandType.GetOldestEvent, NodeId = controller.NodeId });
                                    controller.WaitingNewData = false;
                                    controller.CommunicationActivity = ControllerCommunicationActivity.Excellent;
                                    controller.SameCounter--;
                                    log.Warn("ReceiveTimer_Tick", UserService.username, "Total packets:" + receivedPackets.Count + ";Last command:" + lastCommand?.ToString() + ";Controller:" + controller + ";Packet:" + BitConverter.ToString(packet.ToArray()), "Same data received");
                                }
                                else
                                {
                                    commands.Add(new ControllerCommandViewModel() { Command = ControllerCommandType.RemoveOldestEvent, NodeId = controller.NodeId });
                                    controller.WaitingNewData = false;
                                    controller.CommunicationActivity = ControllerCommunicationActivity.Excellent;
                                    controller.SameCounter = sameMax;
                                    log.Debug("ReceiveTimer_Tick", UserService.username, "Total packets:" + receivedPackets.Count + ";Last command:" + lastCommand?.ToString() + ";Controller:" + controller + ";Packet:" + BitConverter.ToString(packet.ToArray()), "Success: data received");
                                }
                            }
                        }
                        // The handled packet is removed inside the same lock whether or not a
                        // controller matched it.
                        receivedPackets.RemoveAt(0);
                    }
                }
            }
            catch (Exception ex)
            {
                // Repeats the controller lookup only to write a detailed error log; a failure
                // while doing that is caught by the inner catch.
                try
                {
                    if (receivedPackets.Count > 0 && receivedPackets.FirstOrDefault() != null)
                    {
                        List<byte> packet = receivedPackets.First();
                        if (packet.Count < 5)
                        {
                            log.Error("ReceiveTimer_Tick", UserService.username, "Total packets:" + receivedPackets.Count + ";Last command:" + lastCommand?.ToString() + ";Controller:N/A;First packet:" + BitConverter.ToString(receivedPackets.FirstOrDefault().ToArray()), "Packet less that 5", ex);
                        }
                        CurrentControllerViewModel controller;
                        if (packet[4] == 0 && lastCommand.Command == ControllerCommandType.RemoveOldestEvent && Controllers.Any(c => c.Type == ControllerType.AR721HV3))
                        {
                            controller = Controllers.FirstOrDefault(c => c.Type == ControllerType.AR721HV3 && c.NodeId == lastCommand.NodeId);
                            if (controller == null)
                            {
                                controller = Controllers.FirstOrDefault(c => c.Type == ControllerType.AR721HV3);
                            }
                        }
                        else
                            controller = Controllers.FirstOrDefault(c => c.NodeId == c.Interface.GetNodeID(packet));
                        log.Error("ReceiveTimer_Tick", UserService.username, "Total packets:" + receivedPackets.Count + ";Last command:" + lastCommand?.ToString() + ";Controller:" + controller + ";First packet:" + BitConverter.ToString(receivedPackets.FirstOrDefault().ToArray()), "", ex);
                    }
                    else
                    {
                        log.Error("ReceiveTimer_Tick", UserService.username, "Total packets:" + receivedPackets.Count + ";Last command:" + lastCommand?.ToString() + ";Controller: N/A;First packet:null", "", ex);
                    }
                }
                catch(Exception exc)
                {
                    log.Error("ReceiveTimer_Tick", UserService.username, "Dns url:" + DnsUrl + ";Ip port:" + DnsUrl + ";Ip address:" + ipAddress.ToString(), "When getting parameters",exc);
                }

                // The front packet is removed after logging, so a packet that throws is not
                // processed again on every later tick.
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
        /// Every 500 ms this sends at most one command, or refills the empty queue with one poll
        /// command per controller; while a controller waits for a reply, its command stays at the
        /// front and blocks the whole queue.
        /// </summary>
        private void SendTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                if (commands.Count != 0)
                {
                    // A command whose NodeId matches no controller is dropped, so it cannot block
                    // the queue.
                    var controller = Controllers.FirstOrDefault(c => c.NodeId == commands.First().NodeId);
                    if (controller == null)
                    {
                        log.Warn("SendTimer_Tick", UserService.username, "NodeId:" + commands.First().NodeId, "Controller is null");
                        commands.RemoveAt(0);
                        return;
                    }
                    // RemoveAllEvents skips the offline and waiting checks, so it is sent even to
                    // a controller that is offline or waiting.
                    if (commands.First().Command != ControllerCommandType.RemoveAllEvents)
                    {
                        // Commands for an Offline controller are discarded; when the queue is
                        // empty, the refill below gives such a controller a SetRTC and sets it
                        // back to Slow.
                        if (controller.CommunicationActivity == ControllerCommunicationActivity.Offline)
                        {
                            log.Warn("SendTimer_Tick", UserService.username, "NodeId:" + commands.First().NodeId + ";Controller:" + controller, "Controller is offline");
                            commands.RemoveAt(0);
                            controller.WaitingNewData = false;
                            return;
                        }
                        if (controller.WaitingNewData)
                        {
                            // CommandDelay counts the ticks of grace after a send; once it reaches
                            // 0, each further waiting tick moves CommunicationActivity to its next
                            // enum value. Example: GetOldestEvent sets the delay to 1, so the
                            // first waiting tick lowers it to 0 and the second one changes the
                            // activity.
                            if (controller.CommandDelay != 0)
                                controller.CommandDelay--;
                            else
                                controller.CommunicationActivity++;
                            log.Debug("SendTimer_Tick", UserService.username, "NodeId:" + commands.First().NodeId + ";Controller:" + controller, "Controller waiting data");
                            return;
                        }
                    }
                    lock (lastCommand)
                    {
                        lastCommand = commands.First();
                        // Normal commands are taken off the front. RemoveAllEvents removes itself
                        // together with every other queued command for the same node, so polls
                        // queued before the clear are not sent.
                        if (lastCommand.Command != ControllerCommandType.RemoveAllEvents)
                        {
                            commands.RemoveAt(0);
                        }
                        else
                        {
                            foreach (var item in commands.ToList())
                            {
                                if (item.NodeId == controller.NodeId)
                                {
                                    commands.Remove(item);
                                }
                            }
                        }
                        // Each case sets how many ticks of grace the controller gets before its
                        // activity level changes, then sends the packet its interface builds;
                        // RemoveAllCards gets 300 ticks, about 150 seconds at 500 ms.
                        switch (lastCommand.Command)
                        {
                            case ControllerCommandType.GetOldestEvent:
                                controller.CommandDelay = 1;
                                Send(socket, controller.Interface.GetOldestEvent(controller.NodeId, ControllerDataPacketType.Standard));
                                break;
                            case ControllerCommandType.RemoveOldestEvent:
                                controller.CommandDelay = 1;
                                Send(socket, controller.Interface.RemoveOldestEvent(controller.NodeId, ControllerDataPacketType.Standard));
                                break;
                            case ControllerCommandType.RemoveAllEvents:
                                controller.CommandDelay = sameMax;
                                Send(socket, controller.Interface.RemoveAllEvents(controller.NodeId, ControllerDataPacketType.Standard));
                                break;
                            case ControllerCommandType.SetParametars:
                                controller.CommandDelay = 3;
                                Send(socket, controller.Interface.SetParametars(controller.NodeId, ControllerDataPacketType.Standard));
                                break;
                            case ControllerCommandType.SetRTC:
                                controller.CommandDelay = 1;
                                Send(socket, controller.Interface.SetRTC(controller.NodeId, ControllerDataPacketType.Standard));
                                break;
                            case ControllerCommandType.WriteCard:
                            case ControllerCommandType.WriteCardFromSync:
                                controller.CommandDelay = 3;
                                Send(socket, controller.Interface.WriteCard(lastCommand.UserIdByte, lastCommand.Card1PartByte, lastCommand.Card2PartByte, lastCommand.PinByte, lastCommand.Authentication, controller.NodeId, ControllerDataPacketType.Standard));
                                break;
                            case ControllerCommandType.RemoveCard:
                            case ControllerCommandType.RemoveCardForWrite:
                            case ControllerCommandType.RemoveCardFromSync:
                                controller.CommandDelay = 3;
                                Send(socket, controller.Interface.RemoveCard(lastCommand.UserIdByte, controller.NodeId, ControllerDataPacketType.Standard));
                                break;
                            case ControllerCommandType.RemoveAllCards:
                                controller.CommandDelay = 300;
                                Send(socket, controller.Interface.RemoveAllCard(controller.NodeId, ControllerDataPacketType.Standard));
                                break;
                            case ControllerCommandType.WriteEventOnDisplay:
                                controller.CommandDelay = 3;
                                Send(socket, controller.Interface.WriteEventOnDisplay(controller.NodeId, ControllerDataPacketType.Standard, lastCommand.Event));
                                break;
                            // Testing sends nothing, but the controller is still marked as waiting
                            // below, so it holds the queue until the delay rules run out.
                            case ControllerCommandType.Testing:
                                break;
                            // Any other command type is replaced by GetOldestEvent, and
                            // lastCommand is updated to match so that the reply is read correctly.
                            default:
                                controller.CommandDelay = 1;
                                lastCommand = new ControllerCommandViewModel() { Command = ControllerCommandType.GetOldestEvent, NodeId = controller.NodeId };
                                Send(socket, controller.Interface.GetOldestEvent(controller.NodeId, ControllerDataPacketType.Standard));
                                break;
                        }
                        log.Debug("SendTimer_Tick", UserService.username, "Total commands:" + commands.Count + ";Last command:" + lastCommand?.ToString() + ";Controller:" + controller, "Success: packet sent");
                    }
                    // Set after every send; it is cleared only when the receive timer handles an
                    // echo or data packet from this controller.
                    controller.WaitingNewData = true;
                }
                else
                {
                    // With the queue empty, every controller gets one command, so polling never
                    // stops: SetRTC plus a move back to Slow for Offline controllers, and
                    // GetOldestEvent for all the others.
                    foreach (var item in Controllers)
                    {
                        if (item.CommunicationActivity == ControllerCommunicationActivity.Offline)
                        {
                            commands.Add(new ControllerCommandViewModel() { Command = ControllerCommandType.SetRTC, NodeId = item.NodeId });
                            item.CommunicationActivity = ControllerCommunicationActivity.Slow;
                        }
                        else
                        {
                            commands.Add(new ControllerCommandViewModel() { Command = ControllerCommandType.GetOldestEvent, NodeId = item.NodeId });
                        }
                    }
                    log.Debug("SendTimer_Tick", UserService.username, "Total commands:" + commands.Count, "Success: Added commands for controllers");
                }
            }
            catch (Exception ex)
            {
                // Only logs the failure; the command at the front stays in the queue and is tried
                // again on the next tick.
                try
                {
                    if (commands.Count > 0 && commands.FirstOrDefault() != null)
                    {
                        var controller = Controllers.FirstOrDefault(c => c.NodeId == commands.First().NodeId);
                        log.Error("SendTimer_Tick", UserService.username, "Total commands:" + commands.Count + ";Command:" + commands.First() + ";Last command:" + lastCommand?.ToString() + ";Controller:" + (controller != null ? controller.ToString() : null), "", ex);
                    }
                    else
                    {
                        log.Error("SendTimer_Tick", UserService.username, "Total commands:" + commands.Count + ";Command: N/A;Last command:" + lastCommand?.ToString() + ";Controller: N/A", "", ex);
                    }
                }
                catch(Exception exc)
                {
                    log.Error("SendTimer_Tick", UserService.username, "Dns url:" + DnsUrl + ";Ip port:" + DnsUrl + ";Ip address:" + ipAddress.ToString(), "When getting parameters",exc);
                }
            }
        }

        /// <summary>
        /// Runs every 1750 ms; if the socket is null or not connected, it stops sending and
        /// receiving and calls Connect, which stops this timer until the connect attempt succeeds
        /// or fails.
        /// </summary>
        private void ConnectionTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                // Socket.Connected reflects the last send or receive, so a dropped connection may
                // be seen only after an operation on it has failed.
                if (socket?.Connected != true)
                {
                    sendTimer.Stop();
                    receiveTimer.Stop();
                    Connect();
                    log.Debug("ConnectionTimer_Tick", UserService.username, "Dns url:" + DnsUrl + ";Ip port:" + DnsUrl + ";Ip address:" + ipAddress?.ToString(), "Success: socket not connected");
                }
                else
                    log.Debug("ConnectionTimer_Tick", UserService.username, "Dns url:" + DnsUrl + ";Ip port:" + DnsUrl + ";Ip address:" + ipAddress.ToString(), "Success: socket is connected");
            }
            catch(Exception ex)
            {
                log.Error("ConnectionTimer_Tick", UserService.username, "Dns url:" + DnsUrl + ";Ip port:" + DnsUrl + ";Ip address:" + ipAddress?.ToString(), "",ex);
            }
        }
    }
}
