/*
 * Holds a push request to cancel a call as an immutable record. The call is identified by
 * application, device platform and token, call session and peer. The constructor fills five
 * internal fields, which read-only properties expose. Equals, GetHashCode and the CompareTo
 * methods all work from those same fields, so two instances with equal contents act as one key.
 * Serialize lays the fields out as bytes, and Deserialize reads them back in the same order, with
 * the device token taking whatever bytes remain at the end.
 */
using System;
using System.Collections;
using System.Diagnostics;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

namespace UdpKit.PubSub.Messages
{
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class PushCallCancelNotification : IEquatable<PushCallCancelNotification>, IStructuralEquatable, IComparable<PushCallCancelNotification>, IComparable, IStructuralComparable
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal string AppIdentifier;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal DeviceToken.DeviceOS OsKind;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal byte[] TokenBytes;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal Guid SessionGuid;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal Guid PeerGuid;
        
        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public string ApplicationId
        {
            get
            {
                return this.AppIdentifier;
            }
        }
        
        [CompilationMapping(SourceConstructFlags.Field, 1)]
        public DeviceToken.DeviceOS DeviceOS
        {
            get
            {
                return this.OsKind;
            }
        }
        
        [CompilationMapping(SourceConstructFlags.Field, 2)]
        public byte[] DeviceToken
        {
            get
            {
                return this.TokenBytes;
            }
        }
        
        [CompilationMapping(SourceConstructFlags.Field, 3)]
        public Guid CallSessionId
        {
            get
            {
                return this.SessionGuid;
            }
        }
        
        [CompilationMapping(SourceConstructFlags.Field, 4)]
        public Guid PeerId
        {
            get
            {
                return this.PeerGuid;
            }
        }
        
        public PushCallCancelNotification(string applicationId, DeviceToken.DeviceOS deviceOS, byte[] deviceToken, Guid callSessionId, Guid peerId)
        {
            this.AppIdentifier = applicationId;
            this.OsKind = deviceOS;
            this.TokenBytes = deviceToken;
            this.SessionGuid = callSessionId;
            this.PeerGuid = peerId;
        }
        
        public override string ToString()
        {
            // The %+A format prints the record with each field's name and value.
            return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<PushCallCancelNotification, string>>(new PrintfFormat<FSharpFunc<PushCallCancelNotification, string>, Unit, string, string, PushCallCancelNotification>("%+A")).Invoke(this);
        }
        
        /// <summary>
        /// The field-by-field ordering is left to EventQueueHelpers, and a null argument makes this
        /// instance sort after it (returns 1).
        /// </summary>
        public int CompareTo(PushCallCancelNotification obj)
        {
            if (this == null)
            {
                if (obj == null)
                {
                    return 0;
                }
                return -1;
            }
            if (obj != null)
            {
                if (this != null)
                {
                    return EventQueueHelpers.PushCallCancelComparer.ComparePushCallCancel(this, obj, null);
                }
                return 1;
            }
            return 1;
        }
        
        public int CompareTo(object obj)
        {
            // Throws InvalidCastException when obj is another type, while a null obj casts to null
            // and yields 1.
            return this.CompareTo((PushCallCancelNotification)obj);
        }
        
        /// <summary>
        /// Handles null the same way as the typed overload, but passes comp on so nested values are
        /// ordered by the caller's comparer.
        /// </summary>
        public int CompareTo(object obj, IComparer comp)
        {
            PushCallCancelNotification other = (PushCallCancelNotification)obj;
            if (this == null)
            {
                if (other == null)
                {
                    return 0;
                }
                return -1;
            }
            if (other != null)
            {
                if (this != null)
                {
                    return EventQueueHelpers.PushCallCancelComparer.ComparePushCallCancelWithComparer(comp, this, other, null);
                }
                return 1;
            }
            return 1;
        }
        
