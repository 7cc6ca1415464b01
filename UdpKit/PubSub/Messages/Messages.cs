using System;
using System.Linq;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using UdpKit.PubSub.Messages;

namespace UdpKit.PubSub.Messages
{
    /// <summary>
    /// Record for a peer that timed out. Its equality, ordering and hash all depend only on PeerId,
    /// and its wire form is just the 16 bytes of that Guid.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class PeerTimeout : IEquatable<PeerTimeout>, IStructuralEquatable, IComparable<PeerTimeout>, IComparable, IStructuralComparable
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal Guid peerId;

        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public Guid PeerId
        {
            get
            {
                return this.peerId;
            }
        }

        public PeerTimeout(Guid peerId)
        {
            this.peerId = peerId;
        }

        public override string ToString()
        {
            return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<PeerTimeout, string>>(new PrintfFormat<FSharpFunc<PeerTimeout, string>, Unit, string, string, PeerTimeout>("%+A")).Invoke(this);
        }

        /// <summary>
        /// A null argument sorts before any instance, and two nulls compare equal. This matches the
        /// convention the other records in this file use.
        /// </summary>
        public int CompareTo(PeerTimeout obj)
        {
            if (this != null)
            {
                if (obj != null)
                {
                    // The generic comparer orders Guids by their own CompareTo, so the order is
                    // stable across processes.
                    return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<Guid>(LanguagePrimitives.GenericComparer, peerId, obj.peerId);
                }
                else
                {
                    return 1;
                }
            }
            else
            {
                return (obj != null) ? -1 : 0;
            }
        }

        public int CompareTo(object obj)
        {
            // Passing an object that is not a PeerTimeout throws InvalidCastException from this
            // cast. A null object still reaches the null rule above.
            return this.CompareTo((PeerTimeout)obj);
        }

        /// <summary>
        /// This overload uses the caller's comparer for the Guid, so structural comparisons can
        /// supply their own ordering.
        /// </summary>
        public int CompareTo(object obj, IComparer comp)
        {
            PeerTimeout other = (PeerTimeout)obj;
            if (this != null)
            {
                if (other != null)
                {
                    return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<Guid>(comp, peerId, other.peerId);
                }
                else
                {
                    return 1;
                }
            }
            else
            {
                return (other != null) ? -1 : 0;
            }
        }

