/*
 * Defines four value-like message types for call signalling and host lifecycle: a received ICE
 * candidate with its SDP media line data, the end of a call session with a termination reason, and
 * a host update or host disconnect that carry only a host id. Each type stores its constructor
 * arguments in internal fields, exposes them through read-only properties, and builds equality,
 * hashing and ordering from those same fields. That lets instances act as dictionary keys, set
 * members or sort keys. The typed Equals and the parameterless GetHashCode use F# generic
 * equality, while the IStructural overloads take a comparer from the caller.
 */
using System;

namespace UdpKit.Master.Messages
{
    /// <summary>
    /// Two instances are equal only when all five fields match. The class is sealed and every
    /// Equals uses an as-cast, so an object of any other message type never equals it.
    /// </summary>
    [Serializable]
    public sealed class ICECandidateReceived :
        global::System.IEquatable<ICECandidateReceived>,
        global::System.Collections.IStructuralEquatable,
        global::System.IComparable<ICECandidateReceived>,
        global::System.IComparable,
        global::System.Collections.IStructuralComparable
    {
        /// <summary>
        /// Arguments are stored without checks: null strings are accepted, hash as 0 and are
        /// compared with string.Equals, so two null SDPMid values count as equal.
        /// </summary>
        public ICECandidateReceived(global::System.Guid callSessionId, global::System.Guid sendingPeerId, int sDPMLineIndex, string sDPMid, string iCECandidate)
        {
            this.sessionIdValue = callSessionId;
            this.sendingPeerValue = sendingPeerId;
            this.mLineIndexValue = sDPMLineIndex;
            this.sdpMidValue = sDPMid;
            this.candidateText = iCECandidate;
        }
        
        /// <summary>
        /// Equality, hashing and ordering read these fields directly, not through the properties,
        /// so the fields must stay unchanged while an instance is a key in a hashed or sorted
        /// collection.
        /// </summary>
        [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal global::System.Guid sessionIdValue;
    
        [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal global::System.Guid sendingPeerValue;
    
        [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal int mLineIndexValue;
    
        [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal string sdpMidValue;
    
        [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal string candidateText;
    
        public global::System.Guid CallSessionId
        {
            get
            {
                return this.sessionIdValue;
            }
        }
        
        public global::System.Guid SendingPeerId
        {
            get
            {
                return this.sendingPeerValue;
            }
        }
        
        public int SDPMLineIndex
        {
            get
            {
                return this.mLineIndexValue;
            }
        }
        
        public string SDPMid
        {
            get
            {
                return this.sdpMidValue;
            }
        }
        
        public string ICECandidate
        {
            get
            {
                return this.candidateText;
            }
        }
        
        /// <summary>
        /// Renders the instance with the F# %+A structured formatter, which is also how the other
        /// types in this file print.
        /// </summary>
        public override string ToString()
        {
            return global::Microsoft.FSharp.Core.ExtraTopLevelOperators.PrintFormatToString<global::Microsoft.FSharp.Core.FSharpFunc<ICECandidateReceived, string>>(new global::Microsoft.FSharp.Core.PrintfFormat<global::Microsoft.FSharp.Core.FSharpFunc<ICECandidateReceived, string>, global::Microsoft.FSharp.Core.Unit, string, string, ICECandidateReceived>("%+A")).Invoke(this);
        }
        
        /// <summary>
        /// Null sorts before any instance, so a null argument returns 1. For a non-null argument
        /// the field order comes entirely from ICECandidateReceivedComparer, called here with the
        /// default comparer.
        /// </summary>
        public int CompareTo(ICECandidateReceived obj)
        {
            if (obj != null)
            {
                return global::AgentWorkflows.ICECandidateReceivedComparer.CompareWithDefaultComparer(this, obj, null);
            }
            return 1;
        }
        
        /// <summary>
        /// The hard cast throws InvalidCastException for an object of another type. A null argument
        /// passes the cast and reaches the null branch, which returns 1.
        /// </summary>
        public int CompareTo(object obj)
        {
            return this.CompareTo((ICECandidateReceived)obj);
        }
        
        /// <summary>
        /// Works like the typed CompareTo but passes the supplied comparer through, so a structural
        /// comparison of an enclosing collection uses the same comparer all the way down.
        /// </summary>
        public int CompareTo(object obj, global::System.Collections.IComparer comp)
        {
            ICECandidateReceived other = (ICECandidateReceived)obj;
            if (other != null)
            {
                return global::AgentWorkflows.ICECandidateReceivedComparer.CompareWithComparer(comp, this, other, null);
            }
            return 1;
        }
        
        /// <summary>
        /// Folds the fields in reverse order, from candidateText back to sessionIdValue. Each step
        /// adds the field hash, the previous value shifted left by 6 and right by 2, and a fixed
        /// constant. Starting from 0, the first step gives -1640531527 plus the candidate string's
        /// hash. The strings use their own GetHashCode and ignore comp; only the Guids go through
        /// comp. Equal instances hash alike because the same five fields feed both Equals and this
        /// method.
        /// </summary>
        public int GetHashCode(global::System.Collections.IEqualityComparer comp)
        {
            int num = 0;
            string text = this.candidateText;
            num = -1640531527 + ((text != null ? text.GetHashCode() : 0) + ((num << 6) + (num >> 2)));
            text = this.sdpMidValue;
            num = -1640531527 + ((text != null ? text.GetHashCode() : 0) + ((num << 6) + (num >> 2)));
            // The index is added as its raw value, so at this step indexes 0 and 1 differ by
            // exactly 1 before later steps mix in the Guids.
            num = -1640531527 + (this.mLineIndexValue + ((num << 6) + (num >> 2)));
            num = -1640531527 + (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<global::System.Guid>(comp, this.sendingPeerValue) + ((num << 6) + (num >> 2)));
            num = -1640531527 + (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<global::System.Guid>(comp, this.sessionIdValue) + ((num << 6) + (num >> 2)));
            return num;
        }
        
        public sealed override int GetHashCode()
        {
            return this.GetHashCode(global::Microsoft.FSharp.Core.LanguagePrimitives.GenericEqualityComparer);
        }
        
        /// <summary>
        /// Checks session id, sending peer, line index, SDP mid and candidate text in that order
        /// and stops at the first mismatch. The Guids are compared through comp, but the strings
        /// are always compared ordinally with string.Equals, whatever comp is. A null obj or an
        /// object of another type gives false.
        /// </summary>
        public bool Equals(object obj, global::System.Collections.IEqualityComparer comp)
        {
            ICECandidateReceived other = obj as ICECandidateReceived;
            if (other != null)
            {
                if (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<global::System.Guid>(comp, this.sessionIdValue, other.sessionIdValue))
                {
                    if (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<global::System.Guid>(comp, this.sendingPeerValue, other.sendingPeerValue))
                    {
                        if (this.mLineIndexValue == other.mLineIndexValue)
                        {
                            if (string.Equals(this.sdpMidValue, other.sdpMidValue))
                            {
                                return string.Equals(this.candidateText, other.candidateText);
                            }
                            return false;
                        }
                        return false;
                    }
                    return false;
                }
                return false;
            }
            return false;
        }
        
        /// <summary>
        /// Uses the same field order as the comparer overload, but compares the Guids with F#
        /// equivalence-relation generic equality instead of a supplied comparer.
        /// </summary>
        public bool Equals(ICECandidateReceived obj)
        {
            if (obj != null)
            {
                if (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<global::System.Guid>(this.sessionIdValue, obj.sessionIdValue))
                {
                    if (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<global::System.Guid>(this.sendingPeerValue, obj.sendingPeerValue))
                    {
                        if (this.mLineIndexValue == obj.mLineIndexValue)
                        {
                            if (string.Equals(this.sdpMidValue, obj.sdpMidValue))
                            {
                                return string.Equals(this.candidateText, obj.candidateText);
                            }
                            return false;
                        }
                        return false;
                    }
                    return false;
                }
                return false;
            }
            return false;
        }
        
        /// <summary>
        /// Routes through the typed Equals so both paths agree. Null or another type fails the
        /// as-cast and returns false.
        /// </summary>
        public sealed override bool Equals(object obj)
        {
            ICECandidateReceived other = obj as ICECandidateReceived;
            if (other != null)
            {
                return this.Equals(other);
            }
            return false;
        }
    }

    /// <summary>
    /// Equality and ordering cover the session id, the remote peer id and the reason, so two
    /// endings of the same session with different reasons are distinct values.
    /// </summary>
    [global::System.Serializable]
    public sealed class EndSession :
        global::System.IEquatable<EndSession>,
        global::System.Collections.IStructuralEquatable,
        global::System.IComparable<EndSession>,
        global::System.IComparable,
        global::System.Collections.IStructuralComparable
    {
        /// <summary>
        /// Accepts any Guid, including Guid.Empty, and any CallSessionTermination value without
        /// validation.
        /// </summary>
        public EndSession(global::System.Guid callSessionId, global::System.Guid remotePeerId, CallSessionTermination reason)
        {
            this.callSessionKey = callSessionId;
            this.remotePeerKey = remotePeerId;
            this.terminationReason = reason;
        }
        
        [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal global::System.Guid callSessionKey;
    
        [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal global::System.Guid remotePeerKey;
    
        [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal CallSessionTermination terminationReason;
    
        public global::System.Guid CallSessionId
        {
            get
            {
                return this.callSessionKey;
            }
        }
        
        public global::System.Guid RemotePeerId
        {
            get
            {
                return this.remotePeerKey;
            }
        }
        
        public CallSessionTermination Reason
        {
            get
            {
                return this.terminationReason;
            }
        }
        
        public override string ToString()
        {
            return global::Microsoft.FSharp.Core.ExtraTopLevelOperators.PrintFormatToString<global::Microsoft.FSharp.Core.FSharpFunc<EndSession, string>>(new global::Microsoft.FSharp.Core.PrintfFormat<global::Microsoft.FSharp.Core.FSharpFunc<EndSession, string>, global::Microsoft.FSharp.Core.Unit, string, string, EndSession>("%+A")).Invoke(this);
        }
        
        /// <summary>
        /// Orders lexicographically: session id first, then remote peer, then reason. A non-zero
        /// Guid comparison is returned unchanged, so callers should test only its sign. For
        /// example, equal session ids and a smaller remote peer id give a negative result whatever
        /// the reasons are. A null argument returns 1, so null sorts first.
        /// </summary>
        public int CompareTo(EndSession obj)
        {
            if (obj != null)
            {
                int num = global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<global::System.Guid>(global::Microsoft.FSharp.Core.LanguagePrimitives.GenericComparer, this.callSessionKey, obj.callSessionKey);
                if (num < 0)
                {
                    return num;
                }
                if (num > 0)
                {
                    return num;
                }
                int num2 = global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<global::System.Guid>(global::Microsoft.FSharp.Core.LanguagePrimitives.GenericComparer, this.remotePeerKey, obj.remotePeerKey);
                if (num2 < 0)
                {
                    return num2;
                }
                if (num2 > 0)
                {
                    return num2;
                }
                // The < and > operators compare the enum by its underlying numeric value, and this
                // last step narrows the result to -1, 0 or 1.
                CallSessionTermination callSessionTermination = this.terminationReason;
                CallSessionTermination callSessionTermination2 = obj.terminationReason;
                if (callSessionTermination < callSessionTermination2)
                {
                    return -1;
                }
                return callSessionTermination > callSessionTermination2 ? 1 : 0;
            }
            return 1;
        }
        
        public int CompareTo(object obj)
        {
            return this.CompareTo((EndSession)obj);
        }
        
        /// <summary>
        /// Mirrors the typed CompareTo but compares the Guids through comp. The hard cast throws
        /// for a non-EndSession argument, while null returns 1.
        /// </summary>
        public int CompareTo(object obj, global::System.Collections.IComparer comp)
        {
            EndSession endSession = (EndSession)obj;
            if (endSession != null)
            {
                int num = global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<global::System.Guid>(comp, this.callSessionKey, endSession.callSessionKey);
                if (num < 0)
                {
                    return num;
                }
                if (num > 0)
                {
                    return num;
                }
                int num2 = global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<global::System.Guid>(comp, this.remotePeerKey, endSession.remotePeerKey);
                if (num2 < 0)
                {
                    return num2;
                }
                if (num2 > 0)
                {
                    return num2;
                }
                CallSessionTermination callSessionTermination = this.terminationReason;
                CallSessionTermination callSessionTermination2 = endSession.terminationReason;
                if (callSessionTermination < callSessionTermination2)
                {
                    return -1;
                }
                return callSessionTermination > callSessionTermination2 ? 1 : 0;
            }
            return 1;
        }
        
        /// <summary>
        /// Hashes the reason first, then the remote peer, then the session id, with the reason
        /// contributing its underlying integer. From num = 0, a reason with value 2 gives
        /// -1640531527 + 2 = -1640531525 before the Guids are mixed in.
        /// </summary>
        public int GetHashCode(global::System.Collections.IEqualityComparer comp)
        {
            int num = 0;
            num = -1640531527 + ((int)this.terminationReason + ((num << 6) + (num >> 2)));
            num = -1640531527 + (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<global::System.Guid>(comp, this.remotePeerKey) + ((num << 6) + (num >> 2)));
            num = -1640531527 + (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<global::System.Guid>(comp, this.callSessionKey) + ((num << 6) + (num >> 2)));
            return num;
        }
        
        public sealed override int GetHashCode()
        {
            return this.GetHashCode(global::Microsoft.FSharp.Core.LanguagePrimitives.GenericEqualityComparer);
        }
        
        /// <summary>
        /// Short-circuits in the same field order as the typed overload. The Guids go through comp
        /// and the reason uses enum ==; null or another type returns false.
        /// </summary>
        public bool Equals(object obj, global::System.Collections.IEqualityComparer comp)
        {
            EndSession endSession = obj as EndSession;
            if (endSession != null)
            {
                if (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<global::System.Guid>(comp, this.callSessionKey, endSession.callSessionKey))
                {
                    if (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<global::System.Guid>(comp, this.remotePeerKey, endSession.remotePeerKey))
                    {
                        return this.terminationReason == endSession.terminationReason;
                    }
                    return false;
                }
                return false;
            }
            return false;
        }
        
        public bool Equals(EndSession obj)
        {
            if (obj != null)
            {
                if (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<global::System.Guid>(this.callSessionKey, obj.callSessionKey))
                {
                    if (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<global::System.Guid>(this.remotePeerKey, obj.remotePeerKey))
                    {
                        return this.terminationReason == obj.terminationReason;
                    }
                    return false;
                }
                return false;
            }
            return false;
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
    /// Wraps a single host id, and equality, hashing and ordering depend on that Guid alone. A
    /// HostUpdate and a HostDisconnect with the same id are still unequal, because each Equals
    /// accepts only its own type.
    /// </summary>
    [System.Serializable]
    public sealed class HostUpdate :
        global::System.IEquatable<HostUpdate>,
        global::System.Collections.IStructuralEquatable,
        global::System.IComparable<HostUpdate>,
        global::System.IComparable,
        global::System.Collections.IStructuralComparable
    {
        public HostUpdate(global::System.Guid hostId)
        {
            this.hostKey = hostId;
        }
        
        [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal global::System.Guid hostKey;
    
        public global::System.Guid HostId
        {
            get
            {
                return this.hostKey;
            }
        }
        
        public override string ToString()
        {
            return global::Microsoft.FSharp.Core.ExtraTopLevelOperators.PrintFormatToString<global::Microsoft.FSharp.Core.FSharpFunc<HostUpdate, string>>(new global::Microsoft.FSharp.Core.PrintfFormat<global::Microsoft.FSharp.Core.FSharpFunc<HostUpdate, string>, global::Microsoft.FSharp.Core.Unit, string, string, HostUpdate>("%+A")).Invoke(this);
        }
        
        /// <summary>
        /// Ordering is just the Guid comparison under F#'s generic comparer. A null argument
        /// returns 1, so null sorts first.
        /// </summary>
        public int CompareTo(HostUpdate obj)
        {
            if (obj != null)
            {
                return global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<global::System.Guid>(global::Microsoft.FSharp.Core.LanguagePrimitives.GenericComparer, this.hostKey, obj.hostKey);
            }
            return 1;
        }
        
        public int CompareTo(object obj)
        {
            return this.CompareTo((HostUpdate)obj);
        }
        
        /// <summary>
        /// The hard cast throws InvalidCastException when obj is not a HostUpdate; null passes the
        /// cast and returns 1.
        /// </summary>
        public int CompareTo(object obj, global::System.Collections.IComparer comp)
        {
            HostUpdate hostUpdate = (HostUpdate)obj;
            if (hostUpdate != null)
            {
                return global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<global::System.Guid>(comp, this.hostKey, hostUpdate.hostKey);
            }
            return 1;
        }
        
        /// <summary>
        /// With a single field the fold runs once from 0, so the hash is -1640531527 plus the
        /// Guid's hash under comp.
        /// </summary>
        public int GetHashCode(global::System.Collections.IEqualityComparer comp)
        {
            int num = 0;
            num = -1640531527 + (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<global::System.Guid>(comp, this.hostKey) + ((num << 6) + (num >> 2)));
            return num;
        }
        
        public sealed override int GetHashCode()
        {
            return this.GetHashCode(global::Microsoft.FSharp.Core.LanguagePrimitives.GenericEqualityComparer);
        }
        
        /// <summary>
        /// comp decides Guid equality; a null obj or one of another type returns false.
        /// </summary>
        public bool Equals(object obj, global::System.Collections.IEqualityComparer comp)
        {
            HostUpdate hostUpdate = obj as HostUpdate;
            if (hostUpdate != null)
            {
                return global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<global::System.Guid>(comp, this.hostKey, hostUpdate.hostKey);
            }
            return false;
        }
        
        public bool Equals(HostUpdate obj)
        {
            if (obj != null)
            {
                return global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<global::System.Guid>(this.hostKey, obj.hostKey);
            }
            return false;
        }
        
        public sealed override bool Equals(object obj)
        {
            HostUpdate hostUpdate = obj as HostUpdate;
            if (hostUpdate != null)
            {
                return this.Equals(hostUpdate);
            }
            return false;
        }
    }

    /// <summary>
    /// Has the same shape as HostUpdate: the single host id is the whole identity for equality,
    /// hashing and ordering, and only the separate type tells the two apart.
    /// </summary>
    [global::System.Serializable]
    public sealed class HostDisconnect :
        global::System.IEquatable<HostDisconnect>,
        global::System.Collections.IStructuralEquatable,
        global::System.IComparable<HostDisconnect>,
        global::System.IComparable,
        global::System.Collections.IStructuralComparable
    {
        public HostDisconnect(global::System.Guid hostId)
        {
            this.hostKey = hostId;
        }
        
        [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal global::System.Guid hostKey;
    
        public global::System.Guid HostId
        {
            get
            {
                return this.hostKey;
            }
        }
        
        public override string ToString()
        {
            return global::Microsoft.FSharp.Core.ExtraTopLevelOperators.PrintFormatToString<global::Microsoft.FSharp.Core.FSharpFunc<HostDisconnect, string>>(new global::Microsoft.FSharp.Core.PrintfFormat<global::Microsoft.FSharp.Core.FSharpFunc<HostDisconnect, string>, global::Microsoft.FSharp.Core.Unit, string, string, HostDisconnect>("%+A")).Invoke(this);
        }
        
        public int CompareTo(HostDisconnect obj)
        {
            if (obj != null)
            {
                return global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<global::System.Guid>(global::Microsoft.FSharp.Core.LanguagePrimitives.GenericComparer, this.hostKey, obj.hostKey);
            }
            return 1;
        }
        
        public int CompareTo(object obj)
        {
            return this.CompareTo((HostDisconnect)obj);
        }
        
        /// <summary>
        /// The hard cast throws for any object that is not a HostDisconnect, including a HostUpdate
        /// with the same id.
        /// </summary>
        public int CompareTo(object obj, global::System.Collections.IComparer comp)
        {
            HostDisconnect hostDisconnect = (HostDisconnect)obj;
            if (hostDisconnect != null)
            {
                return global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<global::System.Guid>(comp, this.hostKey, hostDisconnect.hostKey);
            }
            return 1;
        }
        
        /// <summary>
        /// Runs the same single-step fold as HostUpdate, so a HostUpdate and a HostDisconnect with
        /// one id hash alike even though Equals keeps them apart.
        /// </summary>
        public int GetHashCode(global::System.Collections.IEqualityComparer comp)
        {
            int num = 0;
            num = -1640531527 + (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<global::System.Guid>(comp, this.hostKey) + ((num << 6) + (num >> 2)));
            return num;
        }
        
        public sealed override int GetHashCode()
        {
            return this.GetHashCode(global::Microsoft.FSharp.Core.LanguagePrimitives.GenericEqualityComparer);
        }
        
        public bool Equals(object obj, global::System.Collections.IEqualityComparer comp)
        {
            HostDisconnect hostDisconnect = obj as HostDisconnect;
            if (hostDisconnect != null)
            {
                return global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<global::System.Guid>(comp, this.hostKey, hostDisconnect.hostKey);
            }
            return false;
        }
        
        public bool Equals(HostDisconnect obj)
        {
            if (obj != null)
            {
                return global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<global::System.Guid>(this.hostKey, obj.hostKey);
            }
            return false;
        }
        
        public sealed override bool Equals(object obj)
        {
            HostDisconnect hostDisconnect = obj as HostDisconnect;
            if (hostDisconnect != null)
            {
                return this.Equals(hostDisconnect);
            }
            return false;
        }
    } 
}
