using System;
using StackExchange.Redis.Extensions.Core;
using UdpKit.PubSub;

namespace UdpKit.Redis
{
    [Serializable]
    public class ClientConnection : IDisposable
    {
        internal ICacheClient redisClient;
        internal RedisHostPersistence hostPersistence;
        internal RedisPushStatePersistence pushPersistence;
        internal RedisEventQueue<EventQueueMessage> eventQueue;

        public RedisHostPersistence HostPersistence => hostPersistence;

        public RedisPushStatePersistence PushPersistence => pushPersistence;

        public RedisEventQueue<EventQueueMessage> EventQueue => eventQueue;

        /// <summary>
        /// Disposes only the cache client; the stores built on it must not be used afterwards.
        /// </summary>
        void IDisposable.Dispose()
        {
            redisClient.Dispose();
        }
    }
}
