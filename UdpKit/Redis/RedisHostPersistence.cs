/*
 * Stores hosts, group memberships, device links and session keys in Redis by passing callbacks
 * into the shared logic in hostPersistence. Reads go through storage and findHost. Every write is
 * a function that queues one command on an ITransaction and is handed to executeIfOwner together
 * with the host id and session. Methods that take a session return curried F# functions, so a
 * caller fixes the session once and applies the remaining arguments later.
 */
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using StackExchange.Redis;
using StackExchange.Redis.Extensions.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UdpKit.Master.DataAccess;
using static UdpKit.Master.DataAccess.SessionLock;
using DataAccess = UdpKit.Master.DataAccess;
using Models = UdpKit.Master.Models;

namespace UdpKit.Redis
{
    [Serializable]
    public class RedisHostPersistence
    {
        internal DataAccess.KeyValueStore storage;
        internal ISerializer serializer;

        internal DataAccess.HostDataAccess hostDataAccess;
        internal DataAccess.HostPersistence hostPersistence;

        internal FSharpFunc<Guid, FSharpFunc<long, Result<long>>> tryLock;
        /// <summary>
        /// Takes a host id, a session, and a function that queues work on a transaction, and
        /// returns a bool. Every write helper below goes through it.
        /// </summary>
        internal FSharpFunc<Guid, FSharpFunc<long, FSharpFunc<FSharpFunc<ITransaction, Task<bool>>, bool>>> executeIfOwner;
        internal FSharpFunc<Guid, FSharpOption<Models.Host>> findHost;

        /// <summary>
        /// These are the key and value builders used inside the transactions. hostValue turns a
        /// Host into the stored value, and sessionKey names the key that removeSession deletes.
        /// </summary>
        internal FSharpFunc<Guid, RedisKey> hostKey;
        internal FSharpFunc<Models.Host, RedisValue> hostValue;
        internal FSharpFunc<Guid, RedisKey> sessionKey;
        internal FSharpFunc<Guid, RedisKey> groupKey;

        /// <summary>
        /// Group members are read back as strings, which matches groupValue, since it stores each
        /// host id serialized as a string. Hosts are fetched in one batch by mapping each id
        /// through KeyBuilder.HostKey, and a missing host comes back paired with None.
        /// </summary>
        public FSharpFunc<IEnumerable<Guid>, Models.Host[]> GetHostList => FSharpFunc<IEnumerable<Guid>, Models.Host[]>.FromConverter((ids) => this.hostPersistence.GetHostList
        (
            FSharpFunc<Guid, IEnumerable<string>>.FromConverter((groupId) => this.storage.GetAllFromSet<string>(KeyBuilder.GroupKey(groupId)))
            ,FSharpFunc<IEnumerable<Guid>, IEnumerable<Tuple<string, FSharpOption<Models.Host>>>>.FromConverter((hostIds) => this.storage.GetAll<Models.Host>(hostIds.Select(id => KeyBuilder.HostKey(id))))
            ,ids
        ));
        public FSharpOption<Models.Host> FindHost(Guid hostId) => findHost.Invoke(hostId);
        /// <summary>
        /// Both callbacks capture session, so the host write and each group-set addition run under
        /// the caller's session.
        /// </summary>
        public void AddHost(long session, Models.Host host) => hostPersistence.AddHost
        (
            FSharpFunc<Models.Host, bool>.FromConverter((h) => addHostTransaction(session, h))
            ,FSharpFunc<Guid, FSharpFunc<Guid, bool>>.FromConverter((hostId) => FSharpFunc<Guid, bool>.FromConverter((groupId) => addGroupTransaction(session, hostId, groupId)))
            ,host
        );

        public Result<long> LockSession(long session, Guid hostid)
        {
            UdpLog.Info("[RedisHostPersistance] LockSession {0} id: {1}", session, hostid);

            // The Result is returned unchanged; the branches below only log which way it went.
            var result = this.tryLock.Invoke(hostid).Invoke(session);

            if(!result.Success)
            {
                UdpLog.Info("[RedisHostPersistance] LockSession Failure {0} id: {1}", session, hostid);
            }
            else
            {
                UdpLog.Info("[RedisHostPersistance] LockSession success {0} id: {1}", session, hostid);
            }

            return result;
        }

        public void DeleteSessionLock(long session, Guid hostId)
        {
            UdpLog.Info("[RedisHostPersistance] DeleteSession {0} id: {1}", session, hostId);

            // The bool from removeSession is not passed back to the caller.
            removeSession(session, hostId);
        }

