/*
 * Defines the call-signalling, device, group and host messages of the query protocol, each a
 * Query, Result or Message subclass with a static Create factory that takes the peer Guid and type
 * id. Each OnSerialize is used both to pack and to unpack, as the _pack checks in MultiHostInfo
 * show, so the order of Serialize calls is the wire layout. Subclasses that call
 * base.OnSerialize() put the base fields first. Pending queries are resent and expired by
 * QueryManager.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace UdpKit.Protocol
{
    //
    // Call Session Messages
    //
    public class AddICECandidate : Query
    {
        public Guid CallSessionId;
        public Guid RemotePeerId;
        public int SDPMlineIndex;
        public string SDPMid;
        
        public string ICECandidate;

        /// <summary>
        /// The constructor is protected, so code outside the class hierarchy builds instances only
        /// through this internal factory.
        /// </summary>
        internal static AddICECandidate Create(Guid peerId, byte typeId) => new AddICECandidate(peerId, typeId);

        protected AddICECandidate(Guid peerId, byte typeId) : 
            base(peerId, typeId, 15000, 500) // time it out after 15 seconds, start at 500 ms resends
        {
        }

        public override string ToLogString()
        {
            return base.ToLogString() + $"CallSessionId={CallSessionId} RemotePeerId={RemotePeerId} ICECandidate={ICECandidate} SDPMlineIndex={SDPMlineIndex} SDPMid={SDPMid}";
        }

        protected override void OnSerialize()
        {
            base.OnSerialize();
            
            // From here on the field order is the wire order after the base fields; reordering or
            // inserting a field breaks decoding by any peer that uses a different order.
            Serialize(ref CallSessionId);
            Serialize(ref RemotePeerId);
            Serialize(ref SDPMlineIndex);
            Serialize(ref SDPMid);
            Serialize(ref ICECandidate);
        }
    }
    
    public class CalleeAccept : Query
    {
        public Guid CallSessionId;
        public Guid RemotePeerId;
        public SDP SDP;

        internal static CalleeAccept Create(Guid peerId, byte typeId) => new CalleeAccept(peerId, typeId);

        protected CalleeAccept(Guid peerId, byte typeId) : 
            base(peerId, typeId, 15000, 500) // time it out after 15 seconds, start at 500 ms resends
        {
        }

        public override string ToLogString()
        {
            return base.ToLogString() + $"CallSessionId={CallSessionId} RemotePeerId={RemotePeerId} SDP={SDP}";
        }

        protected override void OnSerialize()
        {
            base.OnSerialize();
            
            Serialize(ref CallSessionId);
            Serialize(ref RemotePeerId);
            Serialize(ref SDP);
        }
    }
  
    /// <summary>
    /// Sent to start a call; carries the offer SDP together with a token and the application
    /// version.
    /// </summary>
    public class CallerInitiate : Query
    {
        public Guid CallSessionId;
        public Guid RemotePeerId;
        public SDP SDP;
        /// <summary>
        /// Serialized but left out of ToLogString, so the token bytes never reach the log.
        /// </summary>
        public byte[] Token;
        public string ApplicationVersion;

        internal static CallerInitiate Create(Guid peerId, byte typeId) => new CallerInitiate(peerId, typeId);

        protected CallerInitiate(Guid peerId, byte typeId) : 
            base(peerId, typeId, 15000, 500) // time it out after 15 seconds, start at 500 ms resends
        {
        }

        public override string ToLogString()
        {
            return base.ToLogString() + $"CallSessionId={CallSessionId} RemotePeerId={RemotePeerId} SDP={SDP} ApplicationVersion={ApplicationVersion}";
        }

        protected override void OnSerialize()
        {
            base.OnSerialize();
            
            Serialize(ref CallSessionId);
            Serialize(ref RemotePeerId);
            Serialize(ref SDP);
            Serialize(ref Token);
            Serialize(ref ApplicationVersion);
        }
    }
    
    public class DeviceTokenRegister : Query
    {
        public DeviceToken DeviceToken;

        internal static DeviceTokenRegister Create(Guid peerId, byte typeId) => new DeviceTokenRegister(peerId, typeId);

        protected DeviceTokenRegister(Guid peerId, byte typeId) : 
            base(peerId, typeId, 15000, 500) // time it out after 15 seconds, start at 500 ms resends
        {
        }

        public override string ToLogString()
        {
            return base.ToLogString() + $"DeviceToken={DeviceToken}";
        }

        /// <summary>
        /// With QueryManager.ProcessSend, sending a new DeviceTokenRegister first fails any pending
        /// one of this type to the same target, so only the latest registration keeps being
        /// retried.
        /// </summary>
        public override bool IsUnique => true;

        protected override void OnSerialize()
        {
            Serialize(ref DeviceToken);
        }
    }
    
    /// <summary>
    /// Keeps EndSession's fields, timing and serialization; only the runtime type and the type id
    /// differ.
    /// </summary>
    public class CancelOutgoingSession : EndSession
    {
        internal static CancelOutgoingSession Create(Guid peerId, byte typeId) => new CancelOutgoingSession(peerId, typeId);

        protected CancelOutgoingSession(Guid peerId, byte typeId) : base(peerId, typeId)
        {
        }
    }
    
    /// <summary>
    /// Like CancelOutgoingSession, this is an EndSession distinguished only by type and type id.
    /// </summary>
    public class CancelIncomingSession : EndSession
    {
        internal static CancelIncomingSession Create(Guid peerId, byte typeId ) => new CancelIncomingSession(peerId, typeId);

        protected CancelIncomingSession(Guid peerId, byte typeId) : base(peerId, typeId)
        {
        }
    }

    /// <summary>
    /// Adds nothing to CalleeAccept, so on the wire it differs only by the type id passed to
    /// Create.
    /// </summary>
    public class LanCalleeAccept : CalleeAccept 
    {
        internal static LanCalleeAccept Create(Guid peerId, byte typeId) => new LanCalleeAccept(peerId, typeId);

        protected LanCalleeAccept(Guid peerId, byte typeId) : base(peerId, typeId)
        {
        }
    }

    /// <summary>
    /// Adds nothing to CallerInitiate, so it serializes the same fields, token included, under its
    /// own type id.
    /// </summary>
    public class LanCallerInitiate : CallerInitiate
    {
        internal static LanCallerInitiate Create(Guid peerId, byte typeId) => new LanCallerInitiate(peerId, typeId);

        protected LanCallerInitiate(Guid peerId, byte typeId) : base(peerId, typeId)
        {
        }
    }

    /// <summary>
    /// Adds nothing to EndSession beyond its type and type id.
    /// </summary>
    public class LanEndSession : EndSession
    {
        internal static LanEndSession Create(Guid peerId, byte typeId) => new LanEndSession(peerId, typeId);

        protected LanEndSession(Guid peerId, byte typeId) : base(peerId, typeId)
        {
        }
    }

    /// <summary>
    /// Base of both cancel messages and LanEndSession, which inherit its fields, retry timing and
    /// field order.
    /// </summary>
    public class EndSession : Query
    {
        public Guid CallSessionId;
        public Guid RemotePeerId;
        public CallSessionTermination Reason;

        internal static EndSession Create(Guid peerId, byte typeId) => new EndSession(peerId, typeId);

        protected EndSession(Guid peerId, byte typeId) : 
            base(peerId, typeId, 15000, 500) // time it out after 15 seconds, start at 500 ms resends
        {
        }

        public override string ToLogString()
        {
            return base.ToLogString() + $"CallSessionId={CallSessionId} RemotePeerId={RemotePeerId} Reason={Reason}";
        }

        protected override void OnSerialize()
        {
            base.OnSerialize();
            
            Serialize(ref CallSessionId);
            Serialize(ref RemotePeerId);
            Serialize(ref Reason);
        }
    }

    /// <summary>
    /// Uses the two-argument base constructor of Query&lt;NetworkChannelConnectResult&gt;, so its
    /// timeout and resend delay come from that base and not from the 15000/500 pair the other
    /// queries pass.
    /// </summary>
    public class NetworkChannelConnect : Query<NetworkChannelConnectResult>
    {
        public string Version;

        internal static NetworkChannelConnect Create(Guid peerId, byte typeId) => new NetworkChannelConnect(peerId, typeId);

        protected NetworkChannelConnect(Guid peerId, byte typeId) : base(peerId, typeId)
        {
        }

        public override string ToLogString()
        {
            return base.ToLogString() + $"Version={Version}";
        }

        protected override void OnSerialize()
        {
            Serialize(ref Version);
        }
    }
    
    public class NetworkChannelConnectResult : Result
    {
        public string Version;

        internal static NetworkChannelConnectResult Create(Guid peerId, byte typeId) => new NetworkChannelConnectResult(peerId, typeId);

        protected NetworkChannelConnectResult(Guid peerId, byte typeId) : base(peerId, typeId)
        {
        }

        protected override void OnSerialize()
        {
            base.OnSerialize();
            // Version follows whatever fields Result.OnSerialize writes first.
            Serialize(ref Version);
        }
    }
    
    /// <summary>
    /// Carries no fields of its own and is a plain Message, not a Query, so QueryManager does not
    /// track it.
    /// </summary>
    public class PeerKeepAliveAck : Message
    {
        internal static PeerKeepAliveAck Create(Guid peerId, byte typeId) => new PeerKeepAliveAck(peerId, typeId);

        protected PeerKeepAliveAck(Guid peerId, byte typeId) : base(peerId, typeId)
        {
        }   
    }

    /// <summary>
    /// Extends RelayedClientError, so the wire order is the Query fields, ErrorId, then
    /// RemotePeerId.
    /// </summary>
    public class RelayClientError : RelayedClientError
    {
        public Guid RemotePeerId;
        
        internal static RelayClientError Create(Guid peerId, byte typeId) => new RelayClientError(peerId, typeId);

        protected RelayClientError(Guid peerId, byte typeId) : base(peerId, typeId)
        {
        }

        public override string ToLogString()
        {
            return base.ToLogString() + $" RemotePeerId={RemotePeerId}";
        }

        protected override void OnSerialize()
        {
            base.OnSerialize();
            Serialize(ref RemotePeerId);
        }
    }

    /// <summary>
    /// Also the base of RelayClientError, whose serialization builds on this field order.
    /// </summary>
    public class RelayedClientError : Query
    {
        public Guid ErrorId;
        
        internal static RelayedClientError Create(Guid peerId, byte typeId) => new RelayedClientError(peerId, typeId);

        protected RelayedClientError(Guid peerId, byte typeId) : 
            base(peerId, typeId, 15000, 500) // time it out after 15 seconds, start at 500 ms resends
        {
        }

        public override string ToLogString()
        {
            return base.ToLogString() + $"ErrorId={ErrorId}";
        }

        protected override void OnSerialize()
        {
            base.OnSerialize();
            
            Serialize(ref ErrorId);
        }
    }
    
    /// <summary>
    /// Abstract base for the peer and host variants, which share GroupId and timing and differ only
    /// by type.
    /// </summary>
    public abstract class GroupRegister : Query
    {
        public Guid GroupId; 

        protected GroupRegister(Guid peerId, byte typeId) :
            // time it out after 15 seconds, start at 500 ms resends
            base(peerId, typeId, 15000, 500) 
        {
        }

        public override string ToLogString()
        {
            return base.ToLogString() + $"GroupId={GroupId}";
        }

        protected override void OnSerialize()
        {
            Serialize(ref GroupId);
        }
    }

    public class PeerGroupRegister : GroupRegister
    {
        internal static PeerGroupRegister Create(Guid peerId, byte typeId) => new PeerGroupRegister(peerId, typeId);

        protected PeerGroupRegister(Guid peerId, byte typeId) : base(peerId, typeId)
        {
        }   
    }
    
    public class HostGroupRegister : GroupRegister
    {
        internal static HostGroupRegister Create(Guid peerId, byte typeId) => new HostGroupRegister(peerId, typeId);
        
        protected HostGroupRegister(Guid peerId, byte typeId) : base(peerId, typeId)
        {
        }   
    }
    
    public class HostDisconnected : Query
    {
        public Guid DisconnectedHostId;
        
        internal static HostDisconnected Create(Guid peerId, byte typeId) => new HostDisconnected(peerId, typeId);

        protected HostDisconnected(Guid peerId, byte typeId) : 
            base(peerId, typeId, 15000, 500) // time it out after 15 seconds, start at 500 ms resends
        {
        }

        public override string ToLogString()
        {
            return base.ToLogString() + $"DisconnectedHostId={DisconnectedHostId}";
        }

        protected override void OnSerialize()
        {
            base.OnSerialize();
            Serialize(ref DisconnectedHostId);
        }
    }

    public class HostStatusChange : Query
    {
        public OnlineState OnlineState;
        
        internal static HostStatusChange Create(Guid peerId, byte typeId) => new HostStatusChange(peerId, typeId);

        protected HostStatusChange(Guid peerId, byte typeId) :
            // time it out after 15 seconds, start at 500 ms resends
            base(peerId, typeId, 15000, 500) 
        {
        }

        public override string ToLogString()
        {
            return base.ToLogString() + $"OnlineState={OnlineState}";
        }

        protected override void OnSerialize()
        {
            base.OnSerialize();

            Serialize(ref OnlineState);
        }
    }

    public class MultiHostInfo : Query
    {
        /// <summary>
        /// One generator shared by all instances to pick each query's resend delay.
        /// </summary>
        private static Random rand = new Random();

        private List<UdpSession> hosts = new List<UdpSession>();

        public ReadOnlyCollection<UdpSession> Hosts => hosts.AsReadOnly();

        /// <summary>
        /// Ten seconds, shorter than the 15 seconds the other queries in this file use.
        /// </summary>
        const uint QueryTimeoutMs = 10000;

        internal static MultiHostInfo Create(Guid peerId, byte typeId) => new MultiHostInfo(peerId, typeId);

        /// <summary>
        /// RandResend is static because it runs in the base constructor call, before the instance
        /// exists; it yields 500 to 1249 ms, since Random.Next excludes its upper bound.
        /// </summary>
        protected MultiHostInfo(Guid peerId, byte typeId) : 
            base(peerId, typeId, 
                QueryTimeoutMs,
                RandResend())   // random resend delay to stagger requests.
        {
        }

        /// <summary>
        /// Get string representing object state for logging purposes.
        /// </summary>
        /// <returns></returns>
        public override string ToLogString()
        {
            // Null when the list is empty, which the interpolated string shows as an empty value.
            var host = hosts.FirstOrDefault();
            return base.ToLogString() + $"HostsCount={hosts.Count} host={host}";
        }

        protected override void OnSerialize()
        {
            // Starts empty so that unpacking has an array to fill; when packing it is replaced by
            // the current hosts.
            var hostArray = new UdpSession[0];
            
            if (_pack)
            {
                // we're packing outbound message from hosts list
                hostArray = hosts.ToArray();
            }

            // When unpacking, this call fills hostArray, and hosts is then rebuilt from it.
            Serialize(ref hostArray);

            // Replaces the list instead of appending, so unpacking into a reused instance does not
            // duplicate hosts.
            if (_pack == false)
            {
                // we're unpacking inbound message into hosts list
                hosts = new List<UdpSession>(hostArray);
            }
        }

        private static uint RandResend()
        {
            return (uint) rand.Next(500, 1250);
        }

        public bool AddHost(UdpSession host)
        {
            // The first host is always accepted, even if it alone exceeds IDEAL_MESSAGE_SIZE; each
            // later host is accepted only while header plus current hosts plus the new one stays
            // strictly below it. Otherwise the list is unchanged and false is returned.
            if (hosts.Count == 0 || 
                (HEADER_SIZE + Blit.GetBytesSize(hosts) + Blit.GetBytesSize(host)) < Query.IDEAL_MESSAGE_SIZE)
            {
                hosts.Add(host);
                return true;
            }

            return false;
        }
    }
}
