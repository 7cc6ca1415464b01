/*
 * Defines three immutable message records, each with a flat byte encoding plus value equality,
 * ordering and hashing built on FSharp.Core helpers. Serialize concatenates the fields in
 * declaration order, and the static Deserialize reads them back at the same offsets, so the two
 * must change together. Each Guid takes 16 bytes at the front. Strings are UTF-8, and the last
 * string runs to the end of the buffer; ICECandidateSend gives its middle string a four-byte
 * length prefix. Equality, CompareTo and hashing walk the same fields, so records that are equal
 * compare as zero and hash alike.
 */
using EventQueueHelpers;
using Microsoft.FSharp.Core;
using System;
using System.Collections;
using System.Diagnostics;
using System.Linq;
using System.Text;

namespace UdpKit.PubSub.Messages
{
    /// <summary>
    /// Record carrying a call session id, a peer id and an SDP string. The fields are readonly and
    /// set only in the constructor, so hash and equality results stay stable while an instance sits
    /// in a set or serves as a dictionary key.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class CalleeConnectionAccept : IEquatable<CalleeConnectionAccept>, IStructuralEquatable, IComparable<CalleeConnectionAccept>, IComparable, IStructuralComparable
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly Guid callSessionId;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly Guid peerId;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly string peerSDP;
        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public Guid CallSessionId => callSessionId;
        [CompilationMapping(SourceConstructFlags.Field, 1)]
        public Guid PeerId => peerId;
        [CompilationMapping(SourceConstructFlags.Field, 2)]
        public string PeerSDP => peerSDP;

        public CalleeConnectionAccept(Guid callSessionId, Guid peerId, string peerSDP)
        {
            this.callSessionId = callSessionId;
            this.peerId = peerId;
            this.peerSDP = peerSDP;
        }

        /// <summary>
        /// Renders the record through F#'s printf engine with the "%+A" structured format, so the
        /// text shows the field values rather than just the type name.
        /// </summary>
        public override string ToString()
        {
            return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<CalleeConnectionAccept, string>>(
                new PrintfFormat<FSharpFunc<CalleeConnectionAccept, string>, Unit, string, string, CalleeConnectionAccept>("%+A")).Invoke(this);
        }

        /// <summary>
        /// Orders by callSessionId, then peerId, then peerSDP, and stops at the first field that
        /// differs. A null argument returns 1, so any instance sorts after null. When session and
        /// peer match, the SDP strings decide by ordinal comparison, so "B" (66) sorts before "a"
        /// (97).
        /// </summary>
        public int CompareTo(CalleeConnectionAccept obj)
        {
            if (obj == null)
            {
                return 1;
            }
            // GenericComparer sends the Guid comparison through F# generic comparison; the
            // structural overload below does the same with the caller's comparer instead.
            int result = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(LanguagePrimitives.GenericComparer, callSessionId, obj.callSessionId);
            if (result != 0)
            {
                return result;
            }
            result = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(LanguagePrimitives.GenericComparer, peerId, obj.peerId);
            if (result != 0)
            {
                return result;
            }
            return string.CompareOrdinal(peerSDP, obj.peerSDP);
        }

        /// <summary>
        /// Casts and defers to the typed overload; a null object reaches that overload as null and
        /// yields 1.
        /// </summary>
        public int CompareTo(object obj)
        {
            return CompareTo((CalleeConnectionAccept)obj);
        }

