// Stand-in for the synchronous ICacheClient of the old StackExchange.Redis.Extensions line, which no
// served version has: only the members UdpKit/Redis calls, over StackExchange.Redis and a served ISerializer.
namespace StackExchange.Redis.Extensions.Core
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using StackExchange.Redis;

    public interface ICacheClient : IDisposable
    {
        bool Add<T>(string key, T value);
        T Get<T>(string key);
        IEnumerable<KeyValuePair<string, T>> GetAll<T>(IEnumerable<string> keys);
        bool Remove(string key);
        bool Exists(string key);
        bool SetAdd<T>(string key, T value);
        bool SetRemove<T>(string key, T value);
        IEnumerable<T> SetMembers<T>(string key);
        IEnumerable<string> SearchKeys(string pattern);
    }

    /// <summary>
    /// Values are stored as the serializer's bytes; a missing key reads back as default(T). It owns
    /// the multiplexer and closes it on Dispose.
    /// </summary>
    public class RedisCacheClient : ICacheClient
    {
        readonly ConnectionMultiplexer connection;
        readonly IDatabase database;
        readonly ISerializer serializer;

        public RedisCacheClient(ConnectionMultiplexer connection, ISerializer serializer, int database)
        {
            this.connection = connection;
            this.serializer = serializer;
            this.database = connection.GetDatabase(database);
        }

        public IDatabase Database => database;

        T Decode<T>(RedisValue value) => value.HasValue ? serializer.Deserialize<T>(value) : default(T);

        public bool Add<T>(string key, T value) => database.StringSet(key, serializer.Serialize(value));

        public T Get<T>(string key) => Decode<T>(database.StringGet(key));

        public IEnumerable<KeyValuePair<string, T>> GetAll<T>(IEnumerable<string> keys)
        {
            string[] names = keys.ToArray();
            RedisValue[] values = names.Length == 0 ? new RedisValue[0] : database.StringGet(names.Select(k => (RedisKey)k).ToArray());
            return names.Zip(values, (k, v) => new KeyValuePair<string, T>(k, Decode<T>(v))).ToList();
        }

        public bool Remove(string key) => database.KeyDelete(key);

        public bool Exists(string key) => database.KeyExists(key);

        public bool SetAdd<T>(string key, T value) => database.SetAdd(key, serializer.Serialize(value));

        public bool SetRemove<T>(string key, T value) => database.SetRemove(key, serializer.Serialize(value));

        public IEnumerable<T> SetMembers<T>(string key) => database.SetMembers(key).Select(Decode<T>).ToList();

        public IEnumerable<string> SearchKeys(string pattern) =>
            connection.GetEndPoints().SelectMany(ep => connection.GetServer(ep).Keys(database.Database, pattern)).Select(k => (string)k).Distinct().ToList();

        public void Dispose() => connection.Dispose();
    }
}