        public int GetHashCode(IEqualityComparer comp)
        {
            if (this != null)
            {
                int num = 0;
                // This hash mixes the field into a running value, so equal PeerIds always give
                // equal hashes. Keep it in step with Equals if fields are added.
                num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Guid>(comp, peerId) + ((num << 6) + (num >> 2)));
                return num;
            }
            else
            {
                return 0;
            }
        }

        public sealed override int GetHashCode()
        {
            // This delegates to the structural overload so that both hash paths produce the same
            // value.
            return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }

        public bool Equals(object obj, IEqualityComparer comp)
        {
            if (this != null)
            {
                PeerTimeout peerTimeout = obj as PeerTimeout;
                if (peerTimeout != null)
                {
                    return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<Guid>(comp, peerId, peerTimeout.peerId);
                }
                // Returns false for a null or non-PeerTimeout argument, never an exception.
                return false;
            }
            else
            {
                return obj == null;
            }
        }

        public byte[] Serialize
        {
            get
            {
                // Guid.ToByteArray always returns 16 bytes, so the serialized form is a fixed
                // 16-byte message.
                return this.peerId.ToByteArray();
            }
        }

        /// <summary>
        /// new Guid(byte[]) throws ArgumentException unless the input is exactly 16 bytes, so a
        /// padded or truncated buffer is rejected.
        /// </summary>
        public static PeerTimeout Deserialize(byte[] x)
        {
            return new PeerTimeout(new Guid(x));
        }

        public bool Equals(PeerTimeout obj)
        {
            if (this != null)
            {
                if (obj != null)
                {
                    return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Guid>(peerId, obj.peerId);
                }
                return false;
            }
            else
            {
                return obj == null;
            }
        }

        public sealed override bool Equals(object obj)
        {
            PeerTimeout peerTimeout = obj as PeerTimeout;
            if (peerTimeout != null)
            {
                return this.Equals(peerTimeout);
            }
            return false;
        }
    }

    /// <summary>
    /// Record for the end of a call session. It holds the session, the remote peer and the
    /// termination reason. The wire form is 36 bytes: callSessionId at offset 0, remotePeerId at
    /// offset 16, and the reason as a 4-byte int at offset 32.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class EndSession : IEquatable<EndSession>, IStructuralEquatable, IComparable<EndSession>, IComparable, IStructuralComparable
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal Guid callSessionId;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal Guid remotePeerId;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal CallSessionTermination reason;

        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public Guid CallSessionId
        {
            get
            {
                return this.callSessionId;
            }
        }

        [CompilationMapping(SourceConstructFlags.Field, 1)]
        public Guid RemotePeerId
        {
            get
            {
                return this.remotePeerId;
            }
        }

        [CompilationMapping(SourceConstructFlags.Field, 2)]
        public CallSessionTermination Reason
        {
            get
            {
                return this.reason;
            }
        }

        public EndSession(Guid callSessionId, Guid remotePeerId, CallSessionTermination reason)
        {
            this.callSessionId = callSessionId;
            this.remotePeerId = remotePeerId;
            this.reason = reason;
        }

        public override string ToString()
        {
            return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<EndSession, string>>(new PrintfFormat<FSharpFunc<EndSession, string>, Unit, string, string, EndSession>("%+A")).Invoke(this);
        }

        /// <summary>
        /// Ordering is by callSessionId, then remotePeerId, then the numeric value of the reason.
        /// The first field that differs decides the result.
        /// </summary>
        public int CompareTo(EndSession obj)
        {
            if (this != null)
            {
                if (obj != null)
                {
                    int num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<Guid>(LanguagePrimitives.GenericComparer, callSessionId, obj.callSessionId);
                    if (num < 0)
                    {
                        return num;
                    }
                    else
                    {
                        if (num > 0)
                        {
                            return num;
                        }
                    }

                    num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<Guid>(LanguagePrimitives.GenericComparer, remotePeerId, obj.remotePeerId);
                    if (num < 0)
                    {
                        return num;
                    }
                    else
                    {
                        if (num > 0)
                        {
                            return num;
                        }
                    }

                    // Reasons are ordered by their underlying int value rather than by name.
                    // Renumbering the enum therefore changes the sort order.
                    var tag = (int)reason;
                    var tag2 = (int)obj.reason;
                    if (tag < tag2)
                    {
                        return -1;
                    }

                    return (tag > tag2) ? 1 : 0;
                }
                else
                {
                    return 1;
                }
            }
            else
            {
                return (obj != null) ? -1 : 0;
            }
        }

        public int CompareTo(object obj)
        {
            return this.CompareTo((EndSession)(obj));
        }

        /// <summary>
        /// This follows the same field order as CompareTo(EndSession) but with the caller's
        /// comparer for the Guids. The two methods must stay in the same order.
        /// </summary>
        public int CompareTo(object obj, IComparer comp)
        {
            EndSession other = (EndSession)(obj);
            if (this != null)
            {
                if (other != null)
                {
                    int num2 = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<Guid>(comp, callSessionId, other.callSessionId);
                    if (num2 < 0)
                    {
                        return num2;
                    }
                    else
                    {
                        if (num2 > 0)
                        {
                            return num2;
                        }
                    }

                    num2 = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<Guid>(comp, remotePeerId, other.remotePeerId);
                    if (num2 < 0)
                    {
                        return num2;
                    }
                    else
                    {
                        if (num2 > 0)
                        {
                            return num2;
                        }
                    }

                    var tag = (int)reason;
                    var tag2 = (int)other.reason;
                    if (tag < tag2)
                    {
                        return -1;
                    }

                    return (tag > tag2) ? 1 : 0;
                }
                else
                {
                    return 1;
                }
            }
            else
            {
                return (other != null) ? -1 : 0;
            }
        }

        public int GetHashCode(IEqualityComparer comp)
        {
            if (this != null)
            {
                int num = 0;
                // Fields are folded in reverse order: reason, then remotePeerId, then
                // callSessionId. Reordering these lines changes every hash value, but equal
                // records still hash alike as long as all three fields stay included.
                num = -1640531527 + ((int)reason + ((num << 6) + (num >> 2)));
                num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Guid>(comp, remotePeerId) + ((num << 6) + (num >> 2)));
                num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Guid>(comp, callSessionId) + ((num << 6) + (num >> 2)));
                return num;
            }
            else
            {
                return 0;
            }
        }

        public sealed override int GetHashCode()
        {
            return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }

        public bool Equals(object obj, IEqualityComparer comp)
        {
            if (this != null)
            {
                EndSession endSession = obj as EndSession;
                if (endSession != null)
                {
                    if (!LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<Guid>(comp, callSessionId, endSession.callSessionId))
                    {
                        return false;
                    }
                    if (!LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<Guid>(comp, remotePeerId, endSession.remotePeerId))
                    {
                        return false;
                    }
                    // The reason enum is compared by value. Two sessions that differ only in
                    // reason are therefore unequal.
                    return reason == endSession.reason;
                }
                return false;
            }
            else
            {
                return obj == null;
            }
        }

        public byte[] Serialize
        {
            get
            {
                // Fields are written in declaration order, and Deserialize reads fixed offsets
                // that depend on this order. BitConverter uses the machine's byte order, so both
                // ends must share endianness.
                FSharpList<byte[]> a = FSharpList<byte[]>.Cons(this.callSessionId.ToByteArray(), FSharpList<byte[]>.Cons(this.remotePeerId.ToByteArray(), FSharpList<byte[]>.Cons(BitConverter.GetBytes((int)this.reason), FSharpList<byte[]>.Empty)));
                return SeqModule.ToArray<byte>(SeqModule.Concat<byte[], byte>(a));
            }
        }

        /// <summary>
        /// The input must hold at least 36 bytes. Each Guid is copied from its fixed 16-byte slot
        /// before construction.
        /// </summary>
        public static EndSession Deserialize(byte[] x)
        {
            int guidLength = 16;
            var guidBytes = new byte[guidLength];
            int i = 0;
            while (i < guidLength)
            {
                guidBytes[i] = x[i];
                i++;
            }

            Guid callSessionId = new Guid(guidBytes);
            guidBytes = new byte[guidLength];
            i = 0;
            while (i < guidLength)
            {
                // The second Guid starts right after the first 16-byte Guid.
                guidBytes[i] = x[16 + i];
                i++;
            }

            Guid remotePeerId = new Guid(guidBytes);
            // 16 + 16 = 32, so the reason begins after both Guids.
            CallSessionTermination reason = (CallSessionTermination)BitConverter.ToInt32(x, 32);
            return new EndSession(callSessionId, remotePeerId, reason);
        }

        public bool Equals(EndSession obj)
        {
            if (this != null)
            {
                if (obj != null)
                {
                    if (!LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Guid>(callSessionId, obj.callSessionId))
                    {
                        return false;
                    }
                    if (!LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Guid>(remotePeerId, obj.remotePeerId))
                    {
                        return false;
                    }
                    return reason == obj.reason;
                }
                return false;
            }
            else
            {
                return obj == null;
            }
        }

        public sealed override bool Equals(object obj)
        {
            EndSession endSession = obj as EndSession;
            if (endSession != null)
            {
                return this.Equals(endSession);
            }
            return false;
        }
    }

    /// <summary>
    /// Record for a push that wakes a device for an incoming call. Ordering and equality look at
    /// ApplicationId first and hand the remaining fields to
    /// EventQueueHelpers.PushCallNotificationComparer.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class PushCallNotification : IEquatable<PushCallNotification>, IStructuralEquatable, IComparable<PushCallNotification>, IComparable, IStructuralComparable
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal string applicationId;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal DeviceToken.DeviceOS deviceOs;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal byte[] deviceToken;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal string callerName;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal Guid callSessionId;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal Guid callerPeerId;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal Guid peerId;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal byte[] protocolToken;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal string peerSdp;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal string applicationVersion;

        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public string ApplicationId
        {
            get
            {
                return this.applicationId;
            }
        }

        [CompilationMapping(SourceConstructFlags.Field, 1)]
        public DeviceToken.DeviceOS DeviceOS
        {
            get
            {
                return this.deviceOs;
            }
        }

        [CompilationMapping(SourceConstructFlags.Field, 2)]
        public byte[] DeviceToken
        {
            get
            {
                return this.deviceToken;
            }
        }

        [CompilationMapping(SourceConstructFlags.Field, 3)]
        public string CallerName
        {
            get
            {
                return this.callerName;
            }
        }

        [CompilationMapping(SourceConstructFlags.Field, 4)]
        public Guid CallSessionId
        {
            get
            {
                return this.callSessionId;
            }
        }

        [CompilationMapping(SourceConstructFlags.Field, 5)]
        public Guid CallerPeerId
        {
            get
            {
                return this.callerPeerId;
            }
        }

        [CompilationMapping(SourceConstructFlags.Field, 6)]
        public Guid PeerId
        {
            get
            {
                return this.peerId;
            }
        }

        [CompilationMapping(SourceConstructFlags.Field, 7)]
        public byte[] ProtocolToken
        {
            get
            {
                return this.protocolToken;
            }
        }

        [CompilationMapping(SourceConstructFlags.Field, 8)]
        public string PeerSDP
        {
            get
            {
                return this.peerSdp;
            }
        }

        [CompilationMapping(SourceConstructFlags.Field, 9)]
        public string ApplicationVersion
        {
            get
            {
                return this.applicationVersion;
            }
        }

        public PushCallNotification(string applicationId, DeviceToken.DeviceOS deviceOS, byte[] deviceToken, string callerName, Guid callSessionId, Guid callerPeerId, Guid peerId, byte[] protocolToken, string peerSDP, string applicationVersion)
        {
            this.applicationId = applicationId;
            deviceOs = deviceOS;
            this.deviceToken = deviceToken;
            this.callerName = callerName;
            this.callSessionId = callSessionId;
            this.callerPeerId = callerPeerId;
            this.peerId = peerId;
            this.protocolToken = protocolToken;
            peerSdp = peerSDP;
            this.applicationVersion = applicationVersion;
        }

        public override string ToString()
        {
            return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<PushCallNotification, string>>(new PrintfFormat<FSharpFunc<PushCallNotification, string>, Unit, string, string, PushCallNotification>("%+A")).Invoke(this);
        }

        public int CompareTo(PushCallNotification obj)
        {
            if (this != null)
            {
                if (obj != null)
                {
                    int num;
                    // The ordinal comparison is culture-independent, so the ordering is the same
                    // on every machine.
                    num = string.CompareOrdinal(applicationId, obj.applicationId);
                    if (num < 0)
                    {
                        return num;
                    }
                    else
                    {
                        if (num > 0)
                        {
                            return num;
                        }
                    }

                    // Only the ApplicationId comparison happens here. The rest of the ordering
                    // comes from the helper, so any change to the field order belongs there.
                    return EventQueueHelpers.PushCallNotificationComparer.ComparePushCallNotificationByDevice(this, obj, null);
                }
                else
                {
                    return 1;
                }
            }
            else
            {
                return (obj != null) ? -1 : 0;
            }
        }

        public int CompareTo(object obj)
        {
            return this.CompareTo((PushCallNotification)obj);
        }

        public int CompareTo(object obj, IComparer comp)
        {
            PushCallNotification other = (PushCallNotification)obj;
            if (this != null)
            {
                if (other != null)
                {
                    var num = string.CompareOrdinal(applicationId, other.applicationId);
                    if (num < 0)
                    {
                        return num;
                    }
                    else
                    {
                        if (num > 0)
                        {
                            return num;
                        }
                    }

                    return EventQueueHelpers.PushCallNotificationComparer.ComparePushCallNotificationByDeviceWithComparer(comp, this, other, null);
                }
                else
                {
                    return 1;
                }
            }
            else
            {
                return (other != null) ? -1 : 0;
            }
        }

        public int GetHashCode(IEqualityComparer comp)
        {
            if (this != null)
            {
                return EventQueueHelpers.PushCallNotificationComparer.HashPushCallNotification(comp, this, null);
            }
            else
            {
                return 0;
            }
        }

        public sealed override int GetHashCode()
        {
            return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }

        public bool Equals(object obj, IEqualityComparer comp)
        {
            if (this != null)
            {
                PushCallNotification pushCallNotification = obj as PushCallNotification;
                if (pushCallNotification != null)
                {
                    // string.Equals is ordinal and case-sensitive, matching the ordinal ordering
                    // in CompareTo.
                    if (!string.Equals(applicationId, pushCallNotification.applicationId))
                    {
                        return false;
                    }

                    return EventQueueHelpers.PushCallNotificationComparer.EqualPushCallNotificationsWithComparer(this, pushCallNotification, comp, null);
                }

                return false;
            }
            else
            {
                return obj == null;
            }
        }

        /// <summary>
        /// Layout, in order: nullable applicationId; callerName byte length (4) and UTF-8 bytes;
        /// callSessionId, callerPeerId and peerId (16 each); deviceOs as int (4); deviceToken as a
        /// null flag (1), length (4) and bytes; protocolToken in the same form; peerSdp length (4)
        /// and UTF-8 bytes; nullable applicationVersion. Deserialize reads in exactly this order.
        /// </summary>
        public byte[] Serialize
        {
            get
            {
                Tuple<bool, int, byte[]> deviceTokenFrame;

                // A null token is written as flag true, length 0 and no bytes. An empty token is
                // written as flag false and length 0, so null and empty survive a round trip as
                // different values.
                if (deviceToken != null)
                {
                    deviceTokenFrame = new Tuple<bool, int, byte[]>(false, deviceToken.Length, deviceToken);
                }
                else
                {
                    deviceTokenFrame = new Tuple<bool, int, byte[]>(true, 0, ArrayModule.ZeroCreate<byte>(0));
                }

                Tuple<bool, int, byte[]> protocolTokenFrame;
                if (protocolToken != null)
                {
                    protocolTokenFrame = new Tuple<bool, int, byte[]>(false, protocolToken.Length, protocolToken);
                }
                else
                {
                    protocolTokenFrame = new Tuple<bool, int, byte[]>(true, 0, ArrayModule.ZeroCreate<byte>(0));
                }
                var applicationIdBytes = Serialization.SerializeNullableString(applicationId);
                // The length is the UTF-8 byte count, not the character count. For example, "Zoë"
                // is 3 characters but 4 bytes.
                var callerNameLength = BitConverter.GetBytes(Encoding.UTF8.GetByteCount(callerName));
                var callerNameBytes = Encoding.UTF8.GetBytes(callerName);
                var callSessionIdBytes = callSessionId.ToByteArray();
                var callerPeerIdBytes = callerPeerId.ToByteArray();
                var peerIdBytes = peerId.ToByteArray();
                var deviceOsBytes = BitConverter.GetBytes((int)deviceOs);
                // The bool is written as one byte. Deserialize relies on this when it advances by
                // sizeof(bool).
                var deviceTokenIsNull = BitConverter.GetBytes(deviceTokenFrame.Item1);
                var deviceTokenLength = BitConverter.GetBytes(deviceTokenFrame.Item2);
                var protocolTokenIsNull = BitConverter.GetBytes(protocolTokenFrame.Item1);
                var protocolTokenLength = BitConverter.GetBytes(protocolTokenFrame.Item2);
                var peerSdpLength = BitConverter.GetBytes(Encoding.UTF8.GetByteCount(peerSdp));
                // Concatenating parts in a different order breaks Deserialize. A full token frame
                // for a 32-byte deviceToken takes 1 + 4 + 32 = 37 bytes.
                var builder = FSharpList<byte[]>.Cons(applicationIdBytes, FSharpList<byte[]>.Cons(callerNameLength, FSharpList<byte[]>.Cons(callerNameBytes, FSharpList<byte[]>.Cons(callSessionIdBytes, FSharpList<byte[]>.Cons(callerPeerIdBytes, FSharpList<byte[]>.Cons(peerIdBytes, FSharpList<byte[]>.Cons(deviceOsBytes, FSharpList<byte[]>.Cons(deviceTokenIsNull, FSharpList<byte[]>.Cons(deviceTokenLength, FSharpList<byte[]>.Cons(deviceTokenFrame.Item3, FSharpList<byte[]>.Cons(protocolTokenIsNull, FSharpList<byte[]>.Cons(protocolTokenLength, FSharpList<byte[]>.Cons(protocolTokenFrame.Item3, FSharpList<byte[]>.Cons(peerSdpLength, FSharpList<byte[]>.Cons(Encoding.UTF8.GetBytes(peerSdp), FSharpList<byte[]>.Cons(Serialization.SerializeNullableString(applicationVersion), FSharpList<byte[]>.Empty))))))))))))))));
                return SeqModule.ToArray<byte>(SeqModule.Concat<byte[], byte>(builder));
            }
        }

        /// <summary>
        /// Reads fields in the order Serialize writes them, advancing offset past each field. Any
        /// out-of-range length surfaces as an exception from BitConverter or CopyRange.
        /// </summary>
        public static PushCallNotification Deserialize(byte[] x)
        {
            int offset = 0;
            var tuple = Serialization.DeserializeNullableString(x);
            var applicationId = tuple.Item1;
            // Item2 is the number of bytes the nullable string took, so offset now points at the
            // callerName length.
            offset += tuple.Item2;

            var callerNameLength = BitConverter.ToInt32(x, offset);
            offset += 4;
            var callerName = Encoding.UTF8.GetString(CopyRange(x, offset, callerNameLength));
            offset += callerNameLength;

            var callSessionId = new Guid(CopyRange(x, offset, 16));
            offset += 16;
            var callerPeerId = new Guid(CopyRange(x, offset, 16));
            offset += 16;
            var peerId = new Guid(CopyRange(x, offset, 16));
            offset += 16;

            var deviceOS = (DeviceToken.DeviceOS)BitConverter.ToInt32(x, offset);
            offset += 4;

            var deviceTokenIsNull = BitConverter.ToBoolean(x, offset);
            var deviceTokenLength = BitConverter.ToInt32(x, offset + 1);
            // sizeof(bool) + sizeof(int) is 5, the fixed header in front of each token.
            offset += sizeof(bool) + sizeof(int);
            // When the flag is set, no bytes are copied. The written length is then 0, so
            // advancing by it leaves offset on the next field.
            byte[] deviceToken = deviceTokenIsNull ? null : CopyRange(x, offset, deviceTokenLength);
            offset += deviceTokenLength;

            var protocolTokenIsNull = BitConverter.ToBoolean(x, offset);
            var protocolTokenLength = BitConverter.ToInt32(x, offset + 1);
            offset += sizeof(bool) + sizeof(int);
            byte[] protocolToken = protocolTokenIsNull ? null : CopyRange(x, offset, protocolTokenLength);
            offset += protocolTokenLength;

            var peerSdpLength = BitConverter.ToInt32(x, offset);
            offset += 4;
            var peerSdp = Encoding.UTF8.GetString(CopyRange(x, offset, peerSdpLength));
            offset += peerSdpLength;

            // This guard keeps the remaining-bytes count below from going negative before
            // applicationVersion is read from the tail.
            if (offset > x.Length)
            {
                throw new IndexOutOfRangeException();
            }

            // Everything after peerSdp belongs to applicationVersion. Only the string is kept from
            // the result.
            var applicationVersion = Serialization.DeserializeNullableString(CopyRange(x, offset, x.Length - offset));
            return new PushCallNotification(applicationId, deviceOS, deviceToken, callerName, callSessionId, callerPeerId, peerId, protocolToken, peerSdp, applicationVersion.Item1);
        }

        /// <summary>
        /// Copies count bytes starting at start. A negative count yields an empty array. A range
        /// that runs past the source throws IndexOutOfRangeException before anything is copied.
        /// </summary>
        private static byte[] CopyRange(byte[] source, int start, int count)
        {
            var length = (count < 0) ? 0 : count;
            // The check is written as length > source.Length - start instead of start + length >
            // source.Length, so a large count cannot overflow the addition and slip past the test.
            if (length > 0 && (start < 0 || length > source.Length - start))
            {
                throw new IndexOutOfRangeException();
            }
            var result = new byte[length];
            for (int i = 0; i < result.Length; i++)
            {
                result[i] = source[start + i];
            }
            return result;
        }

        public bool Equals(PushCallNotification obj)
        {
            if (this != null)
            {
                if (obj != null)
                {
                    return EventQueueHelpers.PushCallNotificationComparer.EqualPushCallNotifications(this, obj, null);
                }

                return false;
            }
            else
            {
                return obj == null;
            }
        }

        public sealed override bool Equals(object obj)
        {
            PushCallNotification pushCallNotification = obj as PushCallNotification;
            if (pushCallNotification != null)
            {
                return this.Equals(pushCallNotification);
            }
            return false;
        }
    }
}
