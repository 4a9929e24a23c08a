/*
 * Keeps one TCP connection to a controller endpoint and runs a command-and-reply loop over it for
 * every controller in Controllers. The constructor sets up three DispatcherTimers and calls
 * Connect, and ConnectCallback starts the timers once the socket is up. Socket receive callbacks
 * cut the byte stream into packets and put them on receivedPackets. ReceiveTimer_Tick hands each
 * packet to ProcessPacket on a thread-pool task, which matches it to a controller, records events
 * and posts follow-up commands through the dispatcher. SendTimer_Tick sends the head of the
 * commands list once per tick, and ConnectionTimer_Tick reconnects whenever the socket is not
 * connected.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Threading;
using System.Threading.Tasks;
using WorkingHours.DAL;
using WorkingHours.Services;
using WorkingHours.ViewModels;

namespace WorkingHours.Communications
{
	public class IpCommunication
	{
		private readonly LoggerService log = new LoggerService(log4net.LogManager.GetLogger("IpCommunication"));

		private WorkingHoursDBContext db = new WorkingHoursDBContext();
		/// <summary>
		/// Holds complete packets. Socket callback threads add to it and ReceiveTimer_Tick on the
		/// dispatcher thread takes from it, which is why it is a concurrent queue.
		/// </summary>
		private ConcurrentQueue<List<byte>> receivedPackets = new ConcurrentQueue<List<byte>>();
		/// <summary>
		/// Holds the bytes of the packet being assembled. It persists across reads so that a packet
		/// split over several receives is joined. ConnectCallback clears it so a new connection
		/// does not continue a stale fragment.
		/// </summary>
		private List<byte> receivedBytes = new List<byte>();
		/// <summary>
		/// All three are DispatcherTimers created with this instance, so their Tick handlers run on
		/// the dispatcher of the thread that built the object.
		/// </summary>
		private DispatcherTimer sendTimer = new DispatcherTimer();
		private DispatcherTimer receiveTimer = new DispatcherTimer();
		private DispatcherTimer connectionTimer = new DispatcherTimer();

		/// <summary>
		/// View model whose Events list gets each new event at the top; inserts are always posted
		/// to the dispatcher.
		/// </summary>
		private CurrentEventsViewModel events;
		/// <summary>
		/// Outgoing command queue, sent from its head by SendTimer_Tick. It is a plain List, so
		/// ProcessPacket adds to it through the dispatcher rather than from its worker task.
		/// </summary>
		private List<ControllerCommandViewModel> commands = new List<ControllerCommandViewModel>();
		/// <summary>
		/// The command most recently sent. ProcessPacket reads it to word ACK and NACK reports and
		/// to choose a controller for zero-ACK replies. It starts as GetOldestEvent, so it is never
		/// null before the first send.
		/// </summary>
		private ControllerCommandViewModel lastCommand = new ControllerCommandViewModel { Command = ControllerCommandType.GetOldestEvent };
		/// <summary>
		/// Guards lastCommand between SendTimer_Tick, which replaces it, and the posted report
		/// actions that read it.
		/// </summary>
		private readonly object lastCommandLock = new object();
		private Socket socket;

		/// <summary>
		/// One limit with three uses: the number of re-reads of a repeated event before it is
		/// removed anyway, the tick delay after RemoveAllEvents, and ten times that delay after
		/// RemoveAllCards.
		/// </summary>
		private const int sameMax = 30;

		/// <summary>
		/// Every controller reached through this one socket; incoming packets are matched to an
		/// entry by node id.
		/// </summary>
		public List<CurrentControllerViewModel> Controllers { get; set; }
		/// <summary>
		/// IPv4 address held as a long. It is passed straight to IPEndPoint and formatted for logs
		/// by CommunicationService.LongToIPAddress.
		/// </summary>
		public long IpAddress { get; set; }
		public int IpPort { get; set; }

		/// <summary>
		/// Only configures the timers; none of them runs until ConnectCallback succeeds. If the
		/// controller has no IpPort, .Value throws and the catch logs it. Connect is then never
		/// called and the instance stays idle.
		/// </summary>
		public IpCommunication(CurrentControllerViewModel controller, CurrentEventsViewModel events)
		{
			try
			{
				Controllers = new List<CurrentControllerViewModel> { controller };
				IpAddress = controller.IpAddress;
				IpPort = controller.IpPort.Value;
				this.events = events;

				// Timers: split sending and receiving to speed up parallel work
				this.sendTimer.Tick += SendTimer_Tick;
				// At 500 ms per send tick, a CommandDelay of n gives a controller about n × 0.5 s
				// to reply before SendTimer_Tick starts stepping its CommunicationActivity. For
				// example, the RemoveAllCards delay of 300 ticks allows about 150 s.
				this.sendTimer.Interval = new TimeSpan(0, 0, 0, 0, 500);

				this.receiveTimer.Tick += ReceiveTimer_Tick;
				this.receiveTimer.Interval = new TimeSpan(0, 0, 0, 0, 200);

				this.connectionTimer.Tick += ConnectionTimer_Tick;
				this.connectionTimer.Interval = new TimeSpan(0, 0, 0, 0, 1750);

				Connect();

				log.Info(nameof(IpCommunication), Services.UserService.username, "Controller:" + controller, "Success");
			}
			catch (Exception e)
			{
				log.Error(nameof(IpCommunication), Services.UserService.username, $"Ip address:{CommunicationService.LongToIPAddress(IpAddress)};Ip port:{IpPort}", "", e);
			}
		}

		/// <summary>
		/// Starts an asynchronous connect and returns at once; ConnectCallback completes it. The
		/// connection timer is stopped first so no check fires mid-connect, and either
		/// ConnectCallback or the catch here restarts it. With no controllers the method returns
		/// with the timer still stopped, so no further reconnect attempts follow.
		/// </summary>
		public void Connect()
		{
			try
			{
				connectionTimer.Stop();
				if (Controllers.Count == 0)
				{
					return;
				}

				var endPoint = new IPEndPoint(IpAddress, IpPort);

				// A new socket is created on each attempt because a closed socket cannot be
				// connected again.
				socket = new Socket(SocketType.Stream, ProtocolType.Tcp);
				socket.BeginConnect(endPoint, ConnectCallback, socket);

				// Queues one SetRTC per controller, unless one is already waiting, so repeated
				// reconnects do not pile up duplicates. Resetting WaitingNewData keeps a command
				// left unanswered on the old socket from blocking the queue.
				foreach (var controller in Controllers)
				{
					if (!commands.Any(c => c.Command == ControllerCommandType.SetRTC && c.NodeId == controller.NodeId))
					{
						commands.Add(new ControllerCommandViewModel { Command = ControllerCommandType.SetRTC, NodeId = controller.NodeId });
					}

					controller.CommunicationActivity = ControllerCommunicationActivity.Slow;
					controller.WaitingNewData = false;
				}

				log.Debug(nameof(Connect), Services.UserService.username, $"Ip address:{CommunicationService.LongToIPAddress(IpAddress)};Ip port:{IpPort}", "Success");
			}
			catch (Exception e)
			{
				log.Error(nameof(Connect), Services.UserService.username, $"Ip address:{CommunicationService.LongToIPAddress(IpAddress)};Ip port:{IpPort}", "", e);
				connectionTimer.Start();
			}
		}
		/// <summary>
		/// Runs on a thread-pool thread when the connect attempt ends. On success it starts all
		/// three timers, drops any half-assembled packet and arms the first receive. On failure it
		/// closes the socket and restarts the connection timer so that ConnectionTimer_Tick
		/// retries.
		/// </summary>
		private void ConnectCallback(IAsyncResult ar)
		{
			try
			{
				var client = (Socket)ar.AsyncState;

				// EndConnect throws when the attempt failed, which sends control to the catch.
				client.EndConnect(ar);
				Console.WriteLine("Socket connected to {0}", client.RemoteEndPoint.ToString());

				this.sendTimer.Start();
				this.receiveTimer.Start();
				this.connectionTimer.Start();
				receivedBytes.Clear();
				Receive(socket);

				log.Debug(nameof(ConnectCallback), Services.UserService.username, $"Ip address:{CommunicationService.LongToIPAddress(IpAddress)};Ip port:{IpPort}", "Success");
			}
			catch (Exception e)
			{
				try
				{
					log.Error(nameof(ConnectCallback), Services.UserService.username, $"Ip address:{CommunicationService.LongToIPAddress(IpAddress)};Ip port:{IpPort}", "", e);
					Disconnect();
					connectionTimer.Start();
				}
				catch (Exception ex)
				{
					log.Error(nameof(ConnectCallback), Services.UserService.username, $"Ip address:{CommunicationService.LongToIPAddress(IpAddress)};Ip port:{IpPort}", "Only connect and disconnect", ex);
				}
			}
		}

		/// <summary>
		/// Stops the send and receive timers but leaves connectionTimer running, so its next tick
		/// sees a closed socket and reconnects. Shutdown is attempted only while the socket is
		/// connected; Close runs either way.
		/// </summary>
		public void Disconnect()
		{
			try
			{
				this.sendTimer.Stop();
				this.receiveTimer.Stop();
				if (socket != null)
				{
					if (socket.Connected)
					{
						socket.Shutdown(SocketShutdown.Both);
					}
					socket.Close();
				}

				log.Debug(nameof(Disconnect), Services.UserService.username, $"Ip address:{CommunicationService.LongToIPAddress(IpAddress)};Ip port:{IpPort}", "Success");
			}
			catch (Exception e)
			{
				log.Error(nameof(Disconnect), Services.UserService.username, $"Ip address:{CommunicationService.LongToIPAddress(IpAddress)};Ip port:{IpPort}", "", e);
			}
		}

		/// <summary>
		/// Poll waits up to 1000 µs (1 ms). A socket that is readable with zero bytes available
		/// means the peer has closed, so that case returns false and every other state returns
		/// true. Errors are logged and rethrown to the caller.
		/// </summary>
		public bool IsOpen()
		{
			try
			{
				var isOpen = !(socket.Poll(1000, SelectMode.SelectRead) && (socket.Available == 0));

				log.Debug(nameof(IsOpen), Services.UserService.username, $"Ip address:{CommunicationService.LongToIPAddress(IpAddress)};Ip port:{IpPort}", "Success");

				return isOpen;
			}
			catch (Exception e)
			{
				log.Error(nameof(IsOpen), Services.UserService.username, $"Ip address:{CommunicationService.LongToIPAddress(IpAddress)};Ip port:{IpPort}", "", e);

				throw e;
			}
		}

		/// <summary>
		/// Arms one asynchronous read into a fresh TcpIpStateObject buffer. ReceiveCallback re-arms
		/// it after each read, which gives a chain of reads for the life of the connection. If
		/// arming fails, the socket is closed and the connection timer reconnects.
		/// </summary>
		private void Receive(Socket client)
		{
			try
			{
				var state = new TcpIpStateObject();
				state.workSocket = client;

				client.BeginReceive(state.buffer, 0, TcpIpStateObject.BufferSize, 0, new AsyncCallback(ReceiveCallback), state);

				log.Debug(nameof(Receive), Services.UserService.username, $"Ip address:{CommunicationService.LongToIPAddress(IpAddress)};Ip port:{IpPort}", "Success");
			}
			catch (Exception e)
			{
				log.Error(nameof(Receive), Services.UserService.username, $"Ip address:{CommunicationService.LongToIPAddress(IpAddress)};Ip port:{IpPort}", "", e);
				try
				{
					Disconnect();
				}
				catch (Exception ex)
				{
					log.Error(nameof(Receive), Services.UserService.username, $"Ip address:{CommunicationService.LongToIPAddress(IpAddress)};Ip port:{IpPort}", "Reconnect attempt failed", ex);
				}
			}
		}

		/// <summary>
		/// Runs on a thread-pool thread for each finished read and frames the bytes into packets. A
		/// zero-byte read means the peer closed. Any exception also closes the socket, and the
		/// still-running connection timer then reconnects.
		/// </summary>
		private void ReceiveCallback(IAsyncResult ar)
		{
			try
			{
				var state = (TcpIpStateObject)ar.AsyncState;
				var client = state.workSocket;

				var count = client.EndReceive(ar);
				if (count > 0)
				{
					// A packet is its head, its length byte and that many bytes; a read may hold part of one or several
					foreach (byte data in state.buffer.Take(count))
					{
						// While no packet is open, any byte that is not some controller's head
						// byte is dropped, so framing resynchronises on the next head byte after
						// stray data.
						if (receivedBytes.Count == 0 && !Controllers.Any(c => c.Interface.Head == data))
						{
							continue;
						}
						receivedBytes.Add(data);
						// Byte 1 is the length, so a packet is complete at length + 2 bytes. With
						// 0x04 in byte 1, the packet closes after its sixth byte and the next byte
						// starts a new one. A fresh list replaces the enqueued one so the queued
						// packet is not appended to afterwards.
						if (receivedBytes.Count > 1 && receivedBytes.Count == receivedBytes[1] + 2)
						{
							receivedPackets.Enqueue(receivedBytes);
							receivedBytes = new List<byte>();
						}
					}
					receiveDone.Set();
					// Without this re-arm, no further data would be read from the connection.
					Receive(client);

					log.Debug(nameof(ReceiveCallback), Services.UserService.username, $"Ip address:{CommunicationService.LongToIPAddress(IpAddress)};Ip port:{IpPort}", "Success");
				}
				else
				{
					// Remote closed the connection or the socket has been disconnected.
					// Mark as warning and close the socket; the connection timer reconnects.
					log.Warn(nameof(ReceiveCallback), Services.UserService.username, $"Ip address:{CommunicationService.LongToIPAddress(IpAddress)};Ip port:{IpPort}", "Zero bytes read - remote closed connection");
					try
					{
						Disconnect();
					}
					catch (Exception ex)
					{
						log.Error(nameof(ReceiveCallback), Services.UserService.username, $"Ip address:{CommunicationService.LongToIPAddress(IpAddress)};Ip port:{IpPort}", "Reconnect after remote close failed", ex);
					}
				}
			}
			catch (Exception e)
			{
				log.Error(nameof(ReceiveCallback), Services.UserService.username, $"Ip address:{CommunicationService.LongToIPAddress(IpAddress)};Ip port:{IpPort}", "", e);
				try
				{
					Disconnect();
				}
				catch (Exception ex)
				{
					log.Error(nameof(ReceiveCallback), Services.UserService.username, $"Ip address:{CommunicationService.LongToIPAddress(IpAddress)};Ip port:{IpPort}", "Reconnect attempt failed", ex);
				}
			}
		}

		/// <summary>
		/// Starts an asynchronous write and returns; SendCallback handles completion. If starting
		/// the write throws, the socket is closed and Connect is called straight away instead of
		/// waiting for the connection timer.
		/// </summary>
		private void Send(Socket client, byte[] data)
		{
			try
			{
				client.BeginSend(data, 0, data.Length, 0, new AsyncCallback(SendCallback), client);

				log.Debug(nameof(Send), Services.UserService.username, $"Ip address:{CommunicationService.LongToIPAddress(IpAddress)};Ip port:{IpPort};Data:{BitConverter.ToString(data ?? Encoding.ASCII.GetBytes("null"))}", "Success");
			}
			catch (Exception e)
			{
				try
				{
					log.Error(nameof(Send), Services.UserService.username, $"Ip address:{CommunicationService.LongToIPAddress(IpAddress)};Ip port:{IpPort}", "", e);
					Disconnect();
					Connect();
				}
				catch (Exception ex)
				{
					log.Error(nameof(Send), Services.UserService.username, $"Ip address:{CommunicationService.LongToIPAddress(IpAddress)};Ip port:{IpPort}", "Only connect and disconnect", ex);
				}
			}
		}

		/// <summary>
		/// EndSend raises any write error, which is only logged here. A broken link is detected
		/// later by ReceiveCallback or ConnectionTimer_Tick.
		/// </summary>
		private void SendCallback(IAsyncResult ar)
		{
			try
			{
				var client = (Socket)ar.AsyncState;

				client.EndSend(ar);
				sendDone.Set();

				log.Debug(nameof(SendCallback), Services.UserService.username, $"Ip address:{CommunicationService.LongToIPAddress(IpAddress)};Ip port:{IpPort}", "");
			}
			catch (Exception e)
			{
				log.Error(nameof(SendCallback), Services.UserService.username, $"Ip address:{CommunicationService.LongToIPAddress(IpAddress)};Ip port:{IpPort}", "", e);
			}
		}

		/// <summary>
		/// Appends to the tail of the queue, so the command goes out after everything queued before
		/// it, at one command per send tick. SendTimer_Tick reads the byte forms of the card fields
		/// (UserIdByte and the like) when it builds the packet. The error log masks the pin.
		/// </summary>
		public void AddCommand(ControllerCommandType command, byte nodeId, int userId = 0, int card1Part = 0, int card2Part = 0, int pin = 0, AuthenticationByte authentication = AuthenticationByte.Card)
		{
			try
			{
				var newCommand = new ControllerCommandViewModel
				{
					Command = command,
					NodeId = nodeId,
					UserId = userId,
					Card1Part = card1Part,
					Card2Part = card2Part,
					Pin = pin,
					Authentication = authentication
				};
				commands.Add(newCommand);

				log.Debug(nameof(AddCommand), Services.UserService.username, "Command:" + newCommand, "Success");
			}
			catch (Exception e)
			{
				log.Error(nameof(AddCommand), Services.UserService.username, $"Type:{command};NodeId:{nodeId};UserId:{userId};Card1Part:{card1Part};Card2Part:{card2Part};Pin:***;Authentication type:{authentication}", "", e);
			}
		}

		/// <summary>
		/// Runs every 200 ms on the dispatcher thread. Packets shorter than six bytes are discarded
		/// without processing. Each remaining packet gets its own Task, so packets may be handled
		/// concurrently and in no fixed order.
		/// </summary>
		private void ReceiveTimer_Tick(object sender, EventArgs e)
		{
			try
			{
				// Drain queued packets and dispatch handling to background to keep UI responsive
				while (receivedPackets.TryDequeue(out var packet))
				{
					if (packet == null || packet.Count < 6)
						continue;

					var packetCopy = packet;
					// The task is not awaited; ProcessPacket catches and logs its own errors.
					_ = Task.Run(() => ProcessPacket(packetCopy));
				}
			}
			catch (Exception recvEx)
			{
				// Log queue size and a hex preview of the first packet if available.
				try
				{
					List<byte> firstPacket;
					// Used only on the catch path. It rebuilds the controller choice for the first
					// packet still queued so the error log has more context, and it neither
					// processes nor removes that packet.
					if (receivedPackets.Count > 0 && receivedPackets.TryPeek(out firstPacket) && firstPacket != null)
					{
						CurrentControllerViewModel diagController = null;
						if (firstPacket.Count < 5)
						{
							log.Error(nameof(ReceiveTimer_Tick), Services.UserService.username,
								$"Total packets:{receivedPackets.Count};Last command:{lastCommand}" +
								$";Controller:N/A;First packet:{BitConverter.ToString(firstPacket.ToArray())}",
								"Packet less that 5", recvEx);
						}

						try
						{
							// Mirror controller selection logic used in ProcessPacket for diagnostics
							lock (lastCommandLock)
							{
								if (firstPacket.Count >= 5 && firstPacket[4] == 0x00 &&
									lastCommand.Command == ControllerCommandType.RemoveOldestEvent)
								{
									if (Controllers.Any(c => c.Type == ControllerType.AR721HV3))
									{
										diagController = Controllers.FirstOrDefault(c => c.Type == ControllerType.AR721HV3 && c.NodeId == lastCommand.NodeId) ?? Controllers.FirstOrDefault(c => c.Type == ControllerType.AR721HV3);
									}
									else
									{
										diagController = Controllers.FirstOrDefault(c => c.NodeId == c.Interface.GetNodeID(firstPacket));
									}
								}
								else
								{
									diagController = Controllers.FirstOrDefault(c => c.NodeId == c.Interface.GetNodeID(firstPacket));
								}
							}
						}
						catch (Exception selEx)
						{
							log.Error(nameof(ReceiveTimer_Tick), Services.UserService.username,
								$"Error determining controller for diagnostic. Packet:{BitConverter.ToString(firstPacket.ToArray())}",
								"", selEx);
						}

						log.Error(nameof(ReceiveTimer_Tick), Services.UserService.username,
							$"Total packets:{receivedPackets.Count};Last command:{lastCommand}" +
							$";Controller:{diagController}" +
							$";First packet:{BitConverter.ToString(firstPacket.ToArray())}",
							"", recvEx);
					}
					else
					{
						log.Error(nameof(ReceiveTimer_Tick), Services.UserService.username,
							$"Total packets:{receivedPackets.Count};Last command:{lastCommand}" +
							$";Controller: N/A;First packet:null", "", recvEx);
					}
				}
				catch (Exception ex)
				{
					log.Error(nameof(ReceiveTimer_Tick), Services.UserService.username,
						$"Ip address:{CommunicationService.LongToIPAddress(IpAddress)};Ip port:{IpPort}",
						"When getting parameters", ex);
				}
			}
		}

		/// <summary>
		/// Runs on a thread-pool task. It picks the controller the packet belongs to, then handles
		/// the packet either as an echo replying to a command or as an event record. Every change
		/// to view models, the events list or the command queue is posted with
		/// Dispatcher.BeginInvoke, so it takes effect after this method returns. A packet with no
		/// matching controller is only logged.
		/// </summary>
		private void ProcessPacket(List<byte> packet)
		{
			if (packet == null) return;
			try
			{
				CurrentControllerViewModel controller = null;
				bool isZeroAckForRemoveOldest = false;
				try
				{
					if (packet.Count >= 5 && packet[4] == 0x00 &&
						lastCommand.Command == ControllerCommandType.RemoveOldestEvent)
					{
						// Heuristic: Zero-ACK may mean "no data", but could also be a global ACK from any controller
						// like an AR721HV3. Try to detect by availability of AR721 in the pool.
						if (Controllers.Any(c => c.Type == ControllerType.AR721HV3))
						{
							// Prefer the controller that matches the last command's NodeId if present
							var matchByLastCmd = Controllers.FirstOrDefault(c => c.Type == ControllerType.AR721HV3 && c.NodeId == lastCommand.NodeId);
							// Falls back to the first AR721HV3 in list order when none has the
							// last command's node id.
							controller = matchByLastCmd ?? Controllers.FirstOrDefault(c => c.Type == ControllerType.AR721HV3);
							// This flag makes the packet be handled as an echo below even if
							// IsEchoHead would reject it.
							isZeroAckForRemoveOldest = true;
						}
						else
						{
							// With no AR721HV3 in the pool, the zero-ACK gets no special treatment
							// and is matched by node id like any other packet.
							controller = Controllers.FirstOrDefault(c => c.NodeId == c.Interface.GetNodeID(packet));
						}
					}
					else
					{
						// Each controller parses the node id with its own Interface, so
						// controllers of different types can share one socket. The first
						// controller whose NodeId equals its own parse result wins.
						controller = Controllers.FirstOrDefault(c => c.NodeId == c.Interface.GetNodeID(packet));
					}
				}
				catch (Exception selCtrlEx)
				{
					log.Error(nameof(ProcessPacket), Services.UserService.username,
						$"Ip address:{CommunicationService.LongToIPAddress(IpAddress)};Ip port:{IpPort};Packet:{BitConverter.ToString(packet.ToArray())}",
						"When finding controller", selCtrlEx);
				}

				if (controller != null)
				{
					if (controller.Interface.IsEchoHead(packet) || isZeroAckForRemoveOldest)
					{
						try
						{
							var echoCode = controller.Interface.GetEchoCode(packet);
							// ACK and NACK differ only in the text reported for card commands.
							// Both, like any other echo code, clear WaitingNewData and set the
							// controller to Excellent, which lets SendTimer_Tick send the next
							// command.
							if (echoCode == controller.Interface.EchoACK)
							{
								receiveTimer.Dispatcher.BeginInvoke(new Action(() =>
								{
									lock (lastCommandLock)
									{
										if (lastCommand.Command == ControllerCommandType.WriteCard)
										{
											App.UpdateWorker(controller.Name + Resources.Employees.SynCards_WritenSuccessfully, 1);
										}
										else if (lastCommand.Command == ControllerCommandType.RemoveCard)
										{
											App.UpdateWorker(controller.Name + Resources.Employees.SynCards_RemovedSuccessfully, 1);
										}
										else if (lastCommand.Command == ControllerCommandType.RemoveAllCards)
										{
											App.UpdateWorker(controller.Name + Resources.Employees.SynCards_RemovedSuccessfully, 1);
										}
										else if (lastCommand.Command == ControllerCommandType.WriteCardFromSync)
										{
											App.UpdateWorker(controller.Name + " - " + lastCommand.UserId.ToString() + Resources.Employees.SynCards_WritenSuccessfully, 1);
										}
										else if (lastCommand.Command == ControllerCommandType.RemoveCardFromSync)
										{
											App.UpdateWorker(controller.Name + " - " + lastCommand.UserId.ToString() + Resources.Employees.SynCards_RemovedSuccessfully, 1);
										}
									}
									controller.WaitingNewData = false;
									controller.CommunicationActivity = ControllerCommunicationActivity.Excellent;
								}));
							}
							else if (echoCode == controller.Interface.EchoNACK)
							{
								receiveTimer.Dispatcher.BeginInvoke(new Action(() =>
								{
									lock (lastCommandLock)
									{
										if (lastCommand.Command == ControllerCommandType.WriteCard)
										{
											App.UpdateWorker(controller.Name + Resources.Employees.SynCards_WritenUnsuccessfully, 1);
										}
										else if (lastCommand.Command == ControllerCommandType.RemoveCard)
										{
											App.UpdateWorker(controller.Name + Resources.Employees.SynCards_RemovedUnsuccessfully, 1);
										}
										else if (lastCommand.Command == ControllerCommandType.RemoveAllCards)
										{
											App.UpdateWorker(controller.Name + Resources.Employees.SynCards_RemovedUnsuccessfully, 1);
										}
										else if (lastCommand.Command == ControllerCommandType.WriteCardFromSync)
										{
											App.UpdateWorker(controller.Name + " - " + lastCommand.UserId.ToString() + Resources.Employees.SynCards_WritenUnsuccessfully, 1);
										}
										else if (lastCommand.Command == ControllerCommandType.RemoveCardFromSync)
										{
											App.UpdateWorker(controller.Name + " - " + lastCommand.UserId.ToString() + Resources.Employees.SynCards_RemovedUnsuccessfully, 1);
										}
									}
									controller.WaitingNewData = false;
									controller.CommunicationActivity = ControllerCommunicationActivity.Excellent;
								}));
							}
							else
							{
								receiveTimer.Dispatcher.BeginInvoke(new Action(() =>
								{
									controller.WaitingNewData = false;
									controller.CommunicationActivity = ControllerCommunicationActivity.Excellent;
								}));
							}
						}
						catch (Exception echoEx)
						{
							log.Error(nameof(ProcessPacket), Services.UserService.username, $"Controller:{controller}" +
							$";Packet:{BitConverter.ToString(packet.ToArray())}", "When handling echo", echoEx);
						}

						log.Debug(nameof(ProcessPacket), Services.UserService.username, $"Total packets: N/A;Last command:{lastCommand}" +
							$";Controller:{controller};Packet:{BitConverter.ToString(packet.ToArray())};Zero ACK:{isZeroAckForRemoveOldest}"
							, "Success: echo received");
					}
					else
					{
						if (controller.Interface.IsDataHead(packet))
						{
							var sameEvent = false;
							try
							{
								// Power-on and alarm-event records are not turned into events.
								// sameEvent stays false for them, so they fall through to
								// RemoveOldestEvent below.
								if (controller.Interface.GetEchoCode(packet) != controller.Interface.FunctionPowerON &&
									controller.Interface.GetEchoCode(packet) != controller.Interface.AlarmEvent)
								{
									var newParsedEvent = controller.Interface.ParseEvent(packet, ControllerDataPacketType.Standard);
									newParsedEvent.Controller = controller.Name;
									// Extender controllers force the event type to Extender before
									// EventService.NewEvent sees it.
									if (controller.IsExtender)
									{
										newParsedEvent.Type = EventType.Extender;
									}
									// A result marked Same is not shown. A null result is neither
									// shown nor treated as Same, so it also leads to
									// RemoveOldestEvent.
									var newEvent = EventService.NewEvent(newParsedEvent);
									if (newEvent != null && newEvent.EventValidity == EventValidityType.Same)
									{
										sameEvent = true;
									}
									else if (newEvent != null)
									{
										// Copies the resolved employee and type back onto the
										// parsed event, which WriteEventOnDisplay later sends to
										// the controller.
										newParsedEvent.Employee = newEvent.Employee;
										newParsedEvent.Type = newEvent.Type;

										// The newest event goes to the top of the shared list. The
										// display write is skipped for AR721HV3 units.
										receiveTimer.Dispatcher.BeginInvoke(new Action(() =>
										{
											events.Events.Insert(0, newEvent);

											if (controller.Type != ControllerType.AR721HV3)
											{
												commands.Add(new ControllerCommandViewModel { Command = ControllerCommandType.WriteEventOnDisplay, NodeId = controller.NodeId, Event = newParsedEvent });
											}

											controller.WaitingNewData = false;
											controller.CommunicationActivity = ControllerCommunicationActivity.Excellent;
										}));
									}
								}
								// With sameMax = 30, a repeated oldest record is read again with
								// GetOldestEvent and SameCounter is decremented. Once SameCounter
								// reaches 0, the next repeat takes the else branch and the record
								// is removed. Any non-repeat removes the record and resets
								// SameCounter to 30.
								if (sameEvent && controller.SameCounter > 0)
								{
									receiveTimer.Dispatcher.BeginInvoke(new Action(() =>
									{
										commands.Add(new ControllerCommandViewModel { Command = ControllerCommandType.GetOldestEvent, NodeId = controller.NodeId });

										controller.WaitingNewData = false;
										controller.CommunicationActivity = ControllerCommunicationActivity.Excellent;

										controller.SameCounter--;
									}));

									log.Warn(nameof(ProcessPacket), Services.UserService.username, $"Last command:{lastCommand}" +
									$";Controller:{controller};Packet:{BitConverter.ToString(packet.ToArray())}" +
									$"", "Same data received");
								}
								else
								{
									receiveTimer.Dispatcher.BeginInvoke(new Action(() =>
									{
										commands.Add(new ControllerCommandViewModel { Command = ControllerCommandType.RemoveOldestEvent, NodeId = controller.NodeId });

										controller.WaitingNewData = false;
										controller.CommunicationActivity = ControllerCommunicationActivity.Excellent;

										controller.SameCounter = sameMax;
									}));

									log.Debug(nameof(ProcessPacket), Services.UserService.username, $"Last command:{lastCommand}" +
									$";Controller:{controller};Packet:{BitConverter.ToString(packet.ToArray())}",
									"Success: data received");
								}
							}
							catch (Exception dataEx)
							{
								log.Error(nameof(ProcessPacket), Services.UserService.username, $"Controller:{controller}" +
									$";Packet:{BitConverter.ToString(packet.ToArray())}", "", dataEx);
							}
						}
						else
						{
							log.Warn(nameof(ProcessPacket), Services.UserService.username, $"Controller:{controller}" +
								$";Packet:{BitConverter.ToString(packet.ToArray())}", "Unknown packet head");
						}
					}
				}
				else
				{
					log.Warn(nameof(ProcessPacket), Services.UserService.username, $"Packet:{BitConverter.ToString(packet.ToArray())}", "Controller not found for packet");
				}
			}
			catch (Exception ex)
			{
				try
				{
					log.Error(nameof(ProcessPacket), Services.UserService.username,
						$"Ip address:{CommunicationService.LongToIPAddress(IpAddress)};Ip port:{IpPort};Packet:{BitConverter.ToString(packet.ToArray())}",
						"", ex);
				}
				catch
				{
					log.Error(nameof(ProcessPacket), Services.UserService.username,
						$"Ip address:{CommunicationService.LongToIPAddress(IpAddress)};Ip port:{IpPort}",
						"Error while reporting packet error", ex);
				}
			}
		}

		/// <summary>
		/// Runs every 500 ms on the dispatcher thread and sends at most one command, always the
		/// head of the list. A head whose controller is still WaitingNewData holds the whole queue,
		/// including commands for other controllers, until a reply clears the flag. When the list
		/// is empty, it queues a poll for every controller instead of sending, and sending resumes
		/// on the next tick.
		/// </summary>
		private void SendTimer_Tick(object sender, EventArgs e)
		{
			try
			{
				if (commands.Count > 0)
				{
					// A command whose node id matches no entry in Controllers is dropped, one per
					// tick.
					var controller = Controllers.FirstOrDefault(c => c.NodeId == commands.First().NodeId);
					if (controller == null)
					{
						log.Warn(nameof(SendTimer_Tick), Services.UserService.username, $"NodeId:{commands.First().NodeId}", "Controller is null");

						commands.RemoveAt(0);

						return;
					}

					// RemoveAllEvents skips both the offline check and the waiting check, so it is
					// sent even to an Offline or busy controller.
					if (commands.First().Command != ControllerCommandType.RemoveAllEvents)
					{
						if (controller.CommunicationActivity == ControllerCommunicationActivity.Offline)
						{
							log.Warn(nameof(SendTimer_Tick), Services.UserService.username, $"NodeId:{commands.First().NodeId};Controller:{controller}", "Controller is offline");

							// Commands for an Offline controller are discarded, not held, until
							// the empty-queue refill brings the controller back.
							commands.RemoveAt(0);

							controller.WaitingNewData = false;

							return;
						}
						else if (controller.WaitingNewData)
						{
							// Worked example: GetOldestEvent sets CommandDelay to 1. With no
							// reply, the next tick lowers it to 0. The tick after that steps
							// CommunicationActivity to the next enum value, and each later tick
							// steps it again until a reply clears WaitingNewData.
							if (controller.CommandDelay != 0)
							{
								controller.CommandDelay--;
							}
							else
							{
								controller.CommunicationActivity++;
							}

							log.Debug(nameof(SendTimer_Tick), Services.UserService.username, $"NodeId:{commands.First().NodeId};Controller:{controller}", "Controller waiting data");

							return;
						}
					}

					// lastCommand is replaced under the lock so the posted ACK and NACK reports,
					// which take the same lock, do not read it mid-update.
					lock (lastCommandLock)
					{
						lastCommand = commands.First();

						if (lastCommand.Command != ControllerCommandType.RemoveAllEvents)
						{
							commands.RemoveAt(0);
						}
						else
						{
							// RemoveAllEvents removes itself along with every other command queued
							// for the same node, so no queued reads or removals for that
							// controller are sent after its events are cleared.
							foreach (var command in commands.ToList())
							{
								if (command.NodeId == controller.NodeId)
								{
									commands.Remove(command);
								}
							}
						}

						// Each case builds the packet with the controller's own Interface and sets
						// CommandDelay, the number of send ticks allowed for a reply before the
						// controller's activity is stepped.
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
								controller.CommandDelay = sameMax * 10;
								Send(socket, controller.Interface.RemoveAllCard(controller.NodeId, ControllerDataPacketType.Standard));
								break;
							case ControllerCommandType.WriteEventOnDisplay:
								controller.CommandDelay = 3;
								Send(socket, controller.Interface.WriteEventOnDisplay(controller.NodeId, ControllerDataPacketType.Standard, lastCommand.Event));
								break;

							// Testing sends nothing, though WaitingNewData is still set after the
							// switch.
							case ControllerCommandType.Testing:
								break;

							default:
								controller.CommandDelay = 1;
								// Unhandled command types are replaced by GetOldestEvent, and
								// lastCommand is overwritten as well so replies are judged against
								// what was actually sent.
								lastCommand = new ControllerCommandViewModel { Command = ControllerCommandType.GetOldestEvent, NodeId = controller.NodeId };
								Send(socket, controller.Interface.GetOldestEvent(controller.NodeId, ControllerDataPacketType.Standard));
								break;
						}

						log.Debug(nameof(SendTimer_Tick), Services.UserService.username, $"Total commands:{commands.Count};Last command:{lastCommand}" +
									$";Controller:{controller}", "Success: packet sent");
					}
					// Set after every command that reaches the switch. ProcessPacket's posted
					// handlers clear it when this controller replies, and Connect clears it on
					// reconnect.
					controller.WaitingNewData = true;
				}
				else
				{
					// An Offline controller gets a SetRTC and is set back to Slow so it is tried
					// again. Every other controller is polled for its oldest event.
					foreach (var controller in Controllers)
					{
						if (controller.CommunicationActivity == ControllerCommunicationActivity.Offline)
						{
							commands.Add(new ControllerCommandViewModel { Command = ControllerCommandType.SetRTC, NodeId = controller.NodeId });

							controller.CommunicationActivity = ControllerCommunicationActivity.Slow;
						}
						else
						{
							commands.Add(new ControllerCommandViewModel { Command = ControllerCommandType.GetOldestEvent, NodeId = controller.NodeId });
						}
					}

					log.Debug(nameof(SendTimer_Tick), Services.UserService.username, $"Total commands:{commands.Count}", "Success: Added commands for controllers");
				}
			}
			catch (Exception ex)
			{
				try
				{
					// The catch only logs context for the failing command and does not change the
					// queue.
					if (commands.Count > 0 && commands.FirstOrDefault() != null)
					{
						var firstController = Controllers.FirstOrDefault(c => c.NodeId == commands.First().NodeId);
						var firstCommand = commands.First();
						log.Error(nameof(SendTimer_Tick), Services.UserService.username, $"Total commands:{commands.Count};Command:{firstCommand}" +
							$";Last command:{lastCommand};Controller:{firstController}", "", ex);
					}
					else
					{
						log.Error(nameof(SendTimer_Tick), Services.UserService.username, $"Total commands:{commands.Count};Command: N/A" +
							$";Last command:{lastCommand};Controller: N/A", "", ex);
					}
				}
				catch (Exception inner)
				{
					log.Error(nameof(SendTimer_Tick), Services.UserService.username, $"Ip address:{CommunicationService.LongToIPAddress(IpAddress)};Ip port:{IpPort}", "When getting parameters", inner);
				}
			}
		}

		/// <summary>
		/// Every 1.75 s, if the socket is missing or not connected, it stops the other two timers
		/// and calls Connect. Connect also stops this timer until ConnectCallback restarts it, so
		/// attempts do not overlap. Socket.Connected reflects the last socket operation, so a
		/// silently dropped link is noticed only after a read or write fails.
		/// </summary>
		private void ConnectionTimer_Tick(object sender, EventArgs e)
		{
			try
			{
				if (socket?.Connected != true)
				{
					this.sendTimer.Stop();
					this.receiveTimer.Stop();
					Connect();

					log.Debug(nameof(ConnectionTimer_Tick), Services.UserService.username, $"Ip address:{CommunicationService.LongToIPAddress(IpAddress)};Ip port:{IpPort}", "Success: socket not connected");
				}
				else
				{
					log.Debug(nameof(ConnectionTimer_Tick), Services.UserService.username, $"Ip address:{CommunicationService.LongToIPAddress(IpAddress)};Ip port:{IpPort}", "Success: socket is connected");
				}
			}
			catch (Exception ex)
			{
				log.Error(nameof(ConnectionTimer_Tick), Services.UserService.username, $"Ip address:{CommunicationService.LongToIPAddress(IpAddress)};Ip port:{IpPort}", "", ex);
			}
		}
		/// <summary>
		/// These are static, so a single set of events is shared by every IpCommunication instance.
		/// </summary>
		private static ManualResetEvent connectDone = new ManualResetEvent(false);
		private static ManualResetEvent sendDone = new ManualResetEvent(false);
		private static ManualResetEvent receiveDone = new ManualResetEvent(false);
	}
}
