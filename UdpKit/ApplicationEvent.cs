/*
 * Defines the events the socket hands to the application. Each concrete class returns one fixed
 * ApplicationEventType from Type, so a consumer switches on Type and casts to read that class's
 * public fields. Whoever raises an event fills the fields. The two abstract bases share fields:
 * MasterServerEvent adds the master's endpoint and version, and CallSessionEvent adds the session
 * and remote peer ids. EventLogLevelAttribute.GetLogLevel logs the startup-failure and fatal-error
 * classes at Error and every unmarked class at Debug.
 */
using System;
using System.Threading;
using UdpKit.Interfaces;

namespace UdpKit {
	/// <summary>
	/// An event the socket hands to the application through Poll or TryWaitForEvent. Type tells
	/// which of the classes below it is.
	/// </summary>
	public abstract class ApplicationEvent : IUdpEvent<ApplicationEventType> {
		/// <summary>
		/// Each concrete subclass returns a constant here, so the value identifies the class and a
		/// cast after a switch on it cannot fail.
		/// </summary>
		public abstract ApplicationEventType Type { get; }
	}

	/// <summary>
	/// Carries the endpoint and a ManualResetEvent together, as StartFailedEvent carries the same
	/// kind of reset event without an endpoint.
	/// </summary>
	public class StartDoneEvent : ApplicationEvent {
		public override ApplicationEventType Type => ApplicationEventType.SocketStartupDone;
		public UdpEndPoint EndPoint;
		public ManualResetEvent ResetEvent;
	}

	/// <summary>
	/// Raised to Error in the log; without the attribute GetLogLevel would fall back to Debug.
	/// </summary>
	[EventLogLevel(UdpLog.LevelFlags.Error)]
	public class StartFailedEvent : ApplicationEvent {
		public override ApplicationEventType Type => ApplicationEventType.SocketStartupFailed;
		public ManualResetEvent ResetEvent;
	}

	[EventLogLevel(UdpLog.LevelFlags.Error)]
	public class SocketFatalError : ApplicationEvent {
		public override ApplicationEventType Type => ApplicationEventType.SocketFatalError;
	}

	public class EncryptionEnabledEvent : ApplicationEvent {
		public override ApplicationEventType Type => ApplicationEventType.EncryptionEnabled;
	}

	/// <summary>
	/// The master server's endpoint and version, as the link to it changes.
	/// </summary>
	public abstract class MasterServerEvent : ApplicationEvent {
		public UdpEndPoint EndPoint;
		public Version MasterVersion;
	}

	public class MasterServerNetworkChannelConnectedEvent : MasterServerEvent {
		public override ApplicationEventType Type => ApplicationEventType.MasterServerNetworkChannelConnected;
	}

	public class MasterServerPeerConnectedEvent : MasterServerEvent {
		public override ApplicationEventType Type => ApplicationEventType.MasterServerPeerConnected;
	}

	public class MasterServerHostRegisteredEvent : MasterServerEvent {
		public override ApplicationEventType Type => ApplicationEventType.MasterServerHostRegistered;
	}

	/// <summary>
	/// Adds a reason and a free-text message to the master's endpoint and version inherited from
	/// MasterServerEvent.
	/// </summary>
	public class MasterServerDisconnectedEvent : MasterServerEvent {
		public override ApplicationEventType Type => ApplicationEventType.MasterServerDisconnected;
		public MasterDisconnectReason Reason;
		public string Message;
	}

	/// <summary>
	/// Derives from ApplicationEvent directly rather than MasterServerEvent, so it carries only the
	/// error id and no endpoint or version.
	/// </summary>
	public class MasterServerRelayedClientErrorEvent : ApplicationEvent {
		public override ApplicationEventType Type => ApplicationEventType.MasterServerRelayedClientError;
		public Guid ErrorId;
	}

	/// <summary>
	/// A call session with one remote peer.
	/// </summary>
	public abstract class CallSessionEvent : ApplicationEvent {
		public Guid CallSessionId;
		public Guid RemotePeerId;
	}

	public class SessionConnectRequestEvent : CallSessionEvent {
		public override ApplicationEventType Type => ApplicationEventType.ConnectRequest;
		public byte[] Token;
		public string RemoteSDP;
		public string ApplicationVersion;
		/// <summary>
		/// The sender's context when the request came over the LAN; null when it came through the master.
		/// </summary>
		public IResponseContext lanContext;
	}

	/// <summary>
	/// SDPMlineIndex and SDPMid are kept beside the candidate text so the candidate can be matched
	/// to its media line.
	/// </summary>
	public class SessionReceivedICECandidateEvent : CallSessionEvent {
		public override ApplicationEventType Type => ApplicationEventType.ReceivedICECandidate;
		public string ICECandidate;
		public int SDPMlineIndex;
		public string SDPMid;
	}

	public class AcceptedEvent : CallSessionEvent {
		public override ApplicationEventType Type => ApplicationEventType.Accepted;
		public string SDP;
	}

	public class SessionEndedEvent : CallSessionEvent {
		public override ApplicationEventType Type => ApplicationEventType.SessionEnded;
		public CallSessionTermination Reason;
	}

	/// <summary>
	/// The two session-list events are not tied to a call session; each carries the remote user's
	/// session object instead of peer ids.
	/// </summary>
	public class SessionListNewHostEvent : ApplicationEvent {
		public override ApplicationEventType Type => ApplicationEventType.SessionListNewHost;
		public IUserSession Session;
	}

	public class SessionListHostUpdatedEvent : ApplicationEvent {
		public override ApplicationEventType Type => ApplicationEventType.SessionListHostUpdated;
		public IUserSession Session;
	}
}
