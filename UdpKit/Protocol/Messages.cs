/*
 * Defines protocol message types that derive from Query, Result or Message and pass a peer id and
 * type id to their base. Constructors are protected, so code outside a class can build one only
 * through its internal static Create method. The type id is passed in by the caller and is not
 * fixed per class. Classes with a payload add their public fields to ToLogString and write them in
 * OnSerialize.
 */
using System;

namespace UdpKit.Protocol
{
    public class Ack : Result
    {
        internal static Ack Create(Guid peerId, byte typeId) => new Ack(peerId, typeId);

        protected Ack(Guid peerId, byte typeId) : base(peerId, typeId)
        {
        }
    }

    public class PeerConnect : Query
    {
        /// <summary>
        /// Stays null until the caller sets it after Create; string interpolation then logs it as
        /// empty text.
        /// </summary>
        public string UserFullName;

        internal static PeerConnect Create(Guid peerId, byte typeId) => new PeerConnect(peerId, typeId);

        protected PeerConnect(Guid peerId, byte typeId) : base(peerId, typeId)
        {
        }

        /// <summary>
        /// The base text is joined straight onto this field with no separator added here.
        /// </summary>
        public override string ToLogString() => base.ToLogString() + $"UserFullName={UserFullName}";

        protected override void OnSerialize()
        {
            Serialize(ref UserFullName);
        }
    }

    public class PeerDisconnect : Message
    {
        internal static PeerDisconnect Create(Guid peerId, byte typeId) => new PeerDisconnect(peerId, typeId);

        protected PeerDisconnect(Guid peerId, byte typeId) : base(peerId, typeId)
        {
        }
    }

    public class PeerKeepAlive : Message
    {
        internal static PeerKeepAlive Create(Guid peerId, byte typeId) => new PeerKeepAlive(peerId, typeId);

        protected PeerKeepAlive(Guid peerId, byte typeId) : base(peerId, typeId)
        {
        }
    }

    /// <summary>
    /// Declares no fields or OnSerialize override, so it carries nothing beyond what its base
    /// holds.
    /// </summary>
    public class GetHostList : Query
    {
        internal static GetHostList Create(Guid peerId, byte typeId) => new GetHostList(peerId, typeId);

        protected GetHostList(Guid peerId, byte typeId) : base(peerId, typeId)
        {
        }
    }

    public class HostRegister : Query
    {
        public UdpSession Host;
        public DeviceToken DeviceToken;
        public ulong SessionNumber;

        internal static HostRegister Create(Guid peerId, byte typeId) => new HostRegister(peerId, typeId);

        protected HostRegister(Guid peerId, byte typeId) : base(peerId, typeId)
        {
        }

        public override string ToLogString() => base.ToLogString() + $"Host={Host} DeviceToken={DeviceToken} SessionNumber={SessionNumber}";

        protected override void OnSerialize()
        {
            // Fields are serialized in the order written here, so reordering these three calls
            // changes the encoding.
            Serialize(ref Host);
            Serialize(ref DeviceToken);
            Serialize(ref SessionNumber);
        }
    }

    public class HostInfo : Query
    {
        public UdpSession Host;

        internal static HostInfo Create(Guid peerId, byte typeId) => new HostInfo(peerId, typeId);

        protected HostInfo(Guid peerId, byte typeId) : base(peerId, typeId)
        {
        }

        public override string ToLogString() => base.ToLogString() + $"Host={Host}";

        protected override void OnSerialize()
        {
            Serialize(ref Host);
        }
    }

    /// <summary>
    /// LAN broadcast asking hosts to answer with a BroadcastSession.
    /// </summary>
    public class BroadcastSearch : Message
    {
        internal static BroadcastSearch Create(Guid peerId, byte typeId) => new BroadcastSearch(peerId, typeId);

        protected BroadcastSearch(Guid peerId, byte typeId) : base(peerId, typeId)
        {
        }
    }
}
