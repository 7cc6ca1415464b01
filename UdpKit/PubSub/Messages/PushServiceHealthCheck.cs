/*
 * Carries a health-check request that holds only the name of the channel a reply should go to. It
 * is an immutable record whose equality, hashing and ordering all depend on that one string. Its
 * wire form is just the UTF-8 bytes of the name, and Deserialize decodes the whole array back into
 * a new instance.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Text;
using Microsoft.FSharp.Core;

namespace UdpKit.PubSub.Messages
{
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class PushServiceHealthCheck : IEquatable<PushServiceHealthCheck>, IStructuralEquatable, IComparable<PushServiceHealthCheck>, IComparable, IStructuralComparable
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal string ChannelName;
        
        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public string ResponseChannel
        {
            get
            {
                return this.ChannelName;
            }
        }
        
        public PushServiceHealthCheck(string responseChannel)
        {
            this.ChannelName = responseChannel;
        }
        
        public override string ToString()
        {
            return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<PushServiceHealthCheck, string>>(new PrintfFormat<FSharpFunc<PushServiceHealthCheck, string>, Unit, string, string, PushServiceHealthCheck>("%+A")).Invoke(this);
        }
        
        public int CompareTo(PushServiceHealthCheck obj)
        {
            if (this != null)
            {
                if (obj != null)
                {
                    // Ordinal comparison orders by character code and is case-sensitive, and a
                    // null name sorts before any non-null name. A null argument makes this
                    // instance greater.
                    return string.CompareOrdinal(this.ChannelName, obj.ChannelName);
                }
                return 1;
            }
            if (obj != null)
            {
                return -1;
            }
            return 0;
        }
        
        public int CompareTo(object obj)
        {
            // An obj of another type throws InvalidCastException.
            return this.CompareTo((PushServiceHealthCheck)obj);
        }
        
        public int CompareTo(object obj, IComparer comp)
        {
            PushServiceHealthCheck other = (PushServiceHealthCheck)obj;
            if (this != null)
            {
                if (other != null)
                {
                    // comp is not consulted, so ordering is always ordinal on the name.
                    return string.CompareOrdinal(this.ChannelName, other.ChannelName);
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
                // Starting from 0, the shift terms vanish, so the result is the constant plus the
                // name's string hash, or the constant alone when the name is null.
                num = -1640531527 + ((this.ChannelName != null) ? this.ChannelName.GetHashCode() : 0) + (((num << 6) + (num >> 2)));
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
            PushServiceHealthCheck other = obj as PushServiceHealthCheck;
            // string.Equals compares ordinally and treats two null names as equal.
            return other != null && string.Equals(this.ChannelName, other.ChannelName);
        }
        
        public byte[] Serialize
        {
            get
            {
                // No length prefix or terminator is written, so the name fills the whole payload,
                // and a null name makes GetBytes throw ArgumentNullException.
                return Encoding.UTF8.GetBytes(this.ChannelName);
            }
        }
        
        public static PushServiceHealthCheck Deserialize(byte[] x)
        {
            // Every byte of x is decoded as the name, and an empty array gives an empty name.
            return new PushServiceHealthCheck(Encoding.UTF8.GetString(x));
        }
        
        public bool Equals(PushServiceHealthCheck obj)
        {
            return this == null ? obj == null : (obj != null && string.Equals(this.ChannelName, obj.ChannelName));
        }
        
        public sealed override bool Equals(object obj)
        {
            PushServiceHealthCheck other = obj as PushServiceHealthCheck;
            // Returns false for null or another type, and otherwise makes the same check as the
            // typed Equals.
            return other != null && this.Equals(other);
        }
    }
}
