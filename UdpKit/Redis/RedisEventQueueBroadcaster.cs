/*
 * Publishes events of type T to Redis channels. Each message is serialized with the shared
 * serializer and sent through the connection multiplexer's subscriber, and the number of receiving
 * clients is logged.
 */
using StackExchange.Redis.Extensions.Core;
using System;
using UdpKit.PubSub;

namespace UdpKit.Redis
{
    [Serializable]
    public class RedisEventQueueBroadcaster<T> : EventQueueBroadcaster<T>
    {
        internal ISerializer serializer;
        internal StackExchange.Redis.ConnectionMultiplexer redisConnectionMultiplexer;

        public RedisEventQueueBroadcaster(StackExchange.Redis.ConnectionMultiplexer redisConnectionMultiplexer, ISerializer serializer)
        {
            this.redisConnectionMultiplexer = redisConnectionMultiplexer;
            this.serializer = serializer;
        }

        void PubSub.EventQueueBroadcaster<T>.Publish(string channel, T message)
        {
            var subscriber = redisConnectionMultiplexer.GetSubscriber();
            var payload = this.serializer.Serialize(message);
            // Redis reports how many clients got the message. Zero means nobody was subscribed,
            // and the message is not kept for later subscribers.
            long receivers = subscriber.Publish(channel, payload);
            UdpLog.Debug("Event {0} on channel {1} received by {2} subscribers", message.GetType(), channel, receivers);
        }
    }
}
