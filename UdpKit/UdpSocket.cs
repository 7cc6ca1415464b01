/*
 * Turns calls from the application into internal events and runs all of them on one network-loop
 * thread, which owns the master client, the LAN peer client and the LAN broadcast manager.
 * Incoming packets flow from each network reader into Process, which decrypts them when needed and
 * queues them for the packet-parser thread. Parsed protocol messages come back to the loop one at
 * a time, queries that need an ack go to the query-acker thread, and outgoing messages pass
 * through a send queue to the protocol-sender thread. The application gets its results by Poll or
 * TryWaitForEvent. The socket moves from Created to Running on a Start event, and a Close event
 * moves it to Shutdown; the loop then takes everything down.
 */
namespace UdpKit {
	using System;
	using System.Net;
	using System.Linq;
	using System.Threading;
	using System.Collections.Generic;
	using UdpKit.Collections;
	using UdpKit.Interfaces;
	using UdpKit.Interfaces.Socket;
	using UdpKit.Threads;
	using UdpKit.Protocol;
	using UdpKit.Encryption;

	public class UdpSocket : IUdpSocket, IMasterClientProvider, IEventRaiser<ApplicationEvent>, IEventRaiser<UdpKitEvent>, IUser, ISocketEndPoints, IUnsolicitedEndpoints {
		public static bool AllowConnectionRecycle = false;

		/// <summary>
		/// The socket's own copy of the caller's settings, shared with the peer client, the
		/// protocol sender, the master client and the broadcast manager.
		/// </summary>
		internal readonly UdpConfig Config;

		private readonly IUdpNativeSocket nativeUdpSocket;
		private ITcpNativeSocket nativeTcpSocket;

		/// <summary>
		/// Read by the loops of several threads and by Send, and written by the network loop, so it
		/// is volatile and each read sees the latest state.
		/// </summary>
		volatile private UdpSocketState state;

		/// <summary>
		/// This buffer and recvBuffer are each a single array that every caller of GetSendBuffer or
		/// GetRecvBuffer reuses; those getters zero the array before returning it.
		/// </summary>
		readonly byte[] sendBuffer;
		readonly byte[] recvBuffer;

		readonly IUdpThread packetParsingThread;
		readonly IUdpThread queryAckingThread;
		readonly IUdpThread protocolSenderThread;
		readonly IUdpThread messageHandlingThread;

        readonly PacketParser packetParser;
        readonly StoppableThreadProcessor queryAckerProcessor;
        readonly StoppableThreadProcessor protocolMessageSenderProcessor;

		/// <summary>
		/// Raw packets that Process accepted and that wait for the packet-parser thread.
		/// </summary>
		readonly BlockingQueue<IncomingData> incomingReads = new BlockingQueue<IncomingData>();
		/// <summary>
		/// Parsed messages and query results that wait for the network loop, which takes one per
		/// pass.
		/// </summary>
		readonly BlockingQueue<Protocol.Message> protocolData = new BlockingQueue<Protocol.Message>();
		/// <summary>
		/// Queries that wait for the query-acker thread to send their ack.
		/// </summary>
		readonly BlockingQueue<Protocol.Query> pendingAcks = new BlockingQueue<Protocol.Query>();

		NetworkReader TCPNetworkReader;

		readonly IClientEncryption encryption;

		readonly IUdpPlatform platform;

		internal PeerClient peerClient;

		internal IMasterClient masterClient;
		private Protocol.ProtocolClient protocolMessageClient;
		private Protocol.QueryManager queryManager;

		/// <summary>
		/// Filled by the query manager's send callback and by the protocol client, and drained by
		/// the protocol-sender thread.
		/// </summary>
		readonly SendQueue outgoingProtocolMessages = new SendQueue() { DebugLogging = true, Name = "UdpSocket.outgoingProtocolMessages" };
		/// <summary>
		/// The UDP reader is added first in the constructor; a TCP reader joins it when the master
		/// server is reached over TCP. The unsolicited endpoint lists build one response context
		/// per reader.
		/// </summary>
		readonly List<NetworkReader> networkReaders = new List<NetworkReader>();
		private SessionManager sessionManager;

		private BroadcastManager broadcastManager;

		public ISocketErrors NativeSocketErrors {
			get {
				return nativeUdpSocket;
			}
		}
		public Guid PeerId { get; }
		public string UserFullName { get; }

		ManualResetEvent _shutdownEvent = new ManualResetEvent(false);
		public ManualResetEvent shutdownEvent {
			get {
				return _shutdownEvent;
			}
		}

		public UdpSocketState State {
			get {
				return state;
			}
		}

		public IMasterClient MasterClient {
			get {
				return masterClient;
			}
		}
		/// <summary>
		/// Gathers every unicast-addressable, non-link-local address of each non-null interface and
		/// pairs it with the port the UDP socket is bound to, so it gives usable values only once
		/// the socket is bound.
		/// </summary>
		public UdpEndPoint[] LanEndPoints {
			get {
				IEnumerable<UdpPlatformInterface> networkInterfaces = platform.GetNetworkInterfaces().Where(iface => iface != null);
				var addresses = networkInterfaces.Aggregate(new List<UdpIPAddress>(), (list, e) => {
					list.AddRange(e.UnicastAddresses.Where(address => address.IsUnicastAddressable && !address.IsLinkLocal));
					return list;
				});

				return addresses.Select(ip => new UdpEndPoint(ip, PlatformSocket.LocalEndPoint.Port)).ToArray();
			}
		}
		public bool IsEncrypted { get { return encryption != null && encryption.EncryptionEnabled; } }
		public string MasterProtocol {
			get {
				if (masterClient != null) {
					return masterClient.Protocol;
				}

				return "";
			}
		}
		public bool ConnectedToMaster {
			get {
				return masterClient != null && masterClient.IsConnected;
			}
		}
		/// <summary>
		/// Master as soon as a master client object exists, whether or not it is connected;
		/// otherwise Lan. It picks which peer ids to match when accepts and cancels look up
		/// sessions.
		/// </summary>
		UdpSessionSource SessionSource => masterClient != null ? UdpSessionSource.Master : UdpSessionSource.Lan;
		public ISocketHandler PlatformSocket { get; }
		public int SocketDataQueueCount {
			get {
				return packetParser.Count;
			}
		}
		public int IncomingProtocolMessageCount {
			get {
				return protocolData.Count;
			}
		}
		public ISessionData SessionData { get { return this.sessionManager; } }

		public UdpSocket(IUdpPlatform platform, UserDetails userDetails, IVersion applicationVersion)
			: this(platform, new UdpConfig(), userDetails, applicationVersion) { }