        /// <summary>
        /// Uses the same field order as the typed CompareTo, but compares each Guid with the
        /// supplied comparer. The SDP is still compared ordinally, whatever comp is.
        /// </summary>
        public int CompareTo(object obj, IComparer comp)
        {
            CalleeConnectionAccept other = (CalleeConnectionAccept)obj;
            if (other == null)
            {
                return 1;
            }
            int result = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, callSessionId, other.callSessionId);
            if (result != 0)
            {
                return result;
            }
            result = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, peerId, other.peerId);
            if (result != 0)
            {
                return result;
            }
            return string.CompareOrdinal(peerSDP, other.peerSDP);
        }

        /// <summary>
        /// Folds the fields into one int from last to first. Each step adds the field's hash to the
        /// previous value shifted left 6 plus the previous value shifted right 2, then adds a fixed
        /// constant. Starting from 0, the first step gives just the constant plus the SDP hash,
        /// which is 0 for null. callSessionId is mixed in last. Only the Guids use comp; the string
        /// uses its own GetHashCode, which matches the ordinal string.Equals in Equals.
        /// </summary>
        public int GetHashCode(IEqualityComparer comp)
        {
            int hash = 0;
            hash = -1640531527 + ((peerSDP == null ? 0 : peerSDP.GetHashCode()) + ((hash << 6) + (hash >> 2)));
            hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, peerId) + ((hash << 6) + (hash >> 2)));
            hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, callSessionId) + ((hash << 6) + (hash >> 2)));
            return hash;
        }

        /// <summary>
        /// Supplies F#'s default equality comparer to the structural overload, so both hash methods
        /// agree when no comparer is given.
        /// </summary>
        public sealed override int GetHashCode()
        {
            return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }

        /// <summary>
        /// Returns false for null or for an object of another type, then compares the Guids with
        /// comp and the SDP ordinally.
        /// </summary>
        public bool Equals(object obj, IEqualityComparer comp)
        {
            CalleeConnectionAccept other = obj as CalleeConnectionAccept;
            if (other == null)
            {
                return false;
            }
            return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, callSessionId, other.callSessionId)
                && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, peerId, other.peerId)
                && string.Equals(peerSDP, other.peerSDP);
        }

        /// <summary>
        /// Builds a new array on every read: 16 bytes of callSessionId, 16 of peerId, then the
        /// UTF-8 SDP with no length prefix or terminator. An SDP of "v=0" gives 16 + 16 + 3 = 35
        /// bytes.
        /// </summary>
        public byte[] Serialize
        {
            get
            {
                byte[][] parts =
                {
                    callSessionId.ToByteArray(),
                    peerId.ToByteArray(),
                    Encoding.UTF8.GetBytes(peerSDP)
                };
                // SelectMany flattens the parts in array order, which fixes the byte layout that
                // Deserialize relies on.
                return parts.SelectMany(part => part).ToArray();
            }
        }

        /// <summary>
        /// Reverses Serialize by position: bytes 0–15 become callSessionId, 16–31 become peerId,
        /// and everything from 32 onward is decoded as the SDP. A 35-byte input yields a 3-byte
        /// SDP. An input of exactly 32 bytes yields an empty SDP string, the same result an empty
        /// SDP produces when serialized.
        /// </summary>
        public static CalleeConnectionAccept Deserialize(byte[] x)
        {
            byte[] sessionBytes = new byte[16];
            for (int i = 0; i < 16; i++)
            {
                sessionBytes[i] = x[i];
            }
            // The Guid(byte[]) constructor reads bytes in the order Guid.ToByteArray writes them,
            // so the round trip restores the same identifier.
            Guid callSessionId = new Guid(sessionBytes);

            byte[] peerBytes = new byte[16];
            for (int i = 0; i < 16; i++)
            {
                peerBytes[i] = x[16 + i];
            }
            Guid peerId = new Guid(peerBytes);

            // Because the SDP is the last field, its length is whatever remains after the two
            // Guids; any trailing bytes appended to a message become part of the SDP text.
            byte[] sdpBytes = new byte[x.Length - 32];
            for (int i = 0; i < sdpBytes.Length; i++)
            {
                sdpBytes[i] = x[32 + i];
            }
            return new CalleeConnectionAccept(callSessionId, peerId, Encoding.UTF8.GetString(sdpBytes));
        }

        /// <summary>
        /// Checks field by field in the same order as comparison. Guids use F#'s
        /// equivalence-relation equality; strings use string.Equals, which is ordinal and treats
        /// two nulls as equal.
        /// </summary>
        public bool Equals(CalleeConnectionAccept obj)
        {
            if (obj == null)
            {
                return false;
            }
            return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(callSessionId, obj.callSessionId)
                && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(peerId, obj.peerId)
                && string.Equals(peerSDP, obj.peerSDP);
        }

        /// <summary>
        /// Forwards to the typed Equals when obj is a CalleeConnectionAccept, and returns false
        /// otherwise, including for null.
        /// </summary>
        public sealed override bool Equals(object obj)
        {
            CalleeConnectionAccept other = obj as CalleeConnectionAccept;
            if (other != null)
            {
                return Equals(other);
            }
            return false;
        }
    }
    /// <summary>
    /// Record of a call session id, a sending peer id, an SDP line index, an SDP mid string and
    /// candidate text. Like CalleeConnectionAccept, it is immutable and compared field by field.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class ICECandidateSend : IEquatable<ICECandidateSend>, IStructuralEquatable, IComparable<ICECandidateSend>, IComparable, IStructuralComparable
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly Guid callSessionId;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly Guid sendingPeerId;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly int sdpMLineIndex;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly string sdpMid;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly string iceCandidate;
        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public Guid CallSessionId => callSessionId;
        [CompilationMapping(SourceConstructFlags.Field, 1)]
        public Guid SendingPeerId => sendingPeerId;
        [CompilationMapping(SourceConstructFlags.Field, 2)]
        public int SDPMLineIndex => sdpMLineIndex;
        [CompilationMapping(SourceConstructFlags.Field, 3)]
        public string SDPMid => sdpMid;
        [CompilationMapping(SourceConstructFlags.Field, 4)]
        public string ICECandidate => iceCandidate;

        /// <summary>
        /// The parameter names differ from the field names in case, so the assignments without
        /// this. still write the fields.
        /// </summary>
        public ICECandidateSend(Guid callSessionId, Guid sendingPeerId, int sDPMLineIndex, string sDPMid, string iCECandidate)
        {
            this.callSessionId = callSessionId;
            this.sendingPeerId = sendingPeerId;
            sdpMLineIndex = sDPMLineIndex;
            sdpMid = sDPMid;
            iceCandidate = iCECandidate;
        }

        public override string ToString()
        {
            return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<ICECandidateSend, string>>(
                new PrintfFormat<FSharpFunc<ICECandidateSend, string>, Unit, string, string, ICECandidateSend>("%+A")).Invoke(this);
        }

        /// <summary>
        /// Returns 1 for null, as the other records do; the field order itself is left to
        /// IceCandidateSendComparer.CompareIceCandidateSend, which receives this, the other record
        /// and a null third argument.
        /// </summary>
        public int CompareTo(ICECandidateSend obj)
        {
            if (obj == null)
            {
                return 1;
            }
            return IceCandidateSendComparer.CompareIceCandidateSend(this, obj, null);
        }

        public int CompareTo(object obj)
        {
            return CompareTo((ICECandidateSend)obj);
        }

        /// <summary>
        /// Casts, returns 1 for null, and forwards comp together with both records to
        /// CompareIceCandidateSendWithComparer.
        /// </summary>
        public int CompareTo(object obj, IComparer comp)
        {
            ICECandidateSend other = (ICECandidateSend)obj;
            if (other == null)
            {
                return 1;
            }
            return IceCandidateSendComparer.CompareIceCandidateSendWithComparer(comp, this, other, null);
        }

        /// <summary>
        /// Mixes the five fields from last to first with the same shift-and-add step used in
        /// CalleeConnectionAccept, so callSessionId is folded in last. Null strings contribute 0,
        /// and sdpMLineIndex is added as its raw int value.
        /// </summary>
        public int GetHashCode(IEqualityComparer comp)
        {
            int hash = 0;
            hash = -1640531527 + ((iceCandidate == null ? 0 : iceCandidate.GetHashCode()) + ((hash << 6) + (hash >> 2)));
            hash = -1640531527 + ((sdpMid == null ? 0 : sdpMid.GetHashCode()) + ((hash << 6) + (hash >> 2)));
            hash = -1640531527 + (sdpMLineIndex + ((hash << 6) + (hash >> 2)));
            hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, sendingPeerId) + ((hash << 6) + (hash >> 2)));
            hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, callSessionId) + ((hash << 6) + (hash >> 2)));
            return hash;
        }

        public sealed override int GetHashCode()
        {
            return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }

        public bool Equals(object obj, IEqualityComparer comp)
        {
            ICECandidateSend other = obj as ICECandidateSend;
            if (other == null)
            {
                return false;
            }
            return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, callSessionId, other.callSessionId)
                && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, sendingPeerId, other.sendingPeerId)
                && sdpMLineIndex == other.sdpMLineIndex
                && string.Equals(sdpMid, other.sdpMid)
                && string.Equals(iceCandidate, other.iceCandidate);
        }

        /// <summary>
        /// Lays out callSessionId (16 bytes), sendingPeerId (16), sdpMLineIndex (4), the UTF-8 byte
        /// count of sdpMid (4), sdpMid itself, then the candidate text running to the end. The
        /// length prefix is what lets Deserialize find where sdpMid stops, since two strings follow
        /// one another. With sdpMid "0" and a 20-byte candidate, the message is 16 + 16 + 4 + 4 + 1
        /// + 20 = 61 bytes.
        /// </summary>
        public byte[] Serialize
        {
            get
            {
                // Encoded once, up front, because both its byte count and its bytes go into the
                // parts array.
                byte[] sdpMidBytes = Encoding.UTF8.GetBytes(sdpMid);
                byte[][] parts =
                {
                    callSessionId.ToByteArray(),
                    sendingPeerId.ToByteArray(),
                    BitConverter.GetBytes(sdpMLineIndex),
                    BitConverter.GetBytes(sdpMidBytes.Length),
                    sdpMidBytes,
                    Encoding.UTF8.GetBytes(iceCandidate)
                };
                return parts.SelectMany(part => part).ToArray();
            }
        }

        /// <summary>
        /// Reads the fixed 40-byte header first, checks the sdpMid length against the bytes left,
        /// then splits the rest into sdpMid and the candidate.
        /// </summary>
        public static ICECandidateSend Deserialize(byte[] x)
        {
            byte[] sessionBytes = new byte[16];
            for (int i = 0; i < 16; i++)
            {
                sessionBytes[i] = x[i];
            }
            Guid callSessionId = new Guid(sessionBytes);

            byte[] peerBytes = new byte[16];
            for (int i = 0; i < 16; i++)
            {
                peerBytes[i] = x[16 + i];
            }
            Guid sendingPeerId = new Guid(peerBytes);

            // Both ints are read with BitConverter in the machine's byte order, matching
            // BitConverter.GetBytes in Serialize, so sender and receiver must share that byte
            // order.
            int sdpMLineIndex = BitConverter.ToInt32(x, 32);
            int sdpMidLength = BitConverter.ToInt32(x, 36);
            int sdpMidStart = 40;
            // Rejects a negative length or one longer than the bytes after offset 40. In the
            // 61-byte example the limit is 21, so a prefix of 1 passes while a prefix of 50 throws
            // ArgumentException.
            if (sdpMidLength < 0 || sdpMidLength > x.Length - sdpMidStart)
            {
                throw new ArgumentException("SDPMid length does not fit the message.", nameof(x));
            }
            // The candidate begins right after sdpMid; in the 61-byte example that is 40 + 1 = 41,
            // which leaves 20 candidate bytes.
            int candidateStart = sdpMidStart + sdpMidLength;

            byte[] sdpMidBytes = new byte[Math.Max(0, sdpMidLength)];
            for (int i = 0; i < sdpMidBytes.Length; i++)
            {
                sdpMidBytes[i] = x[sdpMidStart + i];
            }
            string sdpMid = Encoding.UTF8.GetString(sdpMidBytes);

            // Everything after sdpMid is the candidate, so a message that ends exactly at
            // candidateStart decodes to an empty candidate string.
            byte[] candidateBytes = new byte[Math.Max(0, x.Length - candidateStart)];
            for (int i = 0; i < candidateBytes.Length; i++)
            {
                candidateBytes[i] = x[candidateStart + i];
            }
            return new ICECandidateSend(callSessionId, sendingPeerId, sdpMLineIndex, sdpMid, Encoding.UTF8.GetString(candidateBytes));
        }

        /// <summary>
        /// Compares all five fields in declaration order and stops at the first mismatch. Strings
        /// use ordinal string.Equals, and the index uses plain int equality.
        /// </summary>
        public bool Equals(ICECandidateSend obj)
        {
            if (obj == null)
            {
                return false;
            }
            return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(callSessionId, obj.callSessionId)
                && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(sendingPeerId, obj.sendingPeerId)
                && sdpMLineIndex == obj.sdpMLineIndex
                && string.Equals(sdpMid, obj.sdpMid)
                && string.Equals(iceCandidate, obj.iceCandidate);
        }

        public sealed override bool Equals(object obj)
        {
            ICECandidateSend other = obj as ICECandidateSend;
            if (other != null)
            {
                return Equals(other);
            }
            return false;
        }
    }
    /// <summary>
    /// Record of two Guids, triggeringPeerId and errorId. With no strings, its encoding is a fixed
    /// 32 bytes.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class RelayClientError : IEquatable<RelayClientError>, IStructuralEquatable, IComparable<RelayClientError>, IComparable, IStructuralComparable
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly Guid triggeringPeerId;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly Guid errorId;
        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public Guid TriggeringPeerId => triggeringPeerId;
        [CompilationMapping(SourceConstructFlags.Field, 1)]
        public Guid ErrorId => errorId;

        public RelayClientError(Guid triggeringPeerId, Guid errorId)
        {
            this.triggeringPeerId = triggeringPeerId;
            this.errorId = errorId;
        }

        public override string ToString()
        {
            return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<RelayClientError, string>>(
                new PrintfFormat<FSharpFunc<RelayClientError, string>, Unit, string, string, RelayClientError>("%+A")).Invoke(this);
        }

        /// <summary>
        /// Orders by triggeringPeerId, then errorId, and returns 1 for null so instances sort after
        /// null.
        /// </summary>
        public int CompareTo(RelayClientError obj)
        {
            if (obj == null)
            {
                return 1;
            }
            int result = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(LanguagePrimitives.GenericComparer, triggeringPeerId, obj.triggeringPeerId);
            if (result != 0)
            {
                return result;
            }
            return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(LanguagePrimitives.GenericComparer, errorId, obj.errorId);
        }

        public int CompareTo(object obj)
        {
            return CompareTo((RelayClientError)obj);
        }

        /// <summary>
        /// Same two-step order, with the caller's comparer applied to both Guids; a null argument
        /// returns 1.
        /// </summary>
        public int CompareTo(object obj, IComparer comp)
        {
            RelayClientError other = (RelayClientError)obj;
            if (other == null)
            {
                return 1;
            }
            int result = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, triggeringPeerId, other.triggeringPeerId);
            if (result != 0)
            {
                return result;
            }
            return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, errorId, other.errorId);
        }

        /// <summary>
        /// Hashes errorId first and triggeringPeerId last, using the same
        /// constant-plus-shifted-previous step as the other records.
        /// </summary>
        public int GetHashCode(IEqualityComparer comp)
        {
            int hash = 0;
            hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, errorId) + ((hash << 6) + (hash >> 2)));
            hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, triggeringPeerId) + ((hash << 6) + (hash >> 2)));
            return hash;
        }

        public sealed override int GetHashCode()
        {
            return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }

        public bool Equals(object obj, IEqualityComparer comp)
        {
            RelayClientError other = obj as RelayClientError;
            if (other == null)
            {
                return false;
            }
            return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, triggeringPeerId, other.triggeringPeerId)
                && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, errorId, other.errorId);
        }

        /// <summary>
        /// Concatenates triggeringPeerId then errorId, 16 bytes each, for a 32-byte message.
        /// </summary>
        public byte[] Serialize
        {
            get
            {
                byte[][] parts =
                {
                    triggeringPeerId.ToByteArray(),
                    errorId.ToByteArray()
                };
                return parts.SelectMany(part => part).ToArray();
            }
        }

        /// <summary>
        /// Takes bytes 0–15 as triggeringPeerId and bytes 16–31 as errorId; any input past byte 31
        /// is not read.
        /// </summary>
        public static RelayClientError Deserialize(byte[] x)
        {
            byte[] peerBytes = new byte[16];
            for (int i = 0; i < 16; i++)
            {
                peerBytes[i] = x[i];
            }
            Guid triggeringPeerId = new Guid(peerBytes);

            byte[] errorBytes = new byte[16];
            for (int i = 0; i < 16; i++)
            {
                errorBytes[i] = x[16 + i];
            }
            return new RelayClientError(triggeringPeerId, new Guid(errorBytes));
        }

        /// <summary>
        /// Equal only when both Guids match; null gives false.
        /// </summary>
        public bool Equals(RelayClientError obj)
        {
            if (obj == null)
            {
                return false;
            }
            return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(triggeringPeerId, obj.triggeringPeerId)
                && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(errorId, obj.errorId);
        }

        public sealed override bool Equals(object obj)
        {
            RelayClientError other = obj as RelayClientError;
            if (other != null)
            {
                return Equals(other);
            }
            return false;
        }
    }
}
