/*
 * Holds one boolean health-check outcome as a record with value equality, hashing, ordering and a
 * one-byte wire form. Serialize writes the flag with BitConverter and Deserialize reads it back
 * from byte 0, so the two must change together. The typed CompareTo and Equals hold the flag
 * logic, while the object overloads cast or test the type first and then compare the same flag.
 * The IComparer and IEqualityComparer arguments are never consulted, so every overload orders and
 * equates by the flag alone.
 */
using System;
using System.Collections;
using System.Diagnostics;
using Microsoft.FSharp.Core;

namespace UdpKit.PubSub.Messages
{
    /// <summary>
    /// Success result of a health check, holding one flag. Values compare with false ordered before
    /// true.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class PushServiceHealthCheckResult : IEquatable<PushServiceHealthCheckResult>, IStructuralEquatable, IComparable<PushServiceHealthCheckResult>, IComparable, IStructuralComparable
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal bool SuccessFlag;
        
        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public bool IsSuccess
        {
            get
            {
                return this.SuccessFlag;
            }
        }
        
        public PushServiceHealthCheckResult(bool isSuccess)
        {
            this.SuccessFlag = isSuccess;
        }
        
        public override string ToString()
        {
            // Formats through F# printf with the %+A pattern, which prints the record with its
            // field name and value.
            return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<PushServiceHealthCheckResult, string>>(new PrintfFormat<FSharpFunc<PushServiceHealthCheckResult, string>, Unit, string, string, PushServiceHealthCheckResult>("%+A")).Invoke(this);
        }
        
        public int CompareTo(PushServiceHealthCheckResult obj)
        {
            if (this != null)
            {
                if (obj != null)
                {
                    bool thisSuccess = this.SuccessFlag;
                    bool otherSuccess = obj.SuccessFlag;
                    // Maps the flags to 0 and 1 so that the comparison gives -1, 0 or 1 with false
                    // less than true.
                    if ((thisSuccess ? 1 : 0) < (otherSuccess ? 1 : 0))
                    {
                        return -1;
                    }
                    return (thisSuccess ? 1 : 0) > (otherSuccess ? 1 : 0) ? 1 : 0;
                }
                // A non-null instance sorts after a null one.
                return 1;
            }
            // Reached only when this is null: null sorts before an instance and two nulls are
            // equal.
            if (obj != null)
            {
                return -1;
            }
            return 0;
        }
        
        public int CompareTo(object obj)
        {
            // The cast throws for any other type; a null obj passes through and yields 1 from the
            // typed overload.
            return this.CompareTo((PushServiceHealthCheckResult)obj);
        }
        
        public int CompareTo(object obj, IComparer comp)
        {
            // comp is ignored, so this gives exactly the same result as the typed CompareTo, for
            // example false against true returns -1.
            PushServiceHealthCheckResult other = (PushServiceHealthCheckResult)obj;
            if (this != null)
            {
                if (other != null)
                {
                    bool thisSuccess = this.SuccessFlag;
                    bool otherSuccess = other.SuccessFlag;
                    if ((thisSuccess ? 1 : 0) < (otherSuccess ? 1 : 0))
                    {
                        return -1;
                    }
                    // Reached when thisSuccess is not less than otherSuccess: true against false
                    // gives 1, equal flags give 0.
                    return (thisSuccess ? 1 : 0) > (otherSuccess ? 1 : 0) ? 1 : 0;
                }
                return 1;
            }
            if (other != null)
            {
                return -1;
            }
            return 0;
        }
        
        public int GetHashCode(IEqualityComparer comp)
        {
            if (this != null)
            {
                int num = 0;
                // The only possible values are -1640531527 for false and -1640531526 for true.
                num = -1640531527 + ((this.SuccessFlag ? 1 : 0) + (((num << 6) + (num >> 2))));
                return num;
            }
            return 0;
        }
        
        public sealed override int GetHashCode()
        {
            // Forwards to the comparer overload, which ignores the comparer, so equal flags always
            // give equal hashes here.
            return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }
        
        public bool Equals(object obj, IEqualityComparer comp)
        {
            if (this == null)
            {
                return obj == null;
            }
            // The as cast yields null for a foreign type, making the result false instead of
            // throwing.
            PushServiceHealthCheckResult other = obj as PushServiceHealthCheckResult;
            return other != null && this.SuccessFlag == other.SuccessFlag;
        }
        
        public byte[] Serialize
        {
            get
            {
                // BitConverter writes a bool as exactly one byte, 1 for true and 0 for false.
                return BitConverter.GetBytes(this.SuccessFlag);
            }
        }
        
        public static PushServiceHealthCheckResult Deserialize(byte[] x)
        {
            // Only byte 0 is read, and any non-zero value reads as true. An empty array throws.
            return new PushServiceHealthCheckResult(BitConverter.ToBoolean(x, 0));
        }
        
        public bool Equals(PushServiceHealthCheckResult obj)
        {
            // A non-null instance never equals null, and two instances are equal exactly when
            // their flags match.
            return this == null ? obj == null : (obj != null && this.SuccessFlag == obj.SuccessFlag);
        }
        
        /// <summary>
        /// Returns false for null or a foreign type, so only a result with the same flag is equal.
        /// </summary>
        public sealed override bool Equals(object obj)
        {
            PushServiceHealthCheckResult other = obj as PushServiceHealthCheckResult;
            return other != null && this.Equals(other);
        }
    }
}