        /// <summary>
        /// Folds the fields into one value from PeerGuid back to AppIdentifier, so field order
        /// affects the result. At each step the running hash is shifted left by 6 and right by 2,
        /// then added to the field's hash and a fixed constant. The token is hashed by content
        /// through comp, the OS kind by its integer value, and a null AppIdentifier counts as 0.
        /// </summary>
        public int GetHashCode(IEqualityComparer comp)
        {
            if (this != null)
            {
                int num = 0;
                num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Guid>(comp, this.PeerGuid) + (((num << 6) + (num >> 2))));
                num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Guid>(comp, this.SessionGuid) + (((num << 6) + (num >> 2))));
                num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<byte[]>(comp, this.TokenBytes) + (((num << 6) + (num >> 2))));
                num = -1640531527 + ((int)this.OsKind + (((num << 6) + (num >> 2))));
                num = -1640531527 + ((this.AppIdentifier != null) ? this.AppIdentifier.GetHashCode() : 0) + (((num << 6) + (num >> 2)));
                return num;
            }
            return 0;
        }
        
        public sealed override int GetHashCode()
        {
            return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }
        
        public bool Equals(object obj, IEqualityComparer comp)
        {
            if (this == null)
            {
                return obj == null;
            }
            PushCallCancelNotification other = obj as PushCallCancelNotification;
            // The cheap string and OS checks come first, so the token array and GUIDs are compared
            // only when those match.
            return other != null && string.Equals(this.AppIdentifier, other.AppIdentifier) && this.OsKind == other.OsKind && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<byte[]>(comp, this.TokenBytes, other.TokenBytes) && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<Guid>(comp, this.SessionGuid, other.SessionGuid) && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<Guid>(comp, this.PeerGuid, other.PeerGuid);
        }
        
        public byte[] Serialize
        {
            get
            {
                // Layout is the nullable-string encoding of AppIdentifier, then 16 bytes of
                // SessionGuid, 16 bytes of PeerGuid, and 4 bytes of the OS value in the machine's
                // byte order. The raw token comes last with no length prefix, so it must stay at
                // the end.
                return SeqModule.ToArray<byte>(SeqModule.Concat<byte[], byte>(ListModule.OfArray<byte[]>(new byte[][]
                {
                    Serialization.SerializeNullableString(this.AppIdentifier),
                    this.SessionGuid.ToByteArray(),
                    this.PeerGuid.ToByteArray(),
                    BitConverter.GetBytes((int)this.OsKind),
                    this.TokenBytes
                })));
            }
        }
        
        public static PushCallCancelNotification Deserialize(byte[] x)
        {
            int offset = 0;
            // The second tuple item is taken as the number of bytes the string used, which moves
            // the offset to the first GUID.
            Tuple<string, int> applicationIdResult = Serialization.DeserializeNullableString(x);
            int applicationIdLength = applicationIdResult.Item2;
            string applicationId = applicationIdResult.Item1;
            offset += applicationIdLength;
            // Slice ends are inclusive, so offset to offset + 15 yields the 16 bytes a Guid needs.
            Guid callSessionId = new Guid(Slice(x, offset, offset + 15));
            offset += 16;
            Guid peerId = new Guid(Slice(x, offset, offset + 15));
            offset += 16;
            // Reads the 4 OS bytes written by Serialize, and the cast below accepts any integer
            // value.
            int deviceOS = BitConverter.ToInt32(x, offset);
            offset += 4;
            // An offset equal to the length leaves an empty token. For example, a 40-byte buffer
            // whose string took 4 bytes reaches 4 + 16 + 16 + 4 = 40 and gets a zero-length token.
            if (offset > x.Length)
            {
                throw new IndexOutOfRangeException();
            }
            // Everything after the OS value belongs to the token, which matches its unprefixed
            // last place in Serialize.
            byte[] deviceToken = Slice(x, offset, x.Length - 1);
            return new PushCallCancelNotification(applicationId, (DeviceToken.DeviceOS)deviceOS, deviceToken, callSessionId, peerId);
        }
        
        /// <summary>
        /// Copies x[start..end] inclusive, and when end is below start the length clamps to 0. For
        /// example, start 40 and end 39 give an empty array. Indexes past the end of x raise
        /// IndexOutOfRangeException.
        /// </summary>
        private static byte[] Slice(byte[] x, int start, int end)
        {
            int length = end - start + 1;
            byte[] result = new byte[length < 0 ? 0 : length];
            for (int i = 0; i < result.Length; i++)
            {
                result[i] = x[start + i];
            }
            return result;
        }
        
        public bool Equals(PushCallCancelNotification obj)
        {
            if (this == null)
            {
                return obj == null;
            }
            // Makes the same checks as the comparer-taking Equals, using F# equality, which
            // compares the token bytes by content.
            return obj != null && string.Equals(this.AppIdentifier, obj.AppIdentifier) && this.OsKind == obj.OsKind && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<byte[]>(this.TokenBytes, obj.TokenBytes) && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Guid>(this.SessionGuid, obj.SessionGuid) && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Guid>(this.PeerGuid, obj.PeerGuid);
        }
        
        public sealed override bool Equals(object obj)
        {
            PushCallCancelNotification other = obj as PushCallCancelNotification;
            // Returns false for null or another type.
            return other != null && this.Equals(other);
        }
    }
}
