/*
 * Keeps a client's link to a master server and relays session signalling through it. Connect
 * records the endpoint and groups, and NetworkReadersUpdate then sends a NetworkChannelConnect on
 * every unsolicited channel, tracking each in NetworkChannelConnectAttempts. Acks and failures
 * mark those attempts, and the periodic Update picks one succeeded channel as
 * primaryNetworkChannel and sends PeerConnect. AckPeerConnect makes the client a peer, registers
 * its groups and may register it as host; AckHostRegister then marks it as host. KeepAlive and the
 * many handlers share two timers, and Ignore drops any message not tied to the primary channel's
 * endpoint.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UdpKit.Encryption;
using UdpKit.Interfaces;
using UdpKit.Interfaces.Socket;
using UdpKit.Protocol;

namespace UdpKit {
  sealed class MasterClient : ProtocolService, IMasterClient {
    #region Fields
    /// <summary>
    /// Grace period added to an attempt's ConnectSentTime; until it passes, only a TCP or Encrypted
    /// TCP channel can become primary.
    /// </summary>
    const int TCP_CONNECT_GRACE_TIME_MS = 5_000;

    enum ConnectionState {
      Disconnected,
      Connecting,
      Connected
    }

    IResponseContext primaryNetworkChannel;
    UdpEndPoint EndPoint;
    /// <summary>
    /// Keyed by the NetworkChannelConnect message that was sent, so an ack or failure is matched
    /// through that key; clearing it makes late replies to earlier attempts be ignored.
    /// </summary>
    Dictionary<NetworkChannelConnect, NetworkChannelConnectState> NetworkChannelConnectAttempts = new Dictionary<NetworkChannelConnect, NetworkChannelConnectState>();
    /// <summary>
    /// Replaced by Connect and emptied by Disconnect; AckPeerConnect and AckHostRegister send one
    /// registration per entry.
    /// </summary>
    HashSet<Guid> Groups = new HashSet<Guid>();
    /// <summary>
    /// Set from the version in a channel ack and put on connected and disconnect events; Disconnect
    /// resets it to null.
    /// </summary>
    Version remoteVersion;

    readonly ISessionStatus SessionStatus;
    readonly IEventRaiser<ApplicationEvent> ApplicationEventRaiser;
    readonly IEventRaiser<UdpKitEvent> UdpKitEventRaiser;
    readonly IUser User;
    readonly ITimestampProvider TimestampProvider;

    readonly ISocketEndPoints SocketEndPoints;

    /// <summary>
    /// Paces outgoing keep-alives: AckHostRegister forces it expired, KeepAlive resets it after
    /// each send, and UpdateStatus pauses or resumes it.
    /// </summary>
    readonly PausableTimeout keepAliveTimeout;
    /// <summary>
    /// Reset by most messages from the primary endpoint; KeepAlive disconnects once it expires
    /// while registered.
    /// </summary>
    readonly ResettableTimeout connectionTimeout;
    readonly ISocketFactory SocketFactory;
    readonly IClientEncryption Encryption;
    readonly IUnsolicitedEndpoints UnsolicitedEndpoints;
    readonly SocketPriority PreferredSocketPriority;



    ConnectionState connectionState;

    #endregion



    #region Properties

    ConnectionState CurrentConnectionState {
      get {
        return connectionState;
      }

      // Logs every assignment, including one that leaves the value unchanged.
      set {
        UdpLog.Info("[{0}.{1}] changed from {2} to {3}", nameof(MasterClient), nameof(CurrentConnectionState), connectionState, value);
        connectionState = value;
      }
    }

    /// <summary>
    /// True once PeerConnect or HostRegister has been acknowledged; KeepAlive and OnFailedQuery act
    /// only in that case.
    /// </summary>
    bool IsRegistered {
      get {
        return IsConnectedHost || IsConnectedPeer;
      }
    }

    public bool IsConnectedPeer {
      get;
      private set;
    }

    public bool IsConnectedHost {
      get;
      private set;
    }

    /// <summary>
    /// Requires both the Connected state and a primary channel; Disconnect clears both.
    /// </summary>
    public bool IsConnected {
      get {
        return CurrentConnectionState == ConnectionState.Connected && primaryNetworkChannel != null;
      }
    }

    public IResponseContext ConnectedContext {
      get {
        return primaryNetworkChannel;
      }
    }

    public string Protocol {
      get {
        // Empty string while no primary channel is chosen.
        return primaryNetworkChannel?.Protocol ?? string.Empty;
      }
    }
    #endregion



    #region ProtocolService Methods



    public MasterClient(IUser user,
                        ITimestampProvider timestampProvider,
                        IEventRaiser<ApplicationEvent> applicationEventRaiser,
                        IEventRaiser<UdpKitEvent> udpKitEventRaiser,
                        IProtocolMessager protocolMessager,
                        IClientEncryption encryption,
                        ISessionStatus sessionStatus,
                        ISocketEndPoints socketEndPoints,
                        ISocketFactory socketFactory,
                        IUnsolicitedEndpoints unsolicitedEndpoints,
                        SocketPriority preferSocketPriority,
                        UInt32 HostKeepAliveInterval,
                        UInt32 HostTimeOut)
      : base(protocolMessager) {
      // Every dependency is checked for null, so the object cannot be built half-wired.
      Encryption = encryption ?? throw new ArgumentNullException(nameof(encryption));
      this.SessionStatus = sessionStatus ?? throw new ArgumentNullException(nameof(sessionStatus));
      this.ApplicationEventRaiser = applicationEventRaiser ?? throw new ArgumentNullException(nameof(applicationEventRaiser));
      this.UdpKitEventRaiser = udpKitEventRaiser ?? throw new ArgumentNullException(nameof(udpKitEventRaiser));
      this.User = user ?? throw new ArgumentNullException(nameof(user));
      this.TimestampProvider = timestampProvider ?? throw new ArgumentNullException(nameof(timestampProvider));
      this.SocketEndPoints = socketEndPoints ?? throw new ArgumentNullException(nameof(socketEndPoints));
      this.SocketFactory = socketFactory ?? throw new ArgumentNullException(nameof(socketFactory));
      this.UnsolicitedEndpoints = unsolicitedEndpoints ?? throw new ArgumentNullException(nameof(unsolicitedEndpoints));
      PreferredSocketPriority = preferSocketPriority;

      // Both timers start from the same moment. The keep-alive timer uses HostKeepAliveInterval,
      // and NetworkReadersUpdate runs it from the current time later.
      var now = timestampProvider.GetPrecisionTime();
      keepAliveTimeout = new PausableTimeout(HostKeepAliveInterval, now, false);
      connectionTimeout = new ResettableTimeout(HostTimeOut, now);

      CurrentConnectionState = ConnectionState.Disconnected;
      // SetCallbacks takes a success and a failure callback for queries this client sends.
      // PeerConnect is given no failure callback.
      MessageHandler.SetCallbacks<NetworkChannelConnect>(AckNetworkChannelConnect, OnNetworkChannelConnectFailed);
      MessageHandler.SetCallbacks<PeerConnect>(AckPeerConnect, null);
      MessageHandler.SetCallbacks<HostRegister>(AckHostRegister, OnFailedQuery);
      MessageHandler.SetCallbacks<PeerGroupRegister>(AckPeerGroupRegister, OnFailedQuery);
      MessageHandler.SetCallbacks<HostGroupRegister>(AckHostGroupRegister, OnFailedQuery);
      MessageHandler.SetCallbacks<GetHostList>(OnProtocolMessage, OnFailedQuery);
      MessageHandler.SetCallbacks<CancelIncomingSession>(OnProtocolMessage, OnFailedQuery);
      MessageHandler.SetCallbacks<CancelOutgoingSession>(OnProtocolMessage, OnFailedQuery);
      MessageHandler.SetCallbacks<EndSession>(OnProtocolMessage, OnFailedQuery);
      MessageHandler.SetCallbacks<HostStatusChange>(OnProtocolMessage, OnFailedQuery);
      MessageHandler.SetCallbacks<UnregisterDevice>(OnProtocolMessage, OnFailedQuery);
      MessageHandler.SetCallbacks<CallerInitiate>(OnProtocolMessage, OnFailedQuery);
      MessageHandler.SetCallbacks<CalleeAccept>(OnProtocolMessage, OnFailedQuery);
      MessageHandler.SetCallbacks<DeviceTokenRegister>(OnProtocolMessage, OnFailedQuery);
      MessageHandler.SetCallbacks<AddICECandidate>(OnProtocolMessage, OnFailedQuery);

      // SetHandler binds messages that arrive from the server. CalleeAccept, CallerInitiate,
      // EndSession and AddICECandidate appear both here and above, one binding for the client's
      // own sends and one for incoming messages.
      MessageHandler.SetHandler<HostInfo>(OnHostInfo);
      MessageHandler.SetHandler<MultiHostInfo>(OnMultiHostInfo);
      MessageHandler.SetHandler<RelayedClientError>(OnRelayedClientError);
      MessageHandler.SetHandler<CalleeAccept>(OnCalleeAcceptConnectionInitiation);
      MessageHandler.SetHandler<HostDisconnected>(OnHostDisconnected);
      MessageHandler.SetHandler<CallerInitiate>(OnCallerInitiated);
      MessageHandler.SetHandler<EndSession>(OnEndSession);
      MessageHandler.SetHandler<PeerKeepAliveAck>(OnPeerKeepAliveAck);
      MessageHandler.SetHandler<AddICECandidate>(OnAddICECandidate);
    }

    /// <summary>
    /// Chooses a channel first, so a newly connected client already has its timers in play when
    /// KeepAlive runs on the same tick.
    /// </summary>
    public void Update(uint now) {
      this.UpdateNetworkChannelPeerConnections();
      this.KeepAlive(now);
    }



    /// <summary>
    /// Runs only while Connecting or Disconnected with pending attempts. It turns one succeeded
    /// attempt into the primary channel and sends PeerConnect on it.
    /// </summary>
    private void UpdateNetworkChannelPeerConnections() {
      if (this.CurrentConnectionState == ConnectionState.Connected) {
        return;
      }

      if (NetworkChannelConnectAttempts.Count == 0) {
        return;
      }

      var anySucceeded = NetworkChannelConnectAttempts.Count > 0 && NetworkChannelConnectAttempts.Values.Any(x => x.State == NetworkChannelConnectionStatus.Succeeded);

      // All attempts have failed, with none still pending, so the connect is abandoned and
      // Disconnect raises FailedToConnect.
      if (NetworkChannelConnectAttempts.Count > 0 && NetworkChannelConnectAttempts.Values.All(x => x.State == NetworkChannelConnectionStatus.Failed)) {
        UdpLog.Error("[{0}.{1}] Could not connect to master server at {2}", nameof(MasterClient), nameof(UpdateNetworkChannelPeerConnections), EndPoint);
        this.Disconnect(MasterDisconnectReason.FailedToConnect, $"Could not connect to master server at {EndPoint}");
        return;
      }

      if (anySucceeded) {
        // Ordered by ascending Priority value. A channel is taken at once if its protocol is TCP
        // or Encrypted TCP; any other waits for the grace time. Example: UDP priority 1 sent at
        // 10,000 and TCP priority 2 both succeed at 12,000; UDP is skipped, since 15,000 > 12,000,
        // and TCP is chosen. Polled at 15,000 before TCP succeeds, UDP would be taken.
        var successfulConnects = NetworkChannelConnectAttempts
            .Where(pair => pair.Value.State == NetworkChannelConnectionStatus.Succeeded)
            .OrderBy(pair => pair.Value.ResponseContext.Priority)
            .ToList();

        var now = TimestampProvider.GetPrecisionTime();
        foreach (var kvp in successfulConnects) {
          var channel = kvp.Value.ResponseContext;
          if (channel == null) {
            UdpLog.Error("[{0}.{1}] Connecting to master server as peer {2} but missing networkChannel", nameof(MasterClient), nameof(UpdateNetworkChannelPeerConnections), User.PeerId);
            continue;
          }

          var timeoutTime = kvp.Value.ConnectSentTime + TCP_CONNECT_GRACE_TIME_MS;
          if (channel.Protocol == "TCP" ||
              channel.Protocol == "Encrypted TCP" ||
              timeoutTime <= now) {
            this.primaryNetworkChannel = channel;
            this.CurrentConnectionState = ConnectionState.Connected;
            UdpLog.Info("[{0}.{1}] Connecting to master server as peer {2} on channel {3} with priority {4}", nameof(MasterClient), nameof(UpdateNetworkChannelPeerConnections), User.PeerId, channel.Protocol, channel.Priority);
            // Clearing the attempts makes later acks for the other channels fail the ContainsKey
            // check in AckNetworkChannelConnect.
            this.NetworkChannelConnectAttempts.Clear();

            ApplicationEventRaiser.Raise(new MasterServerNetworkChannelConnectedEvent {
              EndPoint = channel.EndPoint,
              MasterVersion = remoteVersion
            });

            // Peer status is not set here. IsConnectedPeer becomes true only when AckPeerConnect
            // receives the acknowledgment.
            this.Send<PeerConnect>(channel, msg => {
              msg.UserFullName = User.UserFullName;
            });
            return;
          }
        }
      }
    }

    /// <summary>
    /// Each request and relay below is sent only after PeerConnect has been acknowledged; otherwise
    /// it is dropped without a log.
    /// </summary>
    public void RequestSessionList() {
      if (this.IsConnectedPeer) {
        this.Send<GetHostList>(this.primaryNetworkChannel);
      }
    }

    public void RelayClientError(Guid peerid, Guid errorId) {
      if (this.IsConnectedPeer) {
        this.Send<RelayClientError>(primaryNetworkChannel, msg => {
          msg.RemotePeerId = peerid;
          msg.ErrorId = errorId;
        });
      }
    }

    public void Disconnect() {
      this.Disconnect(MasterDisconnectReason.Default, "");
    }

    /// <summary>
    /// Shared by the public Disconnect, failed or incompatible connects, failed deliveries and
    /// timeouts. The whole body is wrapped so that an exception is logged rather than thrown to the
    /// caller.
    /// </summary>
    private void Disconnect(MasterDisconnectReason reason, string message) {
      UdpLog.Info("[{0}.{1}] Disconnecting from server at {2} (connection state = {3}; Host = {4}; Peer = {5}) Reason = {6} Message = {7}", nameof(MasterClient), nameof(Disconnect), this.EndPoint.ToString(), CurrentConnectionState, IsConnectedHost, IsConnectedPeer, reason, message);
      try {
        // PeerDisconnect is sent only while a primary channel is still connected; no message is
        // sent during a Connecting phase.
        if (this.IsConnected) {
          this.Send<PeerDisconnect>(primaryNetworkChannel);
        }

        // Removes the sessions this client tagged with the Master source, such as those learned
        // through OnHostInfo.
        SessionStatus.Clear(UdpSessionSource.Master);
        this.NetworkChannelConnectAttempts.Clear();
        this.Groups.Clear();

        // Protocol is read from primaryNetworkChannel, so it must be captured before the channel
        // is cleared on the next line.
        var protocol = this.Protocol;
        this.primaryNetworkChannel = null;
        this.IsConnectedHost = false;
        this.IsConnectedPeer = false;

        if (protocol == "Encrypted UDP") {
          this.Encryption.ExpireMasterEncryptor();
        }

        MasterServerDisconnectedEvent evt = null;
        // No event is built when already Disconnected, so repeated calls raise at most one
        // MasterServerDisconnectedEvent.
        if (this.CurrentConnectionState != ConnectionState.Disconnected) {
          evt = new MasterServerDisconnectedEvent {
            EndPoint = this.EndPoint,
            MasterVersion = this.remoteVersion == null ? UdpKit.Version.Unknown : this.remoteVersion,
            Reason = reason,
            Message = message
          };
        }
        this.remoteVersion = null;
        this.EndPoint = UdpEndPoint.Any;
        // State is reset before the event is raised, so a handler that calls Connect finds the
        // client Disconnected and the request is accepted.
        this.CurrentConnectionState = ConnectionState.Disconnected;

        if (evt != null) {
          ApplicationEventRaiser.Raise(evt);
        }
      }
      catch (Exception ex) {
        UdpLog.Error("[{0}.{1}] Unhandled exception: {2}", nameof(MasterClient), nameof(Disconnect), ex);
      }
    }
    #endregion


    /// <summary>
    /// Only a registered host can cancel an incoming session; the outgoing-cancel and end-session
    /// methods below require peer status instead.
    /// </summary>
    public void CancelIncomingSession(Guid callSessionId, Guid RemotePeerId, CallSessionTermination reason) {
      if (IsConnectedHost) {      
        this.Send<CancelIncomingSession>(primaryNetworkChannel, msg => {
          msg.CallSessionId = callSessionId;
          msg.RemotePeerId = RemotePeerId;
          msg.Reason = reason;
        });
      }
    }

    public void CancelOutgoingSession(Guid callSessionId, Guid RemotePeerId, CallSessionTermination reason) {
      if (IsConnectedPeer) {
        this.Send<CancelOutgoingSession>(primaryNetworkChannel, msg => {
          msg.CallSessionId = callSessionId;
          msg.RemotePeerId = RemotePeerId;
          msg.Reason = reason;
        });
      }
    }

    public void EndSession(Guid callSessionId, Guid RemotePeerId, CallSessionTermination reason) {
      if (IsConnectedPeer) {
        this.Send<EndSession>(primaryNetworkChannel, msg => {
          msg.CallSessionId = callSessionId;
          msg.RemotePeerId = RemotePeerId;
          msg.Reason = reason;
        });
      }
    }
       
    /// <summary>
    /// The local online state is stored even when not connected. Online pauses the keep-alive timer
    /// and Offline runs it again from the current time; the change is sent to the server only when
    /// registered as host.
    /// </summary>
    public void UpdateStatus(OnlineState state) {
      this.SessionStatus.OnlineState = state;

      if (state == OnlineState.Online) {
        this.keepAliveTimeout.Pause();
      } else if (state == OnlineState.Offline) {
        this.keepAliveTimeout.Run(TimestampProvider.GetPrecisionTime());
      }

      if (this.IsConnectedHost) {
        this.Send<HostStatusChange>(primaryNetworkChannel, msg => {
          msg.OnlineState = state;
        });
        UdpLog.Info("Change state: {0}", state.ToString());
      }
    }

    /// <summary>
    /// Raises a UdpKit event only; the parameterless SetDeviceToken is the one that sends the token
    /// to the server.
    /// </summary>
    public void SetDeviceToken(DeviceToken token) {
      UdpKitEventRaiser.Raise(new MasterSetDeviceTokenEvent {
        DeviceToken = token
      });
    }

    public void UnregisterDevice() {
      if (IsConnectedHost) {
        this.Send<UnregisterDevice>(primaryNetworkChannel);
      }
    }


    #region IMasterClient Methods
    /// <summary>
    /// Accepted only from Disconnected; a call while Connecting or Connected logs a warning and
    /// keeps the current endpoint. Groups are copied into a new set, so duplicate ids register
    /// once.
    /// </summary>
    public void Connect(UdpEndPoint endPoint, Guid[] groups) {
      if (this.CurrentConnectionState == ConnectionState.Disconnected) {
        UdpLog.Info("[{0}.{1}] Connecting to master server {2} as user {3} with groups [{4}]", 
          nameof(MasterClient), nameof(Connect), endPoint.ToString(), this.User.UserFullName, String.Join(", ", groups.Select(g=>g.ToString()).ToArray()));
        this.EndPoint = endPoint;
        this.Groups = new HashSet<Guid>(groups);
        this.CurrentConnectionState = ConnectionState.Connecting;
        this.IsConnectedHost = false;
        this.IsConnectedPeer = false;

        // The master encryptor is expired before new connect messages go out, which happens only
        // when encryption is enabled.
        if (this.Encryption.EncryptionEnabled) {
          this.Encryption.ExpireMasterEncryptor();
        }
        NetworkReadersUpdate();
      } else {
        UdpLog.Warn("[{0}.{1}] Not disconnected ignoring connect to master server {2} already connected to {3}.", 
          nameof(MasterClient), nameof(Connect), endPoint, EndPoint);
      }
    }

    /// <summary>
    /// Can be called again while Connecting, for example after the socket readers change. Each call
    /// drops all earlier attempts and sends a fresh NetworkChannelConnect on every unsolicited
    /// channel for the endpoint and this peer's id. It does nothing once Connected.
    /// </summary>
    public void NetworkReadersUpdate() {
      UdpLog.Info("NetworkReadersUpdate");
      if(this.CurrentConnectionState == ConnectionState.Disconnected || this.CurrentConnectionState == ConnectionState.Connecting) {
        this.NetworkChannelConnectAttempts.Clear();
        this.keepAliveTimeout.Run(TimestampProvider.GetPrecisionTime());
        IResponseContext[] unsolicitedEndpoints = UnsolicitedEndpoints.UnsolicitedEndPointsForPeerToServer(this.EndPoint, User.PeerId);
        foreach (var endpoint in unsolicitedEndpoints) {
          this.SendNetworkChannelConnect(endpoint);
        }
        UdpLog.Info($"NetworkReadersUpdate: {unsolicitedEndpoints.Length} Channels");
      }
    }

    private void SendNetworkChannelConnect(IResponseContext context) {
      this.Send<NetworkChannelConnect>(context, msg => {
        msg.Version = UdpKit.Version.Current.ToString();
        // The attempt is recorded inside the message setup, keyed by the message itself, with
        // Pending state and the send time that the grace check later uses.
        NetworkChannelConnectAttempts.Add(msg, new NetworkChannelConnectState {
          State = NetworkChannelConnectionStatus.Pending,
          ResponseContext = context,
          ConnectSentTime = TimestampProvider.GetPrecisionTime()
        });
      });
    }

    public void ConnectToSession(Guid callSessionId, string SDP, byte[] token, IConnectableUserSession RemoteSession) {
      if (IsConnectedPeer) {
        // One CallerInitiate is sent per remote peer id that the session reports for the Master
        // source; nothing is sent if that list is empty.
        Guid[] remotePeerIds = RemoteSession.RemotePeerIds(UdpSessionSource.Master);
        foreach (var peer in remotePeerIds) {
          this.Send<CallerInitiate>(primaryNetworkChannel, m => {
            m.CallSessionId = callSessionId;
            m.RemotePeerId = peer;
            m.SDP = new SDP(SDP);
            m.Token = token;
            m.ApplicationVersion = SessionStatus.ApplicationVersion.ToString();
          });
        }
      }
    }

    /// <summary>
    /// Same message as ConnectToSession but aimed at one known peer, and sent without checking peer
    /// status.
    /// </summary>
    public void ReconnectToPeer(Guid callSessionId, string SDP, byte[] token, Guid remotePeerId) {
      this.Send<CallerInitiate>(primaryNetworkChannel, m => {
        m.CallSessionId = callSessionId;
        m.RemotePeerId = remotePeerId;
        m.SDP = new SDP(SDP);
        m.Token = token;
        m.ApplicationVersion = SessionStatus.ApplicationVersion.ToString();
      });
    }

    /// <summary>
    /// Sent whenever a primary channel is connected, even before peer status. The session number
    /// comes from UTC ticks, so a later registration carries a larger number.
    /// </summary>
    public void RegisterHost() {
      if (IsConnected) {
        var session = SessionStatus.GetLocalSession();
        UdpLog.Info("[RegisterHost] Sending Host Registration: {0}", session.ToString());
        this.Send<HostRegister>(primaryNetworkChannel, m => {
          m.Host = session;
          m.DeviceToken = SessionStatus.DeviceToken;
          m.SessionNumber = (UInt64)DateTime.UtcNow.Ticks;
        });
      }
    }

    public void SetDeviceToken() {
      // Needs a stored token and host status; AckHostRegister is what makes the second condition
      // true.
      if (SessionStatus.DeviceToken != null && IsConnectedHost) {
        UdpLog.Info("[SetDeviceToken] Registering DeviceToken: {0}", SessionStatus.DeviceToken);
        this.Send<DeviceTokenRegister>(primaryNetworkChannel, m => {
          m.DeviceToken = SessionStatus.DeviceToken;
        });
      }
    }

    public void Accept(Guid callSessionId, Guid remotePeerId, string SDP) {
      if (IsConnectedHost) {
        this.Send<CalleeAccept>(primaryNetworkChannel, m => {
          m.CallSessionId = callSessionId;
          m.RemotePeerId = remotePeerId;
          m.SDP = new SDP(SDP);
        });
      } else {
        UdpLog.Warn("[{0}.{1}] Failed to accept master not connected.", nameof(MasterClient), nameof(Accept));
      }
    }

    /// <summary>
    /// Sent on the primary channel without a connection check, unlike Accept.
    /// </summary>
    public void SendICECandidate(Guid callSessionId, Guid remotePeerId, string ICECandidate, int SDPMlineIndex, string SDPMid) {
      this.Send<AddICECandidate>(primaryNetworkChannel, m => {
        m.CallSessionId = callSessionId;
        m.RemotePeerId = remotePeerId;
        m.ICECandidate = ICECandidate;
        m.SDPMlineIndex = SDPMlineIndex;
        m.SDPMid = SDPMid;
      });
    }
    #endregion

    #region Private Methods

    /// <summary>
    /// Rejects acks from an endpoint other than the current primary and acks for attempts no longer
    /// tracked. It then stores the server version, disconnects with Incompatible if the versions
    /// don't match, and otherwise marks the attempt Succeeded for
    /// UpdateNetworkChannelPeerConnections.
    /// </summary>
    private void AckNetworkChannelConnect(NetworkChannelConnect connect) {
      if (this.primaryNetworkChannel != null && !connect.Target.EndPoint.Equals(this.primaryNetworkChannel.EndPoint)) {
        UdpLog.Info("[{0}] Ignoring NetworkChannelConnectResult {1} from old master server {2}", nameof(AckNetworkChannelConnect), connect.MessageId, connect.Target.EndPoint.ToString());
        return;
      }

      if (!NetworkChannelConnectAttempts.ContainsKey(connect)) {
        UdpLog.Info("[{0}] Ignoring NetworkChannelConnectResult {1} from master server {2}; no pending connection query found", nameof(AckNetworkChannelConnect), connect.MessageId, connect.Target.EndPoint.ToString());
        return;
      }

      UdpLog.Info("[{0}] Channel connect from master server (v {1}) at {2} Protocol: {3}", nameof(AckNetworkChannelConnect), connect.Result.Version, connect.Target.EndPoint.ToString(), connect.Target.Protocol);

      remoteVersion = new Version(connect.Result.Version);
      if (!UdpKit.Version.Current.IsCompatibleWith(remoteVersion)) {
        UdpLog.Error("[{0}] Client version {1} is not compatible with master server version {2}", nameof(AckNetworkChannelConnect), UdpKit.Version.Current.ToString(), connect.Result.Version);
        this.Disconnect(MasterDisconnectReason.Incompatible, $"Master server with version {remoteVersion} is not compatible with your version {UdpKit.Version.Current}");
        return;
      }

      var connectState = NetworkChannelConnectAttempts[connect];
      connectState.State = NetworkChannelConnectionStatus.Succeeded;
      // The ack's Target replaces the context stored at send time, and that context is what may
      // become the primary channel.
      connectState.ResponseContext = connect.Target;
    }

    /// <summary>
    /// Failures for attempts no longer tracked are ignored; the rest are marked Failed, and
    /// all-failed then triggers the disconnect in UpdateNetworkChannelPeerConnections.
    /// </summary>
    private void OnNetworkChannelConnectFailed(NetworkChannelConnect connect) {
      if (!NetworkChannelConnectAttempts.ContainsKey(connect)) {
        UdpLog.Info("[{0}] Ignoring NetworkChannelConnect failure {1} from old Master Server", nameof(OnNetworkChannelConnectFailed), connect.MessageId);
        return;
      }

      UdpLog.Info("[{0}] Channel connect {1} failed on channel {2}", nameof(OnNetworkChannelConnectFailed), connect.MessageId, connect.Target?.Protocol);
      NetworkChannelConnectAttempts[connect].State = NetworkChannelConnectionStatus.Failed;
    }

    /// <summary>
    /// Success callback shared by many query types: any ack from the primary endpoint only counts
    /// as proof that the link is alive.
    /// </summary>
    private void OnProtocolMessage(Query message) {
      if (Ignore(message)) {
        return;
      }

      connectionTimeout.Reset(TimestampProvider.GetPrecisionTime());
    }

    private void AckPeerConnect(PeerConnect connect) {
      if (Ignore(connect)) {
        return;
      }

      // Ignore has already confirmed a primary channel, so its Protocol and EndPoint can be read
      // here.
      UdpLog.Info("[{0}] Peer {1} connected to master server via channel {2};", nameof(AckPeerConnect), User.PeerId, this.primaryNetworkChannel.Protocol);
      this.connectionTimeout.Reset(TimestampProvider.GetPrecisionTime());
      this.IsConnectedPeer = true;

      ApplicationEventRaiser.Raise(new MasterServerPeerConnectedEvent {
        EndPoint = this.primaryNetworkChannel.EndPoint,
        MasterVersion = this.remoteVersion
      });

      // Group registration comes before host registration; RegisterHost runs only when the local
      // session is a named host.
      this.SendGroupRegistrations<PeerGroupRegister>(this.Groups);
      if (SessionStatus.IsHostWithName) {
        this.RegisterHost();
      }
    }

    private void AckHostRegister(HostRegister obj) {
      if (Ignore(obj)) {
        return;
      }

      UdpLog.Info("[{0}] Successfully registered with master server", nameof(AckHostRegister));

      this.connectionTimeout.Reset(TimestampProvider.GetPrecisionTime());
      this.IsConnectedHost = true;
      // Forcing expiry makes the next KeepAlive send a HostStatusChange with the current online
      // state at once, instead of waiting a full interval.
      this.keepAliveTimeout.ForceExpired(TimestampProvider.GetPrecisionTime());

      ApplicationEventRaiser.Raise(new MasterServerHostRegisteredEvent {
        EndPoint = this.primaryNetworkChannel.EndPoint,
        MasterVersion = this.remoteVersion
      });

      // Host group registrations go out after the peer group registrations that AckPeerConnect
      // sent for the same groups.
      this.SendGroupRegistrations<HostGroupRegister>(this.Groups);
    }

    private void AckPeerGroupRegister(GroupRegister obj) {
      AckGroupRegister(obj, "peer");
    }

    private void AckHostGroupRegister(GroupRegister obj) {
      AckGroupRegister(obj, "host");
    }

    /// <summary>
    /// Peer and host group acks differ only in the word logged; both refresh the connection
    /// timeout.
    /// </summary>
    private void AckGroupRegister(GroupRegister obj, string qualifier) {
      if (Ignore(obj)) {
        return;
      }

      this.connectionTimeout.Reset(TimestampProvider.GetPrecisionTime());
      UdpLog.Info("[{0}] Successfully registered {1} group {2} with master server", nameof(AckGroupRegister), qualifier, obj.GroupId);
    }

    /// <summary>
    /// A failed delivery disconnects only when registered and only if the query was sent to the
    /// primary endpoint. Failures from earlier or unrelated endpoints are only logged.
    /// </summary>
    private void OnFailedQuery(Query qry) {
      if (this.IsRegistered && qry.SendTo(this.primaryNetworkChannel.EndPoint)) {
        this.Disconnect(MasterDisconnectReason.Error, $"Failed to deliver message {qry.GetType()}");
      } else {
        UdpLog.Info($"Ignore failed query [{qry.GetType()}] from unconnected Zeus [{qry.Target}]");
      }
    }

    private void OnHostInfo(HostInfo hostInfo) {
      if (Ignore(hostInfo)) {
        return;
      }

      this.connectionTimeout.Reset(TimestampProvider.GetPrecisionTime());
      UdpLog.Info($"[{nameof(OnHostInfo)}]: host {hostInfo.Host.Id} info updated\n[{hostInfo.Host}]");
      // The session is tagged with its source so that SessionStatus.Clear(Master) on disconnect
      // removes it.
      hostInfo.Host._source = UdpSessionSource.Master;
      SessionStatus.UpdateSession(hostInfo.Host);
    }

    private void OnMultiHostInfo(MultiHostInfo multiHostInfo) {
      if (this.Ignore(multiHostInfo)) {
        return;
      }

      connectionTimeout.Reset(TimestampProvider.GetPrecisionTime());
      // Each host in the batch gets the same Master tag and session update as a single HostInfo.
      foreach (var host in multiHostInfo.Hosts) {
        UdpLog.Info($"[{nameof(OnMultiHostInfo)}]: host {host.Id} info updated\n[{host}]");
        host._source = UdpSessionSource.Master;
        SessionStatus.UpdateSession(host);
      }
    }

    private void OnHostDisconnected(HostDisconnected disconnected) {
      if (this.Ignore(disconnected)) {
        return;
      }

      this.connectionTimeout.Reset(TimestampProvider.GetPrecisionTime());
      UdpLog.Info($"[{nameof(OnHostDisconnected)}]: host {disconnected.DisconnectedHostId} disconnected");
      // Removes the host's session by id, so its entry disappears before any wider Clear on
      // disconnect.
      SessionStatus.ForgetSession(disconnected.DisconnectedHostId);
    }

    private void OnEndSession(EndSession msg) {
      if (this.Ignore(msg)) {
        return;
      }

      this.connectionTimeout.Reset(TimestampProvider.GetPrecisionTime());
      UdpLog.Info($"OnEndSession {msg.CallSessionId} {msg.Reason}");

      // Raised through the UdpKit event raiser, as SessionAcceptedEvent is, while connect requests
      // and ICE candidates go to the application raiser.
      UdpKitEventRaiser.Raise(new SessionTerminatedEvent {
      CallSessionId = msg.CallSessionId,
        RemotePeerId = msg.RemotePeerId,
        Reason = msg.Reason
      });
    }

    private void OnAddICECandidate(AddICECandidate addICECandidateMessage) {
      // The candidate fields are copied straight into the event; this handler skips both the
      // Ignore filter and the timeout reset used by the other handlers.
      ApplicationEventRaiser.Raise(new SessionReceivedICECandidateEvent {
        CallSessionId = addICECandidateMessage.CallSessionId,
        RemotePeerId = addICECandidateMessage.RemotePeerId,
        ICECandidate = addICECandidateMessage.ICECandidate,
        SDPMlineIndex = addICECandidateMessage.SDPMlineIndex,
        SDPMid = addICECandidateMessage.SDPMid
      });
    }

    private void OnCallerInitiated(CallerInitiate callerInitiateMessage) {
      if (Ignore(callerInitiateMessage)) {
        return;
      }

      this.connectionTimeout.Reset(TimestampProvider.GetPrecisionTime());
      UdpLog.Info("[{0}]: SDP requested by peer {1} for call session {2}", nameof(OnCallerInitiated), callerInitiateMessage.RemotePeerId, callerInitiateMessage.CallSessionId);

      ApplicationEventRaiser.Raise(new SessionConnectRequestEvent {
        CallSessionId = callerInitiateMessage.CallSessionId,
        RemotePeerId = callerInitiateMessage.RemotePeerId,
        Token = callerInitiateMessage.Token,
        RemoteSDP = callerInitiateMessage.SDP.String,
        ApplicationVersion = callerInitiateMessage.ApplicationVersion
      });
    }

    /// <summary>
    /// Matches only on Sender, since a keep-alive ack carries no query Target. The timeout is
    /// refreshed only once registered.
    /// </summary>
    private void OnPeerKeepAliveAck(PeerKeepAliveAck peerKeepAliveAck) {
      if (this.primaryNetworkChannel == null || !peerKeepAliveAck.Sender.EndPoint.Equals(primaryNetworkChannel.EndPoint)) {
        UdpLog.Info($"Ignore {peerKeepAliveAck.GetType()} from unconnected Master Server [{peerKeepAliveAck.Sender}].");
        return;
      }

      if (this.IsRegistered) {
        this.connectionTimeout.Reset(TimestampProvider.GetPrecisionTime());
      }
    }

    private void OnCalleeAcceptConnectionInitiation(CalleeAccept acceptMessage) {
      if (this.Ignore(acceptMessage)) {
        return;
      }

      this.UdpKitEventRaiser.Raise(new SessionAcceptedEvent {
        CallSessionId = acceptMessage.CallSessionId,
        RemotePeerId = acceptMessage.RemotePeerId,
        SDP = acceptMessage.SDP.String
      });

      this.connectionTimeout.Reset(TimestampProvider.GetPrecisionTime());
    }

    private void OnRelayedClientError(RelayedClientError obj) {
      if (Ignore(obj)) {
        return;
      }

      UdpLog.Warn("Received Relayed Error From Zeus: {0}", obj.ErrorId);

      ApplicationEventRaiser.Raise(new MasterServerRelayedClientErrorEvent {
        ErrorId = obj.ErrorId
      });
    }

    /// <summary>
    /// Does nothing unless connected; otherwise it sends one message of type T per group and sets
    /// only its GroupId.
    /// </summary>
    private void SendGroupRegistrations<T>(IEnumerable<Guid> groups) where T : GroupRegister {
      if (!IsConnected) {
        UdpLog.Warn("[SendGroupRegistrations<" + typeof(T).Name + ">] Skipping registration; not connected");
        return;
      }
      foreach (var group in groups) {
        UdpLog.Info("[{0}<{1}>] Sending group registration for group {2}", nameof(SendGroupRegistrations), typeof(T).Name, group);
        this.Send<T>(primaryNetworkChannel, m => { m.GroupId = group; });
      }
    }

    /// <summary>
    /// Both timers are checked only while registered. A connection timeout disconnects first and
    /// ends the tick. When the keep-alive interval expires, a host sends its online state, while a
    /// peer that is not a host sends PeerKeepAlive; the timer restarts from now either way.
    /// </summary>
    private void KeepAlive(uint now) {
      if (this.IsRegistered) {
        if (this.connectionTimeout.IsExpired(now)) {
          UdpLog.Error("MasterClient connection timed out.");
          this.Disconnect(MasterDisconnectReason.ConnectionTimeout, "Master Server connectivity lost.");
          return;
        }

        if (this.keepAliveTimeout.IsExpired(now)) {
          if (this.IsConnectedHost) {
            this.Send<HostStatusChange>(primaryNetworkChannel, msg => {
              msg.OnlineState = this.SessionStatus.OnlineState;
            });
          } else if (this.IsConnected) {
            this.Send<PeerKeepAlive>(primaryNetworkChannel);
          }
          this.keepAliveTimeout.Reset(now);
        }
      }
    }

    /// <summary>
    /// A message passes only when a primary channel exists and neither its Target nor its Sender,
    /// when present, has a different endpoint. A message with both null passes once a channel
    /// exists.
    /// </summary>
    private bool Ignore(Query msg) {
      if (this.primaryNetworkChannel == null) {
        UdpLog.Info("Ignoring {0} query {1}; not connected to a master server", msg.GetType(), msg.MessageId);
        return true;
      }

      if (msg.Target != null && !msg.Target.EndPoint.Equals(this.primaryNetworkChannel.EndPoint)) {
        UdpLog.Info("Ignoring {0} query {1}; not connected to master server [{2}]", msg.GetType(), msg.MessageId, msg.Target.EndPoint);
        return true;
      }

      if (msg.Sender != null && !msg.Sender.EndPoint.Equals(this.primaryNetworkChannel.EndPoint)) {
        UdpLog.Info("Ignoring {0} query {1}; not connected to master server [{2}]", msg.GetType(), msg.MessageId, msg.Sender.EndPoint);
        return true;
      }

      return false;
    }
    #endregion

  }
}