		public UdpSocket(IUdpPlatform platform, UdpConfig config, UserDetails userDetails, IVersion applicationVersion) {
			this.PeerId = userDetails.PeerId;
			this.UserFullName = userDetails.FullName;
			this.platform = platform;
			// Duplicate keeps later changes to the caller's config from reaching this socket.
			this.Config = config.Duplicate();
			this.nativeUdpSocket = this.platform.CreateNativeUdpSocket();
			this.nativeUdpSocket.OnNoRouteToHost += this.OnNoRouteToHost;
            this.PlatformSocket = new UdpPlatformSocket(this.nativeUdpSocket, "UDP", this, this);
			UdpLog.Info($"Socket PeerId: {this.PeerId}");

			this.encryption = new ClientEncryption(this.platform.EncryptorFactory, this.PeerId);

			// Data read by the UDP reader goes to Process through PlatformSocketProcess.
			this.networkReaders.Add(new NetworkReader(this.platform, this.PlatformSocket, PlatformSocketProcess, Constants.BufferSize));
			this.sendBuffer = new byte[Constants.BufferSize];
			this.recvBuffer = new byte[Constants.BufferSize];

			this.eventQueueIn = new BlockingQueue<UdpKitEvent>(4096);
			this.eventQueueOut = new BlockingQueue<ApplicationEvent>(4096);

			this.sessionManager = new SessionManager(this.PeerId, this.platform, this, applicationVersion);
			this.broadcastManager = new BroadcastManager(this, platform);

			// The first callback hands query messages to the send queue; the second puts finished
			// queries on protocolData so the network loop handles them.
			queryManager = new Protocol.QueryManager(
				(msg, ctxt) => {
					outgoingProtocolMessages.Enqueue(
						new Protocol.OutgoingProtocolMessage(msg, ctxt)
					);
				}, qry => {
					protocolData.Enqueue(qry);
				}, false);
			protocolMessageClient = new Protocol.QueryAwareProtocolClient(
				this.PeerId, outgoingProtocolMessages, platform, queryManager);

			// The parser is given the incoming, protocol-message and ack queues along with the
			// protocol client and the query manager.
			packetParser = new PacketParser(incomingReads, protocolData, pendingAcks, protocolMessageClient, queryManager);

			QueryAcker queryAcker = new QueryAcker(pendingAcks, protocolMessageClient, protocolMessageClient, this);
			queryAckerProcessor = new StoppableThreadProcessor(queryAcker.ProcessAcks, queryAcker.Stop);

			ProtocolSender protocolSender = new ProtocolSender(outgoingProtocolMessages, protocolMessageClient, Config);
			protocolMessageSenderProcessor = new StoppableThreadProcessor(protocolSender.ProcessMessages, protocolSender.Stop);

            // Only the network-loop thread runs the event handlers and the clients; the other
            // three threads each work one of the queues.
            packetParsingThread = this.platform.CreateThread("Packet Parser Thread", packetParser.ProcessLoop);
            queryAckingThread = this.platform.CreateThread("Query Acking Thread", queryAckerProcessor.ProcessLoop);
            protocolSenderThread = this.platform.CreateThread("Protocol Sender Thread", protocolMessageSenderProcessor.ProcessLoop);
            messageHandlingThread = this.platform.CreateThread("UdpKit Thread", this.NetworkLoop);

            packetParsingThread.Start();
			UdpLog.Info("UdpKit packet parsing thread started with id {0}", packetParsingThread.ID);
            queryAckingThread.Start();
            UdpLog.Info("UdpKit query acking thread started with id {0}", queryAckingThread.ID);
			protocolSenderThread.Start();
			UdpLog.Info("UdpKit protocol message sender thread started with id {0}", protocolSenderThread.ID);
			messageHandlingThread.Start();
			UdpLog.Info("UdpKit network loop thread started with id {0}", messageHandlingThread.ID);

            state = UdpSocketState.Created;
		}

		/// <summary>
		/// Builds one response context per network reader for the endpoint, wrapped by the
		/// encryption layer when it is on. Only contexts usable peer to peer are kept, sorted by
		/// ascending Priority.
		/// </summary>
		public IResponseContext[] UnsolicitedEndPointsForPeerToPeer(UdpEndPoint endPoint, Guid identifier) {
			return networkReaders.Select(e =>
				!this.encryption.EncryptionEnabled ?
					e.SocketHandler.CreateResponseContext(endPoint) :
					this.encryption.CreateResponseContext(e.SocketHandler.CreateResponseContext(endPoint), identifier)
			).Where(e => e.PeerToPeer).OrderBy(e => e.Priority).ToArray();
		}
		/// <summary>
		/// Like the peer-to-peer list, but the server wrapper also receives the reader's ID, and
		/// only contexts usable toward the server are kept.
		/// </summary>
		public IResponseContext[] UnsolicitedEndPointsForPeerToServer(UdpEndPoint endPoint, Guid identifier) {
			return networkReaders.Select(e =>
			this.encryption.EncryptionEnabled
				? this.encryption.ServerCreateResponseContext(e.SocketHandler.CreateResponseContext(endPoint), identifier, e.ID)
				: e.SocketHandler.CreateResponseContext(endPoint)
			).Where(e => e.PeerToServer).OrderBy(e => e.Priority).ToArray();
		}

		private void PlatformSocketProcess(Guid networkId, IResponseContext responseContext, int length, byte[] buffer) {
			this.Process(networkId, responseContext, length, buffer);
		}

		/// <summary>
		/// Called on a reader's thread. A packet counts as encrypted only when encryption is on and
		/// its first byte is the encrypted-message header. Decrypt returns the plain length and may
		/// replace responseContext. If decryption throws, the packet is dropped with a warning, and
		/// a result of zero or less is never queued.
		/// </summary>
		private void Process(Guid networkId, IResponseContext responseContext, int length, byte[] buffer) {
			int len = length;
			if (this.encryption.EncryptionEnabled && buffer[0] == BaseEncryption.EncryptedMessageHeader) {
				try {
					len = this.encryption.Decrypt(networkId, buffer, length, ref responseContext);
				} catch (Exception e) {
					UdpLog.Warn("[{0}.{1}] Failed to decrypt {2} bytes from {3} on channel {4} with exception: {5}",
						nameof(UdpSocket), nameof(Process), length, responseContext.EndPoint, responseContext.Protocol, e);
					return;
				}
			}

			if (len > 0) {
				incomingReads.Enqueue(new IncomingData(responseContext, buffer, len));
			}
		}

		/// <summary>
		/// This and the other public calls below only queue an internal event; the work happens
		/// later, on the network loop, in the order the events were raised.
		/// </summary>
		public void Start(UdpEndPoint endpoint, ManualResetEvent resetEvent) {
			RaiseInternal(new StartEvent {
				EndPoint = endpoint,
				ResetEvent = resetEvent,
			});
		}

		public void Close() {
			RaiseInternal(new CloseEvent { });
		}

		public void EnableEncryption() {
			RaiseInternal(new EnableEncryptionEvent { });
		}

		public void DisableEncryption() {
			RaiseInternal(new DisableEncryptionEvent { });
		}

