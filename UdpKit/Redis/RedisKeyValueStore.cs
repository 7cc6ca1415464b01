/*
 * Implements KeyValueStore over a StackExchange.Redis.Extensions cache client. Each member
 * forwards one call to databaseClient and logs the outcome at debug level, and Get and GetAll turn
 * null values into F# options. The members are explicit interface implementations, so they can be
 * reached only through a KeyValueStore reference.
 */
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using StackExchange.Redis.Extensions.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using UdpKit.Master.DataAccess;
using DataAccess = UdpKit.Master.DataAccess;

namespace UdpKit.Redis
{
    [Serializable]
    public class RedisKeyValueStore : DataAccess.KeyValueStore
    {
        internal ICacheClient databaseClient;

        /// <summary>
        /// Boxes the value to test it for null. A boxed value type is never null, so for a T such
        /// as int a default 0 still becomes Some 0, while a null reference becomes None, which F#
        /// represents as null.
        /// </summary>
        internal FSharpOption<T> NullToOption<T>(T value)
        {
            var nullableValue = value as object;

            if(object.ReferenceEquals(nullableValue, null))
            {
                return null;
            }

            return FSharpOption<T>.Some(value);
        }

        bool DataAccess.KeyValueStore.Add<T>(string key, T value)
        {
            var result = this.databaseClient.Add(key, value);

            UdpLog.Debug("[RedisKeyValueStore.Add] add {0} returned {1}", key, result);

            return result;
        }

        FSharpOption<T> DataAccess.KeyValueStore.Get<T>(string key)
        {
            // When the client yields null, the caller gets None.
            var result = NullToOption(this.databaseClient.Get<T>(key));

            UdpLog.Debug("[RedisKeyValueStore.Get] get key {0} is valid ?= {1}", key, result != null);

            return result;
        }

        IEnumerable<Tuple<string, FSharpOption<T>>> DataAccess.KeyValueStore.GetAll<T>(IEnumerable<string> keys)
        {
            var values = databaseClient.GetAll<T>(keys);

            // Select is lazy, so the Count in the log enumerates it once and each later
            // enumeration by a caller runs NullToOption again over the client's results.
            var result = values.Select(kv => new Tuple<string, FSharpOption<T>>(kv.Key, NullToOption(kv.Value)));

            // string.Join enumerates keys a further time, so a lazily built key sequence, such as
            // the one GetHostList passes, is evaluated once more here.
            UdpLog.Debug("[RedisKeyValueStore.GetAll] get all keys {0} found {1} valid results", string.Join<string>(", ", keys), result.Where(x => x.Item2 != null).Count());

            return result;
        }

        bool DataAccess.KeyValueStore.Remove(string key)
        {
            var result = this.databaseClient.Remove(key);

            UdpLog.Debug("[RedisKeyValueStore.Remove] remove key {0} returned {1}", key, result);

            return result;
        }

        bool DataAccess.KeyValueStore.Exists(string key)
        {
            var result = this.databaseClient.Exists(key);

            UdpLog.Debug("[RedisKeyValueStore.Exists] key {0} exists returned {1}", key, result);

            return result;
        }

        bool DataAccess.KeyValueStore.AddToSet<T>(string setKey, T value)
        {
            var result = this.databaseClient.SetAdd(setKey, value);

            UdpLog.Debug("[RedisKeyValueStore.AddToSet] add {0} to set {1} returned {2}", value, setKey, result);

            return true;
        }

        bool DataAccess.KeyValueStore.RemoveFromSet<T>(string setKey, T value)
        {
            var result = this.databaseClient.SetRemove(setKey, value);

            UdpLog.Debug("[RedisKeyValueStore.RemoveFromSet] remove {0} from set {1} returned {2}", value, setKey, result);

            return true;
        }

        IEnumerable<T> DataAccess.KeyValueStore.GetAllFromSet<T>(string setKey)
        {
            var result = this.databaseClient.SetMembers<T>(setKey);

            UdpLog.Debug("[RedisKeyValueStore.GetAllFromSet] {0} returned {1} members", setKey, result.Count());

            return result;
        }

        IEnumerable<string> DataAccess.KeyValueStore.Search(string pattern)
        {
            // The client matches the pattern against key names; RedisHostPersistence passes the
            // group and host wildcards.
            return this.databaseClient.SearchKeys(pattern);
        }
    }
}
