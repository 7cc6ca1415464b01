/*
 * Holds two Guids and a session description string as one value, filled once by the constructor
 * and read through getter-only properties over internal fields. Ordering is worked out in place:
 * first the session Guid, then the peer Guid, then the string by ordinal comparison, each step
 * deciding only when the earlier ones tie. Equality and hashing use the same three fields, so two
 * instances built from equal values compare equal, hash alike and compare as 0.
 */
using Microsoft.FSharp.Core;
using System;
using System.Collections;
using System.Diagnostics;

namespace UdpKit.Master.Messages
{
    /// <summary>
    /// Indicates that the currently deployed callee has accepted the wish to connect to the supplied peer.
    /// Also transmits the callees endpoint used by the native library to find eachother.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class ReceivedCalleeConnectionAccept : IEquatable<ReceivedCalleeConnectionAccept>, IStructuralEquatable, IComparable<ReceivedCalleeConnectionAccept>, IComparable, IStructuralComparable
    {
        /// <summary>
        /// Internal and not readonly, so code in the same assembly can overwrite it after
        /// construction; it is the first key in CompareTo and Equals and the last value folded into
        /// GetHashCode.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal Guid SessionGuid;
        /// <summary>
        /// The session with which this session description is associated with.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public Guid CallSessionId { get { return SessionGuid; } }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal Guid PeerGuid;
        /// <summary>
        /// The peer to which the sdp should go.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.Field, 1)]
        public Guid PeerId { get { return PeerGuid; } }

        /// <summary>
        /// May be null, since the constructor does not check it; CompareTo then sorts a null SDP
        /// before any non-null one, and Equals treats two nulls as equal.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal string SdpText;
        /// <summary>
        /// The WebRTC's session description protocol.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.Field, 2)]
        public string SDP { get { return SdpText; } }

        /// <summary>
        /// Stores the three arguments as given, with no validation.
        /// </summary>
        public ReceivedCalleeConnectionAccept(Guid callSessionId, Guid peerId, string sDP)
        {
            this.SessionGuid = callSessionId;
            this.PeerGuid = peerId;
            this.SdpText = sDP;
        }
        public override string ToString()
        {
            return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<ReceivedCalleeConnectionAccept, string>>(new PrintfFormat<FSharpFunc<ReceivedCalleeConnectionAccept, string>, Unit, string, string, ReceivedCalleeConnectionAccept>("%+A")).Invoke(this);
        }

        /// <summary>
        /// A null argument sorts after this instance and returns 1. Otherwise the session Guids
        /// decide; only when they are equal do the peer Guids decide, and only when both tie does
        /// the SDP text. For example, two values with equal Guids and SDP texts "a" and "b" return
        /// a negative number from string.CompareOrdinal.
        /// </summary>
        public int CompareTo(ReceivedCalleeConnectionAccept obj)
        {
            if (this == null)
            {
                if (obj == null)
                {
                    return 0;
                }
                else
                {
                    return -1;
                }
            }
            else
            {
                if (obj == null)
                {
                    return 1;
                }
                else
                {
                    // Guids are compared through F#'s GenericComparer; any nonzero result is
                    // returned as is, so callers should test its sign rather than compare it to -1
                    // or 1.
                    int num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<Guid>(LanguagePrimitives.GenericComparer, SessionGuid, obj.SessionGuid);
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
                        else
                        {
                            int num2 =
                                LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<Guid>(
                                    LanguagePrimitives.GenericComparer, PeerGuid, obj.PeerGuid);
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
                                else
                                {
                                    // Ordinal comparison works on UTF-16 code units and ignores
                                    // culture; a null SdpText sorts before any non-null one, and
                                    // two nulls give 0.
                                    return string.CompareOrdinal(SdpText, obj.SdpText);
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Casts without a type check: an argument of another type throws InvalidCastException, and
        /// null reaches the typed overload, which returns 1.
        /// </summary>
        public int CompareTo(object obj)
        {
            return CompareTo((ReceivedCalleeConnectionAccept)obj);
        }
        /// <summary>
        /// Same order of keys as the typed CompareTo, but the Guids go through the supplied comp;
        /// the SDP text is still compared ordinally whatever comp is.
        /// </summary>
        public int CompareTo(object obj, IComparer comp)
        {
            ReceivedCalleeConnectionAccept other = (ReceivedCalleeConnectionAccept)obj;
            if (this == null)
            {
                if (other == null)
                {
                    return 0;
                }
                else
                {
                    return -1;
                }
            }
            else
            {
                if (other == null)
                {
                    return 1;
                }
                else
                {
                    int num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<Guid>(comp, SessionGuid, other.SessionGuid);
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
                        else
                        {
                            int num2 = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<Guid>(comp, PeerGuid, other.PeerGuid);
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
                                else
                                {
                                    return string.CompareOrdinal(SdpText, other.SdpText);
                                }
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Folds the fields into an int starting from 0, in reverse declaration order: SDP text,
        /// peer Guid, then session Guid. Each step sets num to -1640531527 plus the field hash plus
        /// (num &lt;&lt; 6) plus (num &gt;&gt; 2). With a null SDP the first step gives -1640531527
        /// + 0 = -1640531527, which is then shifted into the peer Guid step. Sums wrap on overflow
        /// in the default unchecked context.
        /// </summary>
        public int GetHashCode(IEqualityComparer comp)
        {
            if (this == null)
            {
                return 0;
            }
            else
            {
                int num = 0;
                // The string's own hash is used regardless of comp, matching the ordinal
                // string.Equals in Equals; null adds 0.
                num = -1640531527 + ((SdpText != null ? SdpText.GetHashCode() : 0) + ((num << 6) + (num >> 2)));
                num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Guid>(comp, PeerGuid) + ((num << 6) + (num >> 2)));
                num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Guid>(comp, SessionGuid) + ((num << 6) + (num >> 2)));
                return num;
            }
        }
        public sealed override int GetHashCode()
        {
            return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }
        /// <summary>
        /// Checks the session Guid, then the peer Guid through comp, then the SDP text with ordinal
        /// string.Equals, returning false at the first mismatch; a null obj or one of another type
        /// gives false.
        /// </summary>
        public bool Equals(object obj, IEqualityComparer comp)
        {
            if (this == null)
            {
                return obj == null;
            }
            else
            {
                ReceivedCalleeConnectionAccept objTyped = obj as ReceivedCalleeConnectionAccept;
                if (objTyped != null)
                {
                    if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<Guid>(comp, SessionGuid, objTyped.SessionGuid))
                    {
                        if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<Guid>(comp, PeerGuid, objTyped.PeerGuid))
                        {
                            return string.Equals(SdpText, objTyped.SdpText);
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
        }
        /// <summary>
        /// Same order and early exit as the comparer overload, using F# equality on the Guids
        /// instead of an outside comparer.
        /// </summary>
        public bool Equals(ReceivedCalleeConnectionAccept obj)
        {
            if (this == null)
            {
                return obj == null;
            }
            else
            {
                if (obj != null)
                {
                    if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Guid>(SessionGuid, obj.SessionGuid))
                    {
                        if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Guid>(PeerGuid, obj.PeerGuid))
                        {
                            return string.Equals(SdpText, obj.SdpText);
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
        }
        /// <summary>
        /// A null obj or one of another type returns false without reaching the typed Equals.
        /// </summary>
        public sealed override bool Equals(object obj)
        {
            ReceivedCalleeConnectionAccept objTyped = obj as ReceivedCalleeConnectionAccept;
            if (objTyped != null)
            {
                return Equals(objTyped);
            }
            else
            {
                return false;
            }
        }
    }
}
