/*
 * Subscribes to Redis channels and passes each incoming payload, deserialized to T, to an F#
 * callback. One wrapper delegate per channel is kept in subscribedCallbacks, because Redis removes
 * a handler only when given the same delegate instance that was subscribed. Subscribe replaces any
 * earlier wrapper for the channel, and Unsubscribe detaches and forgets it.
 */
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using StackExchange.Redis;
using StackExchange.Redis.Extensions.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UdpKit.PubSub;

namespace UdpKit.Redis
{
    [Serializable]
    public class RedisEventQueueListener<T> : EventQueueListener<T>
    {
        internal ISerializer serializer;
        internal StackExchange.Redis.ConnectionMultiplexer redisConnectionMultiplexer;
        /// <summary>
        /// Maps each channel name to the wrapper delegate currently subscribed on it, with at most
        /// one wrapper per channel.
        /// </summary>
        internal Dictionary<string, Action<RedisChannel, RedisValue>> subscribedCallbacks;

        public RedisEventQueueListener(StackExchange.Redis.ConnectionMultiplexer redisConnectionMultiplexer, ISerializer serializer)
        {
            this.redisConnectionMultiplexer = redisConnectionMultiplexer;
            this.serializer = serializer;
            this.subscribedCallbacks = new Dictionary<string, Action<RedisChannel, RedisValue>>();
        }

        /// <summary>
        /// Returns Some with the stored wrapper, or null, which is how F# represents None, when the
        /// channel has no wrapper.
        /// </summary>
        internal FSharpOption<Action<RedisChannel, RedisValue>> GetCurrentListener(string channel)
        {
            Action<RedisChannel, RedisValue> result = null;
            if (subscribedCallbacks.TryGetValue(channel, out result))
                return FSharpOption<Action<RedisChannel, RedisValue>>.Some(result);
            return null;
        }

        internal void UnsubscribeListener(string channel, Action<RedisChannel, RedisValue> listenerCallback)
        {
            redisConnectionMultiplexer.GetSubscriber().Unsubscribe(channel, listenerCallback);
        }

        /// <summary>
        /// Builds a fresh closure on every call, so two wrappers for the same onEvent are different
        /// delegates. The curried onEvent is applied first to the channel name and then to the
        /// deserialized model.
        /// </summary>
        internal Action<RedisChannel, RedisValue> DeserializingEventHandler(FSharpFunc<string, FSharpFunc<T, Microsoft.FSharp.Core.Unit>> onEvent)
        {
            return (redisChannel, value) =>
            {
                var model = this.serializer.Deserialize<T>(value);
                onEvent.Invoke(redisChannel).Invoke(model);
            };
        }

        void PubSub.EventQueueListener<T>.Subscribe(string channel, FSharpFunc<string, FSharpFunc<T, Microsoft.FSharp.Core.Unit>> onEvent)
        {
            var currentListenerForThisChannel = GetCurrentListener(channel);

            var subscriber = redisConnectionMultiplexer.GetSubscriber();

            var listenerCallback = DeserializingEventHandler(onEvent);

            // The new handler is attached before the old one is removed, so the channel keeps a
            // handler throughout the swap.
            subscriber.Subscribe(channel, listenerCallback);

            // keep the ref to our callback wrapper
            subscribedCallbacks[channel] = listenerCallback;

            // unsubscribe from channel if there was already one active
            if (currentListenerForThisChannel != null)
            {
                var previousListenerCallback = currentListenerForThisChannel.Value;
                redisConnectionMultiplexer.GetSubscriber().Unsubscribe(channel, previousListenerCallback);
            }
        }

        void PubSub.EventQueueListener<T>.Unsubscribe(string channel)
        {
            var subscription = GetCurrentListener(channel);

            if (subscription != null)
            {
                var listeningAction = subscription.Value;
                redisConnectionMultiplexer.GetSubscriber().Unsubscribe(channel, listeningAction);
            }

            // This runs even when no wrapper was found, because removing a missing key from a
            // Dictionary just returns false.
            subscribedCallbacks.Remove(channel);
        }
    }
}
