/*
 * Holds the push settings: an enabled flag, a channel name and a RedisPushStatePersistence lookup
 * store, each exposed through a read-only property. Equality and hashing cover all three fields,
 * with the store compared by F# generic equality. No ordering is defined, so a context can serve
 * as a hash key but not as a sort key.
 */
using System;
using System.Collections;
using Microsoft.FSharp.Core;
using UdpKit.Redis;

namespace UdpKit.Master
{
    [Serializable]
    public sealed class PushContext : IEquatable<PushContext>, IStructuralEquatable
    {
        /// <summary>
        /// Equality and hashing read these fields directly, so they must not change while a context
        /// is a key.
        /// </summary>
        internal bool enabledFlag;
        internal RedisPushStatePersistence pushLookupStore;
        internal string channelName;

        public bool Enabled { get { return enabledFlag; } }
        public string Channel { get { return channelName; } }
        public RedisPushStatePersistence PushLookup { get { return pushLookupStore; } }

        public PushContext(bool enabled, RedisPushStatePersistence pushLookup, string channel)
        {
            enabledFlag = enabled;
            pushLookupStore = pushLookup;
            channelName = channel;
        }

        public override string ToString()
        {
            return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<PushContext, string>>(new PrintfFormat<FSharpFunc<PushContext, string>, Unit, string, string, PushContext>("%+A")).Invoke(this);
        }

        /// <summary>
        /// Folds channel, then store, then flag, so reordering these steps changes every hash. A
        /// null channel contributes 0, and the flag adds 1 or 0 in the last step.
        /// </summary>
        public int GetHashCode(IEqualityComparer comp)
        {
            int num = 0;
            string text = channelName;
            num = -1640531527 + ((text != null ? text.GetHashCode() : 0) + ((num << 6) + (num >> 2)));
            num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<RedisPushStatePersistence>(comp, pushLookupStore) + ((num << 6) + (num >> 2)));
            num = -1640531527 + ((enabledFlag ? 1 : 0) + ((num << 6) + (num >> 2)));
            return num;
        }

        public sealed override int GetHashCode()
        {
            return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }

        /// <summary>
        /// Checks the flag, then the store through comp, then the channel with ordinal
        /// string.Equals. Any mismatch, a null obj or an object of another type returns false.
        /// </summary>
        public bool Equals(object obj, IEqualityComparer comp)
        {
            PushContext other = obj as PushContext;
            if (other != null)
            {
                if (enabledFlag == other.enabledFlag)
                {
                    if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<RedisPushStatePersistence>(comp, pushLookupStore, other.pushLookupStore))
                    {
                        return string.Equals(channelName, other.channelName);
                    }
                    return false;
                }
                return false;
            }
            return false;
        }

        public bool Equals(PushContext obj)
        {
            if (obj != null)
            {
                if (enabledFlag == obj.enabledFlag)
                {
                    if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<RedisPushStatePersistence>(pushLookupStore, obj.pushLookupStore))
                    {
                        return string.Equals(channelName, obj.channelName);
                    }
                    return false;
                }
                return false;
            }
            return false;
        }

        public sealed override bool Equals(object obj)
        {
            PushContext other = obj as PushContext;
            if (other != null)
            {
                return Equals(other);
            }
            return false;
        }
    }
}
