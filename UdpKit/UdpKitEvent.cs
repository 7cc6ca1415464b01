/*
 * Defines the requests that the socket's public calls queue for its network thread. Each class
 * returns one fixed UdpKitEventType from Type, so the handler switches on it and casts to read the
 * call's arguments from public fields. The session classes share the call session and remote peer
 * ids through SessionPeerEvent, and the four ending kinds add a termination reason through
 * SessionEndingEvent. EventLogLevelAttribute logs SocketNoRouteToHost at Warning and every
 * unmarked class at Debug.
 */
using System;
using System.Threading;

namespace UdpKit {
	/// <summary>
	/// A request queued by the socket's public calls and handled on its network thread
	/// (UdpSocket.ProcessInternalEvents). Type tells which of the classes below it is.
	/// </summary>
	internal abstract class UdpKitEvent : IUdpEvent<UdpKitEventType> {
		/// <summary>
		/// A constant for each concrete class, so the value alone tells which class to cast to.
		/// </summary>
		public abstract UdpKitEventType Type { get; }
	}

	class StartEvent : UdpKitEvent {
		public override UdpKitEventType Type => UdpKitEventType.Start;
		public UdpEndPoint EndPoint;
		public ManualResetEvent ResetEvent;
	}

	class CloseEvent : UdpKitEvent {
		public override UdpKitEventType Type => UdpKitEventType.Close;
	}

	class EnableEncryptionEvent : UdpKitEvent {
		public override UdpKitEventType Type => UdpKitEventType.EnableEncryption;
		public string Base64PublicKey;
	}

	class DisableEncryptionEvent : UdpKitEvent {
		public override UdpKitEventType Type => UdpKitEventType.DisableEncryption;
	}

	/// <summary>
	/// Logged at Warning instead of the Debug default.
	/// </summary>
	[EventLogLevel(UdpLog.LevelFlags.Warning)]
	class SocketNoRouteToHost : UdpKitEvent {
		public override UdpKitEventType Type => UdpKitEventType.SocketNoRouteToHost;
	}

	class SessionConnectEvent : UdpKitEvent {
		public override UdpKitEventType Type => UdpKitEventType.SessionConnect;
		public Guid CallSessionId;
		public byte[] Token;
		public string SDP;
		/// <summary>
		/// Names the remote user by its session object, while SessionReconnectEvent gives only a
		/// peer id.
		/// </summary>
		public IConnectableUserSession RemoteSession;
	}

	class SessionReconnectEvent : UdpKitEvent {
		public override UdpKitEventType Type => UdpKitEventType.SessionReconnect;
		public Guid CallSessionId;
		public byte[] Token;
		public string SDP;
		/// <summary>
		/// Only the peer id is given here, not a session object as with SessionConnectEvent.
		/// </summary>
		public Guid RemotePeerId;
	}

	/// <summary>
	/// A step of a call session with one remote peer.
	/// </summary>
	abstract class SessionPeerEvent : UdpKitEvent {
		/// <summary>
		/// These ids tell which session and which remote peer the step applies to; each subclass
		/// adds that step's payload.
		/// </summary>
		public Guid CallSessionId;
		public Guid RemotePeerId;
	}

	class SessionAcceptEvent : SessionPeerEvent {
		public override UdpKitEventType Type => UdpKitEventType.SessionAccept;
		public string SDP;
	}

	class SessionAcceptedEvent : SessionPeerEvent {
		public override UdpKitEventType Type => UdpKitEventType.SessionAccepted;
		public string SDP;
	}

	class SessionSendICECandidateEvent : SessionPeerEvent {
		public override UdpKitEventType Type => UdpKitEventType.SessionSendICECandidate;
		public string ICECandidate;
		public int SDPMlineIndex;
		public string SDPMid;
	}

	/// <summary>
	/// A call session that ends, with the reason given to the other side.
	/// </summary>
	abstract class SessionEndingEvent : SessionPeerEvent {
		public CallSessionTermination Reason;
	}

	/// <summary>
	/// The four ending kinds carry the same fields and differ only in Type.
	/// </summary>
	class SessionCancelEvent : SessionEndingEvent {
		public override UdpKitEventType Type => UdpKitEventType.SessionCancel;
	}

	class SessionRejectEvent : SessionEndingEvent {
		public override UdpKitEventType Type => UdpKitEventType.SessionReject;
	}

	class SessionSendEndEvent : SessionEndingEvent {
		public override UdpKitEventType Type => UdpKitEventType.SessionSendEnd;
	}

	class SessionTerminatedEvent : SessionEndingEvent {
		public override UdpKitEventType Type => UdpKitEventType.SessionTerminated;
	}

	class MasterServerConnectEvent : UdpKitEvent {
		public override UdpKitEventType Type => UdpKitEventType.MasterServerConnect;
		public UdpEndPoint EndPoint;
		public Guid[] Groups;
		public bool TCPEnabled;
	}

	class MasterServerDisconnectEvent : UdpKitEvent {
		public override UdpKitEventType Type => UdpKitEventType.MasterServerDisconnect;
	}

	class MasterServerRequestSessionListEvent : UdpKitEvent {
		public override UdpKitEventType Type => UdpKitEventType.MasterServerSessionListRequest;
	}

	class OnlineStateUpdateStatusEvent : UdpKitEvent {
		public override UdpKitEventType Type => UdpKitEventType.OnlineStateUpdateStatus;
		public OnlineState state;
	}

	class MasterRelayClientErrorEvent : UdpKitEvent {
		public override UdpKitEventType Type => UdpKitEventType.MasterServerRelayClientError;
		public Guid RemotePeerId;
		public Guid ErrorId;
	}

	class MasterSetDeviceTokenEvent : UdpKitEvent {
		public override UdpKitEventType Type => UdpKitEventType.MasterServerSetDeviceToken;
		public DeviceToken DeviceToken;
	}

	class LanBroadcastEnableEvent : UdpKitEvent {
		public override UdpKitEventType Type => UdpKitEventType.LanBroadcastEnable;
		public bool IsHost;
		public UdpEndPoint LocalEndpoint;
		public UdpEndPoint BroadcastEndPoint;
	}

	class LanBroadcastDisableEvent : UdpKitEvent {
		public override UdpKitEventType Type => UdpKitEventType.LanBroadcastDisable;
	}

	class SessionSetHostDataEvent : UdpKitEvent {
		/// <summary>
		/// The Type value is SessionSetHostInfo; the fields are the application id, name, token,
		/// version and device token.
		/// </summary>
		public override UdpKitEventType Type => UdpKitEventType.SessionSetHostInfo;
		public string ApplicationId;
		public string Name;
		public byte[] Token;
		public string ApplicationVersion;
		public DeviceToken DeviceToken;
	}
}
