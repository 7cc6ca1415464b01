/*
 * Pairs two Guids into one value, filled once by the constructor and read through getter-only
 * properties over internal fields. CompareTo orders by the triggering-peer Guid and falls back to
 * the error Guid only on a tie. Equals checks the same two fields in that order, and GetHashCode
 * folds them in reverse. Two instances built from equal Guids are equal, hash alike and compare as
 * 0.
 */
using Microsoft.FSharp.Core;
using System;
using System.Collections;
using System.Diagnostics;

namespace UdpKit.Master.Messages
{
    /// <summary>
    /// Holds no strings or arrays, so its equality, hash and order depend only on the two Guid
    /// values.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class ReceivedErrorTrigger : IEquatable<ReceivedErrorTrigger>, IStructuralEquatable, IComparable<ReceivedErrorTrigger>, IComparable, IStructuralComparable
    {
        /// <summary>
        /// Internal and not readonly, so code in the same assembly can overwrite it after
        /// construction; it is the primary key for CompareTo and Equals and the second value folded
        /// into GetHashCode.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal Guid TriggerGuid;
        /// <summary>
        /// The id of the peer that triggered the error.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public Guid TriggeringPeerId { get { return TriggerGuid; } }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal Guid ErrorGuid;
        /// <summary>
        /// The ErrorId that was triggered.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.Field, 1)]
        public Guid ErrorId { get { return ErrorGuid; } }

        /// <summary>
        /// Stores both Guids as given, with no check of either value.
        /// </summary>
        public ReceivedErrorTrigger(Guid triggeringPeerId, Guid errorId)
        {
            this.TriggerGuid = triggeringPeerId;
            this.ErrorGuid = errorId;
        }
        public override string ToString()
        {
            return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<ReceivedErrorTrigger, string>>(new PrintfFormat<FSharpFunc<ReceivedErrorTrigger, string>, Unit, string, string, ReceivedErrorTrigger>("%+A")).Invoke(this);
        }

        /// <summary>
        /// A null argument sorts after this instance and returns 1. Otherwise TriggerGuid decides,
        /// and ErrorGuid is consulted only when the triggering Guids are equal. Both go through
        /// F#'s GenericComparer, whose nonzero results are returned as is, so only their sign
        /// carries meaning.
        /// </summary>
        public int CompareTo(ReceivedErrorTrigger obj)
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
                    int num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<Guid>(LanguagePrimitives.GenericComparer, TriggerGuid, obj.TriggerGuid);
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
                            return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<Guid>(LanguagePrimitives.GenericComparer, ErrorGuid, obj.ErrorGuid);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// An argument of another type throws InvalidCastException at the cast; null passes through
        /// and yields 1 from the typed overload.
        /// </summary>
        public int CompareTo(object obj)
        {
            return CompareTo((ReceivedErrorTrigger)obj);
        }
        /// <summary>
        /// Same key order as the typed overload, but both Guids are compared through the supplied
        /// comp instead of the default comparer.
        /// </summary>
        public int CompareTo(object obj, IComparer comp)
        {
            ReceivedErrorTrigger other = (ReceivedErrorTrigger)obj;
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
                    int num = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<Guid>(comp, TriggerGuid, other.TriggerGuid);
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
                            return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<Guid>(comp, ErrorGuid, other.ErrorGuid);
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Starts at 0 and folds ErrorGuid first, then TriggerGuid, each step setting num to
        /// -1640531527 plus the Guid's hash through comp plus (num &lt;&lt; 6) plus (num &gt;&gt;
        /// 2). If ErrorGuid hashed to 4, the first step gives -1640531523. The second step adds
        /// -1640531527, TriggerGuid's hash, -1640531523 &lt;&lt; 6 and -1640531523 &gt;&gt; 2,
        /// wrapping on overflow in the default unchecked context.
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
                num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Guid>(comp, ErrorGuid) + ((num << 6) + (num >> 2)));
                num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Guid>(comp, TriggerGuid) + ((num << 6) + (num >> 2)));
                return num;
            }
        }
        public sealed override int GetHashCode()
        {
            return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }
        /// <summary>
        /// Returns false for a null obj or one of another type; otherwise checks TriggerGuid and
        /// then ErrorGuid through comp, stopping at the first mismatch.
        /// </summary>
        public bool Equals(object obj, IEqualityComparer comp)
        {
            if (this == null)
            {
                return obj == null;
            }
            else
            {
                ReceivedErrorTrigger objTyped = obj as ReceivedErrorTrigger;
                if (objTyped != null)
                {
                    if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<Guid>(comp, TriggerGuid, objTyped.TriggerGuid))
                    {
                        return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<Guid>(comp, ErrorGuid, objTyped.ErrorGuid);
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
        /// Same two checks in the same order, using F# equality without an outside comparer.
        /// </summary>
        public bool Equals(ReceivedErrorTrigger obj)
        {
            if (this == null)
            {
                return obj == null;
            }
            else
            {
                if (obj != null)
                {
                    if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Guid>(TriggerGuid, obj.TriggerGuid))
                    {
                        return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Guid>(ErrorGuid, obj.ErrorGuid);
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
        /// A null obj or one of another type gives false without any field being read.
        /// </summary>
        public sealed override bool Equals(object obj)
        {
            ReceivedErrorTrigger objTyped = obj as ReceivedErrorTrigger;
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
