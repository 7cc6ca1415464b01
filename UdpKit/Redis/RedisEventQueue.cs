/*
 * Hands out Redis-backed publishers and subscribers for events of type T. Both share this object's
 * connection multiplexer and serializer, so these must be set before either ConnectAs method is
 * called.
 */
using System;
using UdpKit.PubSub;

namespace UdpKit.Redis
{
    [Serializable]
    public class RedisEventQueue<T> : EventQueue<T>
    {
        internal StackExchange.Redis.Extensions.Core.ISerializer serializer;
        internal StackExchange.Redis.ConnectionMultiplexer redisConnectionMultiplexer;

        EventQueueBroadcaster<T> PubSub.EventQueue<T>.ConnectAsPublisher()
        {
            return new RedisEventQueueBroadcaster<T>(redisConnectionMultiplexer, serializer);
        }

        EventQueueListener<T> PubSub.EventQueue<T>.ConnectAsSubscriber()
        {
            return new RedisEventQueueListener<T>(redisConnectionMultiplexer, serializer);
        }
    }
}