		/// <summary>
		/// The session is looked up on the caller's thread, so the event carries the session object
		/// as it was at call time; an unknown user identifier is only logged.
		/// </summary>
		public void Connect(IUserSession session, Guid callSessionId, byte[] token, string selfSDP) {
            if (sessionManager.Sessions.ContainsKey(session.UserIdentifier)) {
                RaiseInternal(new SessionConnectEvent {
                    CallSessionId = callSessionId,
                    Token = token,
                    SDP = selfSDP,
                    RemoteSession = sessionManager.Sessions[session.UserIdentifier]
                });
            } else {
                UdpLog.Error("[{0}] Tried to connect to non-existing session {1}", nameof(Connect), session.UserIdentifier);
            }
		}

		public void Reconnect(Guid remotePeerId, Guid callSessionId, byte[] token, string selfSDP) {
			RaiseInternal(new SessionReconnectEvent {
				CallSessionId = callSessionId,
				Token = token,
				SDP = selfSDP,
				RemotePeerId = remotePeerId
			});
		}

		public void Accept(Guid callSessionId, Guid remotePeerId, string SDP) {
			RaiseInternal(new SessionAcceptEvent {
				CallSessionId = callSessionId,
				RemotePeerId = remotePeerId,
				SDP = SDP,
			});
		}

		public void SendICECandidate(Guid callSessionId, Guid remotePeerId, string candidate, int SDPMlineIndex, string SDPMid) {
			RaiseInternal(new SessionSendICECandidateEvent {
				CallSessionId = callSessionId,
				RemotePeerId = remotePeerId,
				ICECandidate = candidate,
				SDPMlineIndex = SDPMlineIndex,
				SDPMid = SDPMid,
			});
		}

		public void Cancel(Guid callSessionId, Guid remotePeerId){
			RaiseInternal(new SessionCancelEvent {
				CallSessionId = callSessionId,
				RemotePeerId = remotePeerId
			});

		}

		public void Reject(Guid callSessionId, Guid remotePeerId){
			RaiseInternal(new SessionRejectEvent {
				CallSessionId = callSessionId,
				RemotePeerId = remotePeerId
			});
        }

        public void End(Guid callSessionId, Guid remotePeerId){
			RaiseInternal(new SessionSendEndEvent {
				CallSessionId = callSessionId,
				RemotePeerId = remotePeerId
			});
        }

		/// <summary>
		/// Returns at once if no event is waiting; TryWaitForEvent uses the queue's waiting dequeue
		/// instead.
		/// </summary>
		public bool Poll(out ApplicationEvent ev) {
			return eventQueueOut.TryNonBlockingDequeue(out ev);
		}

		public bool TryWaitForEvent(out ApplicationEvent ev) {
			return eventQueueOut.TryDequeue(out ev);
		}

		public void MasterServerDisconnect() {
			RaiseInternal(new MasterServerDisconnectEvent { });
		}

		/// <summary>
		/// The encryption event is queued before the connect event, so the loop turns on encryption
		/// with the key before the master client connects.
		/// </summary>
		public void MasterServerConnect(UdpEndPoint endpoint, Guid[] groups, bool enableTCP, string base64PublicKey) {
			if (!String.IsNullOrEmpty(base64PublicKey)) {
				RaiseInternal(new EnableEncryptionEvent {
					Base64PublicKey = base64PublicKey
				});
			}
			MasterServerConnect(endpoint, groups, enableTCP);
		}

		public void MasterServerConnect(UdpEndPoint endpoint, Guid[] groups, bool enableTCP) {
			RaiseInternal(new MasterServerConnectEvent {
				EndPoint = endpoint,
				Groups = groups,
				TCPEnabled = enableTCP
			});
		}

		public void MasterServerRequestSessionList() {
			RaiseInternal(new MasterServerRequestSessionListEvent { });
		}

		public void MasterServerUpdateStatus(OnlineState state) {
			RaiseInternal(new OnlineStateUpdateStatusEvent { state = state });
		}

		/// <summary>
		/// Raises one relay-error event for each master-source peer id of the given user's session.
		/// </summary>
		public void MasterServerRelayClientError(IUserSession session, Guid errorId) {
			foreach (Guid peerId in this.sessionManager.Sessions[session.UserIdentifier].RemotePeerIds(UdpSessionSource.Master)) {
				RaiseInternal(new MasterRelayClientErrorEvent {
					RemotePeerId = peerId,
					ErrorId = errorId
				});
			}
		}

		public void MasterServerRelayClientError(Guid remotePeerId, Guid errorId) {
			RaiseInternal(new MasterRelayClientErrorEvent {
				RemotePeerId = remotePeerId,
				ErrorId = errorId
			});
		}

		public void LanBroadcastHostEnable(UInt16 broadcastPort) {
			LanBroadcastHostEnable(broadcastPort, broadcastPort);
		}

		public void LanBroadcastHostEnable(UInt16 localPort, UInt16 broadcastPort) {
			LanBroadcastEnable(localPort, broadcastPort, true);
		}

		public void LanBroadcastPeerEnable(UInt16 broadcastPort) {
			LanBroadcastPeerEnable(broadcastPort, broadcastPort);
		}

		public void LanBroadcastPeerEnable(UInt16 localPort, UInt16 broadcastPort) {
			LanBroadcastEnable(localPort, broadcastPort, false);
		}

        /// <summary>
        /// Broadcast is switched on at the platform right away on the caller's thread, while the
        /// socket is set up later by the loop. The local endpoint is IPv4 Any on localPort; a host
        /// answers searches, a peer only collects answers.
        /// </summary>
        private void LanBroadcastEnable(UInt16 localPort, UInt16 broadcastPort, bool isHost) {
            platform.EnableBroadcast();
			RaiseInternal(new LanBroadcastEnableEvent {
                IsHost = isHost,
				LocalEndpoint = new UdpEndPoint(UdpIPv4Address.Any, localPort),
                BroadcastEndPoint = new UdpEndPoint(platform.GetBroadcastAddress(), broadcastPort)
			});
        }

        public void LanBroadcastDisable() {
            platform.DisableBroadcast();
            RaiseInternal(new LanBroadcastDisableEvent { });
        }

        public void SetHostInfo(string applicationId, string name, byte[] protocolToken, string applicationVersion, DeviceToken deviceToken) {
            RaiseInternal(new SessionSetHostDataEvent {
                ApplicationId = applicationId,
                Name = name,
                Token = protocolToken,
                ApplicationVersion = applicationVersion,
				DeviceToken = deviceToken
            });
        }

        /// <summary>
        /// Zeroes the whole shared buffer on every call, so data from an earlier caller never leaks
        /// into the next message.
        /// </summary>
        internal byte[] GetSendBuffer() {
			Array.Clear(sendBuffer, 0, sendBuffer.Length);
			return sendBuffer;
		}

		internal byte[] GetRecvBuffer() {
			Array.Clear(recvBuffer, 0, recvBuffer.Length);
			return recvBuffer;
		}

		internal uint GetCurrentTime() {
			return platform.GetPrecisionTime();
		}

		private readonly BlockingQueue<UdpKitEvent> eventQueueIn;
		private readonly BlockingQueue<ApplicationEvent> eventQueueOut;

