using StackExchange.Redis;
using StackExchange.Redis.Extensions.Core;
using System;

namespace UdpKit.Redis
{
    /// <summary>
    /// Holds the database and serializer used for push-notification state.
    /// </summary>
    [Serializable]
    public class RedisPushStatePersistence
    {
        internal IDatabase storage;
        internal ISerializer serializer;

        /// <summary>
        /// The peer id is stored as its serialized string form, so lookups must serialize the same
        /// way to match.
        /// </summary>
        internal RedisValue callSessionValue(Guid remotePeerId)
        {
            return this.serializer.Serialize(remotePeerId.ToString());
        }

        /// <summary>
        /// Each call session key holds the set of callees already pushed for it.
        /// </summary>
        public bool HasNotificationBeenSent(Guid callSessionId, Guid remotePeerId) =>
            storage.SetContains(UdpKit.Master.DataAccess.KeyBuilder.CallSessionKey(callSessionId), callSessionValue(remotePeerId));

        /// <summary>
        /// True when this records the push; false when it was already recorded.
        /// </summary>
        public bool NotificationSent(Guid callSessionId, Guid remotePeerId) =>
            storage.SetAdd(UdpKit.Master.DataAccess.KeyBuilder.CallSessionKey(callSessionId), callSessionValue(remotePeerId));
    }
}