        /// <summary>
        /// Returns a function instead of acting at once. Applying it to a host runs the update, and
        /// the null it returns is F#'s unit value.
        /// </summary>
        public FSharpFunc<Models.Host, Unit> UpdateHost(long session) => FSharpFunc<Models.Host, Unit>.FromConverter((host) =>
        {
            hostPersistence.UpdateHost
            (
                FSharpFunc<Models.Host, bool>.FromConverter((h) => addHostTransaction(session, h))
                ,FSharpFunc<Guid, FSharpFunc<Guid, bool>>.FromConverter((hostId) => FSharpFunc<Guid, bool>.FromConverter((groupId) => addGroupTransaction(session, hostId, groupId)))
                ,host
            );
            return null;
        });
        /// <summary>
        /// The arguments are applied in this order: session, then host id, then an update function.
        /// findHost, the write callbacks and update are all handed to hostPersistence, which yields
        /// the optional host.
        /// </summary>
        public FSharpFunc<Guid, FSharpFunc<FSharpFunc<Models.Host, Models.Host>, FSharpOption<Models.Host>>> FindAndUpdateHost(long session) => FSharpFunc<Guid, FSharpFunc<FSharpFunc<Models.Host, Models.Host>, FSharpOption<Models.Host>>>.FromConverter((hostGuid) => FSharpFunc<FSharpFunc<Models.Host, Models.Host>, FSharpOption<Models.Host>>.FromConverter((update) => hostPersistence.FindAndUpdateHost
        (
            findHost
            ,FSharpFunc<Models.Host, bool>.FromConverter((h) => addHostTransaction(session, h))
            ,FSharpFunc<Guid, FSharpFunc<Guid, bool>>.FromConverter((hostId) => FSharpFunc<Guid, bool>.FromConverter((groupId) => addGroupTransaction(session, hostId, groupId)))
            ,hostGuid
            ,update
        )));

        /// <summary>
        /// Deletes go through removeHostTransaction for the host key and through
        /// removeGroupTransaction for group sets, and both are bound to the given session.
        /// </summary>
        public FSharpFunc<Guid, bool> DeleteHost(long session) => FSharpFunc<Guid, bool>.FromConverter((hostGuid) => hostPersistence.DeleteHost
        (
            findHost
            ,FSharpFunc<Guid, bool>.FromConverter((hostId) => removeHostTransaction(session, hostId))
            ,FSharpFunc<Guid, FSharpFunc<Guid, bool>>.FromConverter((hostId) => FSharpFunc<Guid, bool>.FromConverter((groupId) => removeGroupTransaction(session, hostId, groupId)))
            ,hostGuid
        ));

        /// <summary>
        /// Passes this.DeleteHost(session) in, so any host deletion triggered during registration
        /// uses the same session. findDeviceHost lets hostPersistence look up which host currently
        /// holds a device token.
        /// </summary>
        public FSharpFunc<Guid, FSharpFunc<DeviceToken, Unit>> RegisterDevice(long session) => FSharpFunc<Guid, FSharpFunc<DeviceToken, Unit>>.FromConverter((hostGuid) => FSharpFunc<DeviceToken, Unit>.FromConverter((deviceToken) =>
        {
            hostPersistence.RegisterDevice
            (
                findHost
                ,FSharpFunc<Models.Host, bool>.FromConverter((h) => addHostTransaction(session, h))
                ,FSharpFunc<Guid, FSharpFunc<Guid, bool>>.FromConverter((hostId) => FSharpFunc<Guid, bool>.FromConverter((groupId) => addGroupTransaction(session, hostId, groupId)))
                ,FSharpFunc<DeviceToken.DeviceOS, FSharpFunc<byte[], FSharpOption<Guid>>>.FromConverter((deviceOS) => FSharpFunc<byte[], FSharpOption<Guid>>.FromConverter((id) => findDeviceHost(deviceOS, id)))
                ,this.DeleteHost(session)
                ,hostGuid
                ,deviceToken
            );
            return null;
        }));

        public FSharpFunc<Guid, Unit> UnregisterDevice(long session) => FSharpFunc<Guid, Unit>.FromConverter((hostGuid) =>
        {
            hostPersistence.UnregisterDevice
            (
            findHost
            ,FSharpFunc<Models.Host, bool>.FromConverter((h) => addHostTransaction(session, h))
            ,FSharpFunc<Guid, FSharpFunc<Guid, bool>>.FromConverter((hostId) => FSharpFunc<Guid, bool>.FromConverter((groupId) => addGroupTransaction(session, hostId, groupId)))
            ,hostGuid
            );
            return null;
        });

        /// <summary>
        /// Removes the device reference directly through hostDataAccess, with no session involved
        /// at this level.
        /// </summary>
        public bool UnregisterDevice(DeviceToken.DeviceOS deviceOS, byte[] deviceToken) => hostDataAccess.RemoveDeviceHostReference(deviceOS, deviceToken);

