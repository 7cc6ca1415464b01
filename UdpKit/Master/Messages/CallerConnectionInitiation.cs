/*
 * Bundles two Guids, a session description string, a token byte array and a version string into
 * one value that the constructor fills once and getter-only properties read back from internal
 * fields. Equality and hashing walk all five fields. Strings are compared ordinally, and the Guids
 * and token array go through F# generic equality, so separately built instances with the same
 * contents are equal. Ordering is not worked out here: after null arguments are handled it is
 * passed to AgentWorkflows.CallerConnectionInitiationComparer, with either the default comparer or
 * a supplied one.
 */
using Microsoft.FSharp.Core;
using System;
using System.Collections;
using System.Diagnostics;

namespace UdpKit.Master.Messages
{
    /// <summary>
    /// Indicates to the master server that a caller has created is connected and now requests a callee to be
    /// informed about this new endpoint.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class CallerConnectionInitiation : IEquatable<CallerConnectionInitiation>, IStructuralEquatable, IComparable<CallerConnectionInitiation>, IComparable, IStructuralComparable
    {
        /// <summary>
        /// Internal and not readonly, so code in the same assembly can still overwrite it after
        /// construction even though CallSessionId has no setter; Equals checks it first and
        /// GetHashCode folds it in last.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal Guid SessionGuid;
        /// <summary>
        /// Identifies in which call session this connection initiation occurred.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public Guid CallSessionId { get { return SessionGuid; } }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal Guid PeerGuid;
        /// <summary>
        /// Identifies the connection initiating peer.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.Field, 1)]
        public Guid CallerPeerId { get { return PeerGuid; } }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal string SdpText;
        /// <summary>
        /// The WebRTC's session description protocol.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.Field, 2)]
        public string SDP { get { return SdpText; } }

        /// <summary>
        /// Keeps the array reference passed to the constructor without copying it, so a later
        /// change to those bytes through any other reference also changes what ProtocolToken
        /// returns and the results of Equals and GetHashCode.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal byte[] TokenBytes;
        /// <summary>
        /// A byte array containing a secure protocol token used by the native library.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.Field, 3)]
        public byte[] ProtocolToken { get { return TokenBytes; } }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal string VersionText;
        /// <summary>
        /// A console application version string is used to compare peers against each other.
        /// As an example two peers will never be connected if one uses 1.0.0 and the other uses 2.0.0
        /// </summary>
        [CompilationMapping(SourceConstructFlags.Field, 4)]
        public string ApplicationVersion { get { return VersionText; } }

        /// <summary>
        /// Takes every argument as given with no checks, so null strings or a null token are
        /// stored; equality treats two null strings as equal and the hash counts a null string as
        /// 0.
        /// </summary>
        public CallerConnectionInitiation(Guid callSessionId, Guid callerPeerId, string sDP, byte[] protocolToken, string applicationVersion)
        {
            this.SessionGuid = callSessionId;
            this.PeerGuid = callerPeerId;
            this.SdpText = sDP;
            this.TokenBytes = protocolToken;
            this.VersionText = applicationVersion;
        }
        /// <summary>
        /// Builds a %+A format on each call and applies it to this instance, giving F#'s structured
        /// text for the record and its fields.
        /// </summary>
        public override string ToString()
        {
            return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<CallerConnectionInitiation, string>>(new PrintfFormat<FSharpFunc<CallerConnectionInitiation, string>, Unit, string, string, CallerConnectionInitiation>("%+A")).Invoke(this);
        }

        /// <summary>
        /// A null instance orders before any non-null one; field-by-field ordering is delegated to
        /// AgentWorkflows.
        /// </summary>
        public int CompareTo(CallerConnectionInitiation obj)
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
                    return AgentWorkflows.CallerConnectionInitiationComparer.CompareWithDefaultComparer(this, obj, null);
                }
            }
        }
        /// <summary>
        /// The cast has no type check: an argument of another type throws InvalidCastException,
        /// while null passes the cast and the typed overload then returns 1.
        /// </summary>
        public int CompareTo(object obj)
        {
            return CompareTo((CallerConnectionInitiation)obj);
        }
        /// <summary>
        /// Same null handling as the typed overload, but comp is forwarded to AgentWorkflows for
        /// the field comparison instead of the default comparer; an argument of another type throws
        /// InvalidCastException at the cast.
        /// </summary>
        public int CompareTo(object obj, IComparer comp)
        {
            CallerConnectionInitiation other = (CallerConnectionInitiation)obj;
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
                    return AgentWorkflows.CallerConnectionInitiationComparer.CompareWithComparer(comp, this, other, null);
                }
            }
        }


        /// <summary>
        /// Folds the fields into one int starting from 0, last declared field first: each step sets
        /// num to -1640531527 plus the field's hash plus (num &lt;&lt; 6) plus (num &gt;&gt; 2). If
        /// the version string hashed to 10, the first step gives -1640531527 + 10 = -1640531517,
        /// which the next step shifts and adds to the token hash. In the default unchecked context
        /// the sums wrap on overflow.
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
                // A null version adds 0, and the string's own hash is used regardless of comp,
                // which fits the ordinal string.Equals used for this field in Equals.
                num = -1640531527 + ((VersionText != null ? VersionText.GetHashCode() : 0) + ((num << 6) + (num >> 2)));
                num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<byte[]>(comp, TokenBytes) + ((num << 6) + (num >> 2)));
                num = -1640531527 + ((SdpText != null ? SdpText.GetHashCode() : 0) + ((num << 6) + (num >> 2)));
                num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Guid>(comp, PeerGuid) + ((num << 6) + (num >> 2)));
                num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Guid>(comp, SessionGuid) + ((num << 6) + (num >> 2)));
                return num;
            }
        }
        /// <summary>
        /// Passes F#'s GenericEqualityComparer, so the result equals what the IStructuralEquatable
        /// overload gives with that comparer.
        /// </summary>
        public sealed override int GetHashCode()
        {
            return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }
        /// <summary>
        /// Checks fields in declaration order and returns false at the first mismatch. The Guids
        /// and token array go through comp, while both strings use ordinal string.Equals, where two
        /// nulls are equal and null never equals a non-null string. A null obj or one of another
        /// type gives false.
        /// </summary>
        public bool Equals(object obj, IEqualityComparer comp)
        {
            if (this == null)
            {
                return obj == null;
            }
            else
            {
                CallerConnectionInitiation objTyped = obj as CallerConnectionInitiation;
                if (objTyped != null)
                {
                    if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<Guid>(comp, SessionGuid, objTyped.SessionGuid))
                    {
                        if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<Guid>(comp, PeerGuid, objTyped.PeerGuid))
                        {
                            if (string.Equals(SdpText, objTyped.SdpText))
                            {
                                if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<byte[]>(comp, TokenBytes, objTyped.TokenBytes))
                                {
                                    return string.Equals(VersionText, objTyped.VersionText);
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
        /// Same order and early exit as the comparer overload, but with F# equality and no outside
        /// comparer; two token arrays match when their lengths and bytes match even if they are
        /// different array objects.
        /// </summary>
        public bool Equals(CallerConnectionInitiation obj)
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
                            if (string.Equals(SdpText, obj.SdpText))
                            {
                                if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<byte[]>(TokenBytes, obj.TokenBytes))
                                {
                                    return string.Equals(VersionText, obj.VersionText);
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
        /// A null obj or one of another type returns false here before any field is looked at.
        /// </summary>
        public sealed override bool Equals(object obj)
        {
            CallerConnectionInitiation objTyped = obj as CallerConnectionInitiation;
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