		/// <summary>
		/// Events for the application; the application reads them with Poll or TryWaitForEvent.
		/// </summary>
		public void Raise(ApplicationEvent ev) {
			LogEventRaised(ev, "public");
			eventQueueOut.Enqueue(ev);
		}

		/// <summary>
		/// Events for the network loop; they go through the explicit interface so both raisers log
		/// the same way.
		/// </summary>
		internal void RaiseInternal(UdpKitEvent ev) {
			((IEventRaiser<UdpKitEvent>)this).Raise(ev);
		}

		void IEventRaiser<UdpKitEvent>.Raise(UdpKitEvent ev) {
			LogEventRaised(ev, "internal");
			eventQueueIn.Enqueue(ev);
		}

		/// <summary>
		/// The log level comes from EventLogLevelAttribute on the event's type, so noisy event
		/// types can be logged at a lower level.
		/// </summary>
		void LogEventRaised<T>(IUdpEvent<T> ev, string accessLevel) {
			UdpLog.Write(EventLogLevelAttribute.GetLogLevel(ev.GetType()),
				"[{0}.{1}] raising {2} event of type {3}", nameof(UdpSocket), nameof(Raise), accessLevel, ev.Type);
		}

		/// <summary>
		/// Sends only while Created or Running, and reports success only when the endpoint takes
		/// the whole length; a partial send counts as failure.
		/// </summary>
		internal bool Send(IResponseContext endpoint, byte[] buffer, int length) {
			if (state == UdpSocketState.Running || state == UdpSocketState.Created) {
				if (endpoint.Send(buffer, length) == length) {
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// The check and the write are separate steps; in this class it is called only from code
		/// that the network loop runs.
		/// </summary>
		internal bool ChangeState(UdpSocketState from, UdpSocketState to) {
			if (CheckState(from)) {
				state = to;
				return true;
			}

			return false;
		}

		bool CheckState(UdpSocketState s) {
			return state == s;
		}

		/// <summary>
		/// Runs two phases in turn. While Created it waits only for Start or Close. While Running
		/// it pumps messages, events and the clients. Once the state leaves Running, it takes the
		/// socket down and signals shutdownEvent.
		/// </summary>
		void NetworkLoop() {
			bool socketCreated = false;
			bool clientStarted = false;

			while (state == UdpSocketState.Created || state == UdpSocketState.Running) {
				try {
					if (!socketCreated) {
						UdpLog.Info("[{0}] socket created", nameof(NetworkLoop));
						socketCreated = true;
					}

					// Events other than Start and Close that arrive before Start are dropped here
					// with a warning.
					while (state == UdpSocketState.Created) {
						ProcessStartEvent();
						Sleep(1);
					}

					if (!clientStarted) {
						UdpLog.Info("[{0}] physical socket started", nameof(NetworkLoop));
						clientStarted = true;
					}

					// One pass: handle at most one protocol message, then every queued internal
					// event, then the timed updates of the broadcast manager, the query manager,
					// the master client and the peer client, all with the same timestamp.
					while (state == UdpSocketState.Running) {
						uint now = GetCurrentTime();

						ProcessIncomingProtocolMessages();

						ProcessInternalEvents();

						broadcastManager.Update(now);

						if (queryManager != null) queryManager.Update(now);

						if (masterClient != null) masterClient.Update(now);

						if (peerClient != null) peerClient.Update(now);

						// Sleeps only when both queues are empty, so a backlog of protocol
						// messages keeps the loop spinning and draining one per pass.
						if (CanPause()) {
							// Yield thread so other tasks can run
							Sleep(1);
						}
					}
					// Teardown order: readers stop first so no new data comes in, then the sockets
					// are disposed, then the worker processors stop, and last the queues are
					// closed so blocked workers wake and exit.
					foreach (var reader in networkReaders) {
						reader.Stop();
					}
					networkReaders.Clear();
					this.broadcastManager.Disable();
					this.nativeUdpSocket.Dispose();
					this.nativeTcpSocket?.Dispose();

					packetParser.Stop();
					queryAckerProcessor.Stop();
					protocolMessageSenderProcessor.Stop();

					incomingReads.Close();
					protocolData.Close();
					pendingAcks.Close();

					outgoingProtocolMessages.Close();

					eventQueueIn.Close();
					eventQueueOut.Close();

					UdpLog.Info("[{0}] socket closed; exiting network loop", nameof(NetworkLoop));
					// Wakes whoever waits for the socket to finish closing.
					shutdownEvent.Set();
				} catch (Exception e) {
					UdpLog.Error($"NetworkLoop Crash: {e}");
					// After a crash the outer condition is checked again: in Created or Running
					// the phases resume, with the flags keeping the startup log lines from
					// repeating; in any other state the loop ends.
					continue;
				}
				break;
			}
		}

		/// <summary>
		/// Pause only when no internal event and no protocol message is waiting.
		/// </summary>
		bool CanPause() {
			return eventQueueIn.Count == 0 && protocolData.Count == 0;
		}

		void Sleep(int millisecondsTimeout) {
			Thread.Sleep(millisecondsTimeout);
		}

		/// <summary>
		/// The state changes before the bind. If the bind fails, the state moves on to Shutdown,
		/// which ends both loop phases so the thread exits after teardown.
		/// </summary>
		bool CreatePhysicalSocket(UdpEndPoint ep, UdpSocketState s) {
			UdpLog.Info("Binding physical socket using platform '{0}' to {1}", this.platform.GetType(), ep.ToString());
			if (ChangeState(UdpSocketState.Created, s)) {
                if (this.nativeUdpSocket.Bind(ep)) {
					UdpLog.Info("Physical socket bound to {0}", PlatformSocket.LocalEndPoint.ToString());
					return true;
				}

				ChangeState(s, UdpSocketState.Shutdown);
				UdpLog.Error("Could not bind physical socket");
			} else {
				UdpLog.Error("Socket has incorrect state: {0}", state);
			}

			return false;
		}

		/// <summary>
		/// Takes one message per call so that event handling and the updates are not starved.
		/// </summary>
		void ProcessIncomingProtocolMessages() {
			if (protocolData.TryNonBlockingDequeue(out Protocol.Message msg)) {
				protocolMessageClient.HandleMessage(msg);
			}
		}

		bool PollInternal(out UdpKitEvent ev) {
			return eventQueueIn.TryNonBlockingDequeue(out ev);
		}

		/// <summary>
		/// Stops at the first Start or Close. A Close here moves Created straight to Shutdown
		/// without ever binding.
		/// </summary>
		void ProcessStartEvent() {
			UdpKitEvent ev;

			while (PollInternal(out ev)) {
				if (ev.Type == UdpKitEventType.Start) {
					OnEventStart((StartEvent)ev);
					break;
				} else if (ev.Type == UdpKitEventType.Close) {
					ChangeState(UdpSocketState.Created, UdpSocketState.Shutdown);
					break;
				} else {
					UdpLog.Warn("[{0}] Can not send event of type {1} before socket has started", nameof(ProcessStartEvent), ev.Type);
				}
			}
		}

		void ProcessInternalEvents() {
			UdpKitEvent ev;

			while (PollInternal(out ev)) {
				switch (ev.Type) {
					case UdpKitEventType.SessionAccept:
						OnEventAccept((SessionAcceptEvent)ev);
						break;
					case UdpKitEventType.SessionAccepted:
						OnEventAccepted((SessionAcceptedEvent)ev);
						break;
					case UdpKitEventType.SessionSendICECandidate:
						OnEventICECandidate((SessionSendICECandidateEvent)ev);
						break;
					case UdpKitEventType.SessionCancel:
						OnEventSessionCancel((SessionCancelEvent)ev);
						break;
					case UdpKitEventType.SessionReject:
						OnEventSessionReject((SessionRejectEvent)ev);
						break;
					case UdpKitEventType.Close:
						OnEventClose((CloseEvent)ev);
						// Returns instead of draining further; OnEventClose has already cleared
						// the remaining internal events.
						return;
					case UdpKitEventType.LanBroadcastEnable:
						OnEvent_LanBroadcast_Enable((LanBroadcastEnableEvent)ev);
						break;
					case UdpKitEventType.LanBroadcastDisable:
						OnEvent_LanBroadcast_Disable((LanBroadcastDisableEvent)ev);
						break;
					case UdpKitEventType.SessionSetHostInfo:
						OnEvent_Session_Host_SetInfo((SessionSetHostDataEvent)ev);
						break;
					case UdpKitEventType.SessionConnect:
						OnEvent_Session_Connect((SessionConnectEvent)ev);
						break;
					case UdpKitEventType.SessionReconnect:
						OnEvent_Session_Reconnect((SessionReconnectEvent)ev);
						break;
					case UdpKitEventType.MasterServerConnect:
						OnEvent_MasterServer_Connect((MasterServerConnectEvent)ev);
						break;
					case UdpKitEventType.MasterServerDisconnect:
						OnEvent_MasterServer_Disconnect((MasterServerDisconnectEvent)ev);
						break;
					case UdpKitEventType.MasterServerSessionListRequest:
						OnEvent_MasterServer_SessionListRequest((MasterServerRequestSessionListEvent)ev);
						break;
					case UdpKitEventType.OnlineStateUpdateStatus:
						OnEvent_OnlineState_UpdateStatus((OnlineStateUpdateStatusEvent)ev);
						break;
					case UdpKitEventType.MasterServerRelayClientError:
						OnEvent_MasterServer_RelayClientError((MasterRelayClientErrorEvent)ev);
						break;
					case UdpKitEventType.MasterServerSetDeviceToken:
						OnEvent_MasterServer_SetDeviceToken((MasterSetDeviceTokenEvent)ev);
						break;
					case UdpKitEventType.EnableEncryption:
						OnEvent_Enable_Encryption((EnableEncryptionEvent)ev);
						break;
					case UdpKitEventType.DisableEncryption:
						OnEvent_Disable_Encryption((DisableEncryptionEvent)ev);
						break;
					case UdpKitEventType.SessionTerminated:
						OnEvent_Call_Terminated((SessionTerminatedEvent)ev);
						break;
                    case UdpKitEventType.SessionSendEnd:
                        OnEvent_Call_SendEnd((SessionSendEndEvent)ev);
                        break;
					case UdpKitEventType.Start:
						UdpLog.Error("Can not send event of type {0} after the socket has started", ev.Type);
						break;
					default:
						UdpLog.Error("Unknown event type {0}", ev.Type);
						break;
				}
			}
		}

		/// <summary>
		/// The peer client exists only after a successful bind. The caller's ResetEvent travels
		/// back inside both the done and the failed event.
		/// </summary>
		void OnEventStart(StartEvent start) {
			if (CreatePhysicalSocket(start.EndPoint, UdpSocketState.Running)) {

				peerClient = new PeerClient(PeerId, Config, this, this, protocolMessageClient, this);

				Raise(new StartDoneEvent {
					EndPoint = PlatformSocket.LocalEndPoint,
					ResetEvent = start.ResetEvent
				});
			} else {
				Raise(new StartFailedEvent {
					ResetEvent = start.ResetEvent
				});
			}
		}

		void OnEvent_Enable_Encryption(EnableEncryptionEvent ev) {
			// True when encryption was off before this event, so EncryptionEnabledEvent is raised
			// only when it turns on, even if Enable is called again with a key.
			bool enabled = this.encryption.EncryptionEnabled == false;
			if (!String.IsNullOrEmpty(ev.Base64PublicKey)) {
				this.encryption.Enable(ev.Base64PublicKey);
			} else {
				this.encryption.Enable();
			}
			if (enabled) {
				this.Raise(new EncryptionEnabledEvent());
			}
		}
		void OnEvent_Disable_Encryption(DisableEncryptionEvent ev) {
			if (this.encryption.EncryptionEnabled) {
				this.encryption.Disable();
			}
		}

		private void OnNoRouteToHost(UdpEndPoint endpoint) {
			if (this.peerClient != null) {
				this.peerClient.OnNoRouteToHost(endpoint);
			}
		}

		void OnEvent_Call_Terminated(SessionTerminatedEvent ev) {
			Raise(new SessionEndedEvent {
				CallSessionId = ev.CallSessionId,
				RemotePeerId = ev.RemotePeerId,
				Reason = ev.Reason
			});
		}

        /// <summary>
        /// With a master client the server ends the session. Otherwise the LAN call's stored
        /// context is removed and used to send LanEndSession; an unknown call session sends
        /// nothing.
        /// </summary>
        void OnEvent_Call_SendEnd(SessionSendEndEvent ev) {
            if (masterClient != null) {
                masterClient.EndSession(ev.CallSessionId, ev.RemotePeerId, ev.Reason);
            } else if (peerClient.LanCalls.Remove(ev.CallSessionId, out IResponseContext rctxt)) {
                peerClient.Send<LanEndSession>(rctxt, (msg) => {
                    msg.CallSessionId = ev.CallSessionId;
                    msg.RemotePeerId = ev.RemotePeerId;
                    msg.Reason = ev.Reason;
                });
            }
        }

		/// <summary>
		/// Over LAN the reply goes to the context stored when the caller's LanCallerInitiate
		/// arrived; with no stored context, nothing is sent.
		/// </summary>
		void OnEventAccept(SessionAcceptEvent ev) {
			if (masterClient != null) {
				masterClient.Accept(ev.CallSessionId, ev.RemotePeerId, ev.SDP);
			} else if (peerClient.LanCalls.TryGetValue(ev.CallSessionId, out IResponseContext rctxt)) {
				LanAccept(ev.CallSessionId, ev.RemotePeerId, ev.SDP, rctxt);
			}
		}

		/// <summary>
		/// Tells the application first, then withdraws the other offers made to the same user.
		/// Sessions are matched by the accepted peer id, and every other peer id or LAN endpoint of
		/// those sessions gets a cancel.
		/// </summary>
		void OnEventAccepted(SessionAcceptedEvent ev) {
			Raise(new AcceptedEvent {
				CallSessionId = ev.CallSessionId,
				RemotePeerId = ev.RemotePeerId,
				SDP = ev.SDP
			});

            // Lazy query; each branch below runs it against the current session list.
            var info = sessionManager.Sessions.Values.Where(session => session.RemotePeerIds(SessionSource).Contains(ev.RemotePeerId));
			if (masterClient != null) {
				foreach (var session in info) {
					var ids = session.RemotePeerIds(UdpSessionSource.Master).Where(e => !e.Equals(ev.RemotePeerId));
					foreach (Guid peerId in ids) {
						masterClient.CancelOutgoingSession(ev.CallSessionId, peerId, CallSessionTermination.None);
					}
				}
			} else {
				// we aren't accepting from the server, but from a peer
				// notify the rest of our unanswered offers that they've been rejected
				foreach (UserSession session in info) {
					// The accepted peer id is passed to LanEndPoints, so the endpoints returned
					// depend on that overload.
					var endPoints = session.LanEndPoints(ev.RemotePeerId);
					foreach (var ep in endPoints) {
						var rctxts = UnsolicitedEndPointsForPeerToPeer(ep, ev.CallSessionId);
						foreach (var rctxt in rctxts) {
							peerClient.Send<LanEndSession>(rctxt, (msg) => {
								msg.CallSessionId = ev.CallSessionId;
								msg.Reason = CallSessionTermination.None;
							});
						}
					}
				}
			}
		}

		/// <summary>
		/// ICE candidates go only through the master server; on LAN the event is dropped.
		/// </summary>
		void OnEventICECandidate(SessionSendICECandidateEvent ev) {
			if (masterClient != null) {
				masterClient.SendICECandidate(ev.CallSessionId, ev.RemotePeerId, ev.ICECandidate, ev.SDPMlineIndex, ev.SDPMid);
			}
		}

		/// <summary>
		/// Unlike OnEventAccepted, this cancels every peer id and every LAN endpoint of the
		/// matching sessions, including the one named in the event.
		/// </summary>
		void OnEventSessionCancel(SessionCancelEvent ev) {
			var info = sessionManager.Sessions.Values.Where(session => session.RemotePeerIds(SessionSource).Contains(ev.RemotePeerId));

			if (masterClient != null) {
				foreach (var session in info) {
					foreach (Guid peerId in session.RemotePeerIds(UdpSessionSource.Master)) {
						masterClient.CancelOutgoingSession(ev.CallSessionId, peerId, ev.Reason);
					}
				}
			} else {
				foreach (var session in info) {
					var endPoints = session.LanEndPoints();
					foreach (var ep in endPoints) {
						var rctxts = UnsolicitedEndPointsForPeerToPeer(ep, ev.CallSessionId);
						foreach (var rctxt in rctxts) {
							peerClient.Send<LanEndSession>(rctxt, (msg) => {
								msg.CallSessionId = ev.CallSessionId;
								msg.Reason = ev.Reason;
							});
						}
					}
				}
			}
		}

		/// <summary>
		/// Rejecting is sent only through the master server; without one, nothing is sent.
		/// </summary>
		void OnEventSessionReject(SessionRejectEvent ev){
			if (masterClient != null) {
				masterClient.CancelIncomingSession(ev.CallSessionId, ev.RemotePeerId, ev.Reason);
			}
		}

		void LanAccept(Guid callSessionId, Guid remotePeerId, String SDP, IResponseContext remotePeerResponseContext) {
			peerClient.Send<LanCalleeAccept>(remotePeerResponseContext, msg => {
				msg.RemotePeerId = remotePeerId;
                msg.SDP = new SDP(SDP);
				msg.CallSessionId = callSessionId;
			});
		}

		/// <summary>
		/// Acts only when Running: it closes the application queue and clears pending internal
		/// events, and the new Shutdown state makes the network loop leave its Running phase and
		/// tear down.
		/// </summary>
		void OnEventClose(CloseEvent close) {
			if (ChangeState(UdpSocketState.Running, UdpSocketState.Shutdown)) {
				eventQueueOut.Close();
				eventQueueIn.Clear();
			}
        }

		/// <summary>
		/// The master client is created once and kept for later connects. Over TCP its priority is
		/// LOW, otherwise MEDIUM, and the host keep-alive and time-out come from Config.
		/// </summary>
		void OnEvent_MasterServer_Connect(MasterServerConnectEvent ev) {
			if (masterClient == null) {
				masterClient = new MasterClient(this, platform, this, this, protocolMessageClient, this.encryption, sessionManager, this, platform, this,
					ev.TCPEnabled ? SocketPriority.LOW : SocketPriority.MEDIUM, this.Config.HostKeepAliveInterval, this.Config.HostTimeOut);
			}

			// Each TCP connect replaces the earlier TCP reader and socket, so there is at most one
			// TCP reader. The new reader feeds Process directly.
			if (ev.TCPEnabled) {
				if (TCPNetworkReader != null) {
					TCPNetworkReader.Close();
					networkReaders.Remove(TCPNetworkReader);
				}

				this.nativeTcpSocket?.Dispose();
				this.nativeTcpSocket = this.platform.CreateNativeTcpSocket(ev.EndPoint);
                TCPNetworkReader = new NetworkReader(platform, new TcpPlatformSocket(this.nativeTcpSocket), Process, Constants.BufferSize);
				networkReaders.Add(TCPNetworkReader);
			}

			masterClient.Connect(ev.EndPoint, ev.Groups);
		}

		void OnEvent_MasterServer_Disconnect(MasterServerDisconnectEvent ev) {
			if (masterClient != null) {
				masterClient.Disconnect();
			}
		}

		void OnEvent_MasterServer_SessionListRequest(MasterServerRequestSessionListEvent ev) {
			if (masterClient != null) {
				masterClient.RequestSessionList();
			}
		}

		void OnEvent_MasterServer_SetDeviceToken(MasterSetDeviceTokenEvent ev) {
			sessionManager.DeviceToken = ev.DeviceToken;
			this.masterClient?.SetDeviceToken();
		}

		void OnEvent_MasterServer_RelayClientError(MasterRelayClientErrorEvent error) {
			if (masterClient != null) {
				masterClient.RelayClientError(error.RemotePeerId, error.ErrorId);
			}
		}

		/// <summary>
		/// The status goes to the server only when a master client exists and this peer is a named
		/// host, but it is always stored locally for later registrations.
		/// </summary>
		void OnEvent_OnlineState_UpdateStatus(OnlineStateUpdateStatusEvent ev) {
			if (masterClient != null && sessionManager.IsHostWithName) {
				masterClient.UpdateStatus(ev.state);
			}
			sessionManager.OnlineState = ev.state;
		}

		/// <summary>
		/// Stores the host data first so that RegisterHost, when a master client exists, sends the
		/// new values.
		/// </summary>
		void OnEvent_Session_Host_SetInfo(SessionSetHostDataEvent ev) {
			sessionManager.SetHostInfo(ev);
			this.masterClient?.RegisterHost();
		}

		void OnEvent_Session_Connect(SessionConnectEvent connect) {
			UdpLog.Info("[{0}] Connecting to call session {1}; master client is {2}",
				nameof(OnEvent_Session_Connect), connect.CallSessionId, masterClient == null ? "unavailable" : "available");

			if (masterClient != null) {
                masterClient.ConnectToSession(connect.CallSessionId, connect.SDP, connect.Token, connect.RemoteSession);
            } else {
                LanSessionConnect(connect);
            }
        }

        void OnEvent_Session_Reconnect(SessionReconnectEvent reconnect) {
			UdpLog.Info("[{0}] reconnecting to call session {1}; master client is {2}",
				nameof(OnEvent_Session_Reconnect), reconnect.CallSessionId, masterClient == null ? "unavailable" : "available");

			if (masterClient != null) {
				masterClient.ReconnectToPeer(reconnect.CallSessionId, reconnect.SDP, reconnect.Token, reconnect.RemotePeerId);
			} else {
				LanSessionReconnect(reconnect);
			}
		}

		/// <summary>
		/// Sends LanCallerInitiate through every peer-to-peer context to every LAN endpoint of the
		/// remote session. The remote session must implement IOfflineConnectableUserSession, or the
		/// cast throws.
		/// </summary>
		void LanSessionConnect(SessionConnectEvent connect) {
			foreach (var ep in ((IOfflineConnectableUserSession)connect.RemoteSession).LanEndPoints()) {
				var rctxts = UnsolicitedEndPointsForPeerToPeer(ep, connect.CallSessionId);
				foreach (var rctxt in rctxts) {
					peerClient.Send<LanCallerInitiate>(rctxt, msg => {
						msg.CallSessionId = connect.CallSessionId;
						msg.SDP = new SDP(connect.SDP);
						msg.Token = connect.Token;
					});
				}
			}
		}

		void LanSessionReconnect(SessionReconnectEvent reconnect) {

		}

		void OnEvent_LanBroadcast_Enable(LanBroadcastEnableEvent ev) {
			broadcastManager.Enable(ev);
		}

		void OnEvent_LanBroadcast_Disable(LanBroadcastDisableEvent ev) {
			broadcastManager.Disable();
		}

		/// <summary>
		/// LAN discovery on its own broadcast socket, with its own protocol client and queues but
		/// no thread of its own. The network loop's call to Update does all its work, at most one
		/// ack, one outgoing message and one received packet per call.
		/// </summary>
		class BroadcastManager {
			private readonly UdpSocket socket;
			private readonly ITimestampProvider timestampProvider;

			/// <summary>
			/// Disable clears the native socket, so this turns false after Disable even though the
			/// protocol client is kept.
			/// </summary>
			public bool IsEnabled { get { return protocolService != null && protocolClient != null && nativeSocket != null; } }
            private bool IsHost = true;

			private BlockingQueue<Protocol.Query> pendingAcks;
			private SendQueue outgoingMessages;

			private Protocol.ProtocolService protocolService;
			private Protocol.ProtocolClient protocolClient;

			private INativeSocket nativeSocket;

			private IResponseContext broadcastContext;
			private uint lastSend;

			private readonly byte[] receiveBuffer;
			private readonly byte[] sendBuffer;

			public BroadcastManager(UdpSocket socket, ITimestampProvider timestampProvider) {
				this.socket = socket ?? throw new ArgumentNullException(nameof(socket));
				this.timestampProvider = timestampProvider ?? throw new ArgumentNullException(nameof(timestampProvider));

				this.receiveBuffer = new byte[Constants.BufferSize];
				this.sendBuffer = new byte[Constants.BufferSize];
			}

			public void Update(uint now) {
				if (IsEnabled == false) {
					return;
				}

				// Acks are sent here directly, because the socket-wide query-acker thread never
				// sees this client's queries.
				if (pendingAcks.TryNonBlockingDequeue(out Protocol.Query query)) {
					var msg = protocolClient.CreateMessage<Protocol.Ack>(query);
					protocolClient.Send(msg, query.Sender);
				}

				if (outgoingMessages.TryNonBlockingDequeue(out OutgoingProtocolMessage outgoing)) {
					int sendlen = protocolClient.WriteMessage(outgoing.Message, this.sendBuffer);
					// Only a negative result counts as a failed send; it is logged and the message
					// is not retried.
					if (outgoing.ResponseContext.Send(sendBuffer, sendlen) < 0) {
						UdpLog.Warn("[{0}] error sending message {1} to {2}", nameof(BroadcastManager), outgoing.Message.MessageId, outgoing.ResponseContext.EndPoint);
					}
				}

				// peek at the native connection, see if there's a packet to handle
				if (this.nativeSocket.Poll(0)) {
					// ReceiveData fills in the sender's address by ref, starting from Any.
					var ep = UdpEndPoint.Any;
					int recvlen = this.nativeSocket.ReceiveData(this.receiveBuffer, this.receiveBuffer.Length, ref ep);
					var data = protocolClient.ParseMessage(this.receiveBuffer, recvlen);
					data.Sender = new BroadcastResponseContext(ep, this.nativeSocket);

					protocolClient.HandleMessage(data);
				}

				// Hosts and peers both search. With BroadcastInterval 1000 and lastSend 0, the
				// first search goes out once now passes 1000, and the next once now passes the new
				// lastSend plus 1000. Disable clears broadcastContext, which stops the searches.
				if (lastSend + socket.Config.BroadcastInterval < now && broadcastContext != null) {
					protocolService.Send<Protocol.BroadcastSearch>(broadcastContext);
					lastSend = now;
				}
			}

			/// <summary>
			/// Replies through the broadcast socket to one endpoint. It is usable only peer to peer
			/// and has an empty identifier.
			/// </summary>
			public class BroadcastResponseContext : IResponseContext, ISocketBase {
				private INativeSocket socket;
                public Guid Identifier => Guid.Empty;
                public UdpEndPoint EndPoint { get; }
                public SocketPriority Priority => SocketPriority.MEDIUM;
				public string Protocol => "UDP Broadcast";
				public bool PeerToPeer => true;
				public bool PeerToServer => false;

				public int Send(byte[] data, int length) {
					return this.socket.SendData(data, length, this.EndPoint);
				}

				public BroadcastResponseContext(UdpEndPoint endPoint, INativeSocket socket) {
					this.EndPoint = endPoint;
					this.socket = socket;
				}
			}

			/// <summary>
			/// Refuses IPv6. A second Enable disposes the old socket and builds new queues and a
			/// new client, so anything still pending from before is dropped.
			/// </summary>
			public void Enable(LanBroadcastEnableEvent args) {
				if (args.LocalEndpoint.Address is UdpIPv6Address || args.BroadcastEndPoint.Address is UdpIPv6Address) {
					UdpLog.Error("[{0}.{1}] Broadcast not support on IPV6.", nameof(BroadcastManager), nameof(Enable));
					return;
				}

                UdpLog.Info("[{0}.{1}] Broadcast mode enabled. HostMode:{2} Local:{3} Broadcast:{4}",
                    nameof(BroadcastManager), nameof(Enable), args.IsHost, args.LocalEndpoint, args.BroadcastEndPoint);

			    this.IsHost = args.IsHost;
				if (IsEnabled) {
					// Already listening, shut it down first
					nativeSocket.Dispose();
				}
                   
                this.nativeSocket = this.socket.platform.CreateNativeBroadcastSocket(args.LocalEndpoint);
				this.broadcastContext = new BroadcastResponseContext(args.BroadcastEndPoint, this.nativeSocket);

				this.pendingAcks = new BlockingQueue<Protocol.Query>();
				this.outgoingMessages = new SendQueue();

				this.protocolClient = new Protocol.ProtocolClient(socket.PeerId, this.outgoingMessages);
				this.protocolService = new Protocol.ProtocolService(this.protocolClient);

				this.protocolClient.SetHandler<Protocol.BroadcastSearch>(this.OnBroadcastSearch);
				this.protocolClient.SetHandler<Protocol.BroadcastSession>(this.OnBroadcastSession);
			}

			/// <summary>
			/// Only hosts answer, and never their own search. The reply carries the main socket's
			/// port, not the broadcast port, so peers reach the host on its main socket.
			/// </summary>
			private void OnBroadcastSearch(Protocol.BroadcastSearch search) {
                if (!IsHost || search.PeerId == socket.PeerId) return;
				protocolService.Send<Protocol.BroadcastSession>(search.Sender, msg => {
					msg.Host = socket.sessionManager.GetLocalSession();
					msg.Port = this.socket.PlatformSocket.LocalEndPoint.Port;
				});
			}

			/// <summary>
			/// The host's LAN endpoint is the sender's address from the broadcast packet plus the
			/// announced port. The session is marked Lan and stamped with the current UTC ticks
			/// before it goes to the session manager.
			/// </summary>
			private void OnBroadcastSession(Protocol.BroadcastSession session) {
				if (session.PeerId != socket.PeerId) {

					var host = session.Sender.EndPoint.Address;
					var port = session.Port;

					session.Host._lanEndPoint = new UdpEndPoint(host, (ushort)port);
					session.Host._source = UdpSessionSource.Lan;
					session.Host._lastSeen = (ulong)DateTime.UtcNow.Ticks;

					UdpLog.Info($"[{nameof(OnBroadcastSession)}]: host {session.Host.Id} info updated\n[{session.Host}]");
					socket.sessionManager.UpdateSession(session.Host);
				}
			}

			/// <summary>
			/// Always clears the LAN sessions, even when broadcast was not enabled.
			/// </summary>
			public void Disable() {
				if (IsEnabled) {
					nativeSocket.Dispose();
                    nativeSocket = null;
                }
                socket.sessionManager.Clear(UdpSessionSource.Lan);

				protocolService = null;
				broadcastContext = null;
			}
		}

		/// <summary>
		/// Handles the LAN call messages that arrive on the socket's main protocol client. LanCalls
		/// remembers the remote peer's context for each call so that accept and end can reply to
		/// the same place.
		/// </summary>
		internal sealed class PeerClient : Protocol.ProtocolService {
			private readonly UdpConfig Config;
			private readonly IEventRaiser<ApplicationEvent> ApplicationEventRaiser;
			private readonly IEventRaiser<UdpKitEvent> UdpKitEventRaiser;
            IUnsolicitedEndpoints UnsolicitedEndpoints;
			Guid PeerId;
			// The remote peer's context of each LAN call, by call session id.
			internal readonly Dictionary<Guid, IResponseContext> LanCalls = new Dictionary<Guid, IResponseContext>();

            public PeerClient(Guid peerId, UdpConfig config, IEventRaiser<ApplicationEvent> applicationEventRaiser, IEventRaiser<UdpKitEvent> udpKitEventRaiser, Protocol.IProtocolMessager client, IUnsolicitedEndpoints unsolicitedEndpoints)
            : base(client) {
				this.Config = config ?? throw new ArgumentNullException(nameof(config));
				this.ApplicationEventRaiser = applicationEventRaiser ?? throw new ArgumentNullException(nameof(applicationEventRaiser));
				this.UdpKitEventRaiser = udpKitEventRaiser ?? throw new ArgumentNullException(nameof(udpKitEventRaiser));
                this.UnsolicitedEndpoints = unsolicitedEndpoints ?? throw new ArgumentNullException(nameof(unsolicitedEndpoints));
                this.PeerId = peerId;

				this.MessageHandler.SetHandler<Protocol.LanCallerInitiate>(this.OnLanCallerInitiate);
				this.MessageHandler.SetHandler<Protocol.LanCalleeAccept>(this.OnLanCalleeAccept);
				this.MessageHandler.SetHandler<Protocol.LanEndSession>(this.OnLanSessionCancel);
			}

			public void Update(uint now) {
			}

			public void OnNoRouteToHost(UdpEndPoint endpoint) {
			}

			/// <summary>
			/// Stores the callee's context and raises an internal event, so the network loop's
			/// OnEventAccepted tells the application and cancels the other offers.
			/// </summary>
			private void OnLanCalleeAccept(Protocol.LanCalleeAccept lanCalleeAccept) {
				LanCalls[lanCalleeAccept.CallSessionId] = lanCalleeAccept.Sender;
				UdpKitEventRaiser.Raise(new SessionAcceptedEvent {
					CallSessionId = lanCalleeAccept.CallSessionId,
					RemotePeerId = lanCalleeAccept.PeerId,
					SDP = lanCalleeAccept.SDP.String
				});
			}

			/// <summary>
			/// Goes straight to the application as a connect request; the stored context lets a
			/// later Accept answer the caller.
			/// </summary>
			void OnLanCallerInitiate(Protocol.LanCallerInitiate lanCallerInitiate) {
				LanCalls[lanCallerInitiate.CallSessionId] = lanCallerInitiate.Sender;
				ApplicationEventRaiser.Raise(new SessionConnectRequestEvent {
					CallSessionId = lanCallerInitiate.CallSessionId,
					RemotePeerId = lanCallerInitiate.PeerId,
					Token = lanCallerInitiate.Token,
					RemoteSDP = lanCallerInitiate.SDP.String,
					lanContext = lanCallerInitiate.Sender
				});
			}

			/// <summary>
			/// Forgets the call and raises SessionTerminatedEvent, which the network loop turns
			/// into SessionEndedEvent for the application.
			/// </summary>
			private void OnLanSessionCancel(Protocol.LanEndSession evt) {
				LanCalls.Remove(evt.CallSessionId);
				UdpKitEventRaiser.Raise(new SessionTerminatedEvent {
					CallSessionId = evt.CallSessionId,
					RemotePeerId = evt.PeerId,
					Reason = evt.Reason
				});
			}
		}
	}
}
