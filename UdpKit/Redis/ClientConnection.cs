/*
 * Opens one Redis connection from a ConnectionConfiguration and builds host persistence,
 * push-state persistence and an event queue on it, all sharing one Protobuf serializer. The
 * constructor blocks while connecting. The three stores are then exposed through read-only
 * properties.
 */
using System;
using App.RedisHelpers;
using StackExchange.Redis;
using StackExchange.Redis.Extensions.Core;
using UdpKit.Master.DataAccess;
using UdpKit.Master.Support;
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

        /// <summary>
        /// Connects to Redis and joins the store, host and push-state persistence and the event
        /// queue over that one connection.
        /// </summary>
        public ClientConnection(ConnectionConfiguration configuration)
        {
            // The same database number is used here and again for the cache client, so both talk
            // to one database. Each configured end point is added in order.
            var options = new ConfigurationOptions { DefaultDatabase = configuration.Database, Password = configuration.Password };
            foreach (var endPoint in configuration.EndPoints)
            {
                options.EndPoints.Add(endPoint);
            }
            var connection = ConnectionMultiplexer.Connect(options);
            // One serializer instance is shared by every store, so values written by one component
            // are encoded the same way as values read by another.
            var serializer = new ProtobufSerializer();
            var cacheClient = new RedisCacheClient(connection, serializer, configuration.Database);
            // The raw database handle is used by the session-lock helpers and by push persistence.
            // Host lookups and writes go through the key-value store built on the cache client
            // instead.
            var db = cacheClient.Database;
            var storage = new RedisKeyValueStore { databaseClient = cacheClient };
            // The host persistence and the inner host persistence both receive this same
            // data-access object, so they read and write through one store.
            var dataAccess = new HostDataAccess { storage = storage };
            redisClient = cacheClient;
            hostPersistence = new RedisHostPersistence
            {
                storage = storage,
                serializer = serializer,
                hostDataAccess = dataAccess,
                hostPersistence = new UdpKit.Master.DataAccess.HostPersistence { hostDataAccess = dataAccess, allTrue = new FunctionCombinators.SequenceFolder(new FunctionCombinators.ConjunctionFolder()) },
                tryLock = RedisIntegerSessionLock.TryAcquireLock(db),
                executeIfOwner = new RedisIntegerSessionLock.LockAcquirer(db, new RedisIntegerSessionLock.RedisValueWriter()),
                findHost = new PersistenceClosures.GetHostByIdFunc(new PersistenceClosures.GetHostByKeyFunc(storage)),
                hostKey = new PersistenceClosures.HostKeyFunc(),
                hostValue = new PersistenceClosures.HostToRedisValueFunc(new PersistenceClosures.SerializeHostFunc(serializer)),
                sessionKey = new PersistenceClosures.SessionKeyFunc(),
                groupKey = new PersistenceClosures.GroupKeyFunc()
            };
            pushPersistence = new RedisPushStatePersistence { storage = db, serializer = serializer };
            // The event queue takes the multiplexer itself rather than a database, unlike the
            // other stores.
            eventQueue = new RedisEventQueue<EventQueueMessage> { redisConnectionMultiplexer = connection, serializer = serializer };
        }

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