        /// <summary>
        /// Gives hostPersistence a lookup from device OS and token to a host id, which it uses to
        /// judge the given host.
        /// </summary>
        public FSharpFunc<Models.Host, bool> IsHostDeviceTokenCurrentOwner => FSharpFunc<Models.Host, bool>.FromConverter((host) => hostPersistence.IsHostDeviceTokenCurrentOwner
        (
            FSharpFunc<DeviceToken.DeviceOS, FSharpFunc<byte[], FSharpOption<Guid>>>.FromConverter((deviceOS) => FSharpFunc<byte[], FSharpOption<Guid>>.FromConverter((id) => findDeviceHost(deviceOS, id)))
            ,host
        ));
        /// <summary>
        /// Lists every key that matches the group wildcard, strips the prefix, and keeps only the
        /// keys that parse as a Guid. For example, "group:" followed by a valid Guid yields that
        /// Guid, while a key whose remainder does not parse is dropped by Choose.
        /// </summary>
        public IEnumerable<Guid> AllGroups() => SeqModule.Choose(FSharpFunc<string, FSharpOption<Guid>>.FromConverter((id) => Converter.ParseGuid(id.Replace("group:", ""))), storage.Search(KeyBuilder.GroupWildcard));
        public IEnumerable<Guid> AllHosts() => SeqModule.Choose(FSharpFunc<string, FSharpOption<Guid>>.FromConverter((id) => Converter.ParseGuid(id.Replace("host:", ""))), storage.Search(KeyBuilder.HostWildcard));

        /// <summary>
        /// Serializes the id's string form, so set members are serialized strings. Add and remove
        /// must build exactly this value for a member to match.
        /// </summary>
        internal RedisValue groupValue<T>(T hostId)
        {
            return this.serializer.Serialize(hostId.ToString());
        }

        /// <summary>
        /// Runs three optional steps in turn: build the device key, read the stored string, then
        /// parse it as a Guid. A None at any step makes the result None.
        /// </summary>
        internal FSharpOption<Guid> findDeviceHost(DeviceToken.DeviceOS deviceOS, byte[] token)
        {
            return OptionModule.Bind(FSharpFunc<string, FSharpOption<Guid>>.FromConverter((key) => OptionModule.Bind(FSharpFunc<string, FSharpOption<Guid>>.FromConverter((id) => Converter.ParseGuid(id)), this.storage.Get<string>(key))), KeyBuilder.DeviceKey(deviceOS, token));
        }

        /// <summary>
        /// InvokeFast applies the curried executeIfOwner to the host id, the session and the
        /// transaction body in one call. The body sets the host key to the host's value with no
        /// expiry and overwrites any previous value (When.Always).
        /// </summary>
        internal bool addHostTransaction(long session, Models.Host host) => FSharpFunc<Guid, long>.InvokeFast(executeIfOwner, host.Id, session, FSharpFunc<ITransaction, Task<bool>>.FromConverter(transaction =>
        {
            var key = hostKey.Invoke(host.Id);
            var value = hostValue.Invoke(host);
            return transaction.StringSetAsync(key, value, null, When.Always, CommandFlags.None);
        }));
        internal bool removeHostTransaction(long session, Guid hostId) => FSharpFunc<Guid, long>.InvokeFast(executeIfOwner, hostId, session, FSharpFunc<ITransaction, Task<bool>>.FromConverter((transaction) =>
        {
            var key = hostKey.Invoke(hostId);
            return transaction.KeyDeleteAsync(key, CommandFlags.None);
        }));
        internal bool removeSession(long session, Guid hostId) => FSharpFunc<Guid, long>.InvokeFast(executeIfOwner, hostId, session, FSharpFunc<ITransaction, Task<bool>>.FromConverter((transaction) =>
        {
            var key = sessionKey.Invoke(hostId);
            return transaction.KeyDeleteAsync(key, CommandFlags.None);
        }));
        /// <summary>
        /// Adds the serialized host id to the group's set. A Redis set ignores a member that is
        /// already present.
        /// </summary>
        internal bool addGroupTransaction(long session, Guid hostId, Guid groupId) => FSharpFunc<Guid, long>.InvokeFast(executeIfOwner, hostId, session, FSharpFunc<ITransaction, Task<bool>>.FromConverter((transaction) =>
        {
            var key = groupKey.Invoke(groupId);
            var value = groupValue(hostId);
            return transaction.SetAddAsync(key, value, CommandFlags.None);
        }));
        /// <summary>
        /// Removes the member built by groupValue from the group set. The ownership call is keyed
        /// by hostId, not groupId.
        /// </summary>
        internal bool removeGroupTransaction(long session, Guid hostId, Guid groupId) => FSharpFunc<Guid, long>.InvokeFast(executeIfOwner, hostId, session, FSharpFunc<ITransaction, Task<bool>>.FromConverter((transaction) =>
        {
            var key = groupKey.Invoke(groupId);
            var value = groupValue(hostId);
            return transaction.SetRemoveAsync(key, value, CommandFlags.None);
        }));
    }
}
