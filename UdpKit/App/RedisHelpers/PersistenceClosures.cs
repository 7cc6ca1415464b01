/*
 * Wraps Redis-backed host, group, device and session-lock operations as F# function objects so
 * they can be passed where F# code expects functions. Each class captures what it needs in its
 * fields, such as an IDatabase, a KeyValueStore, a serializer, a HostPersistence or a
 * RedisHostPersistence with a session number. Its Invoke forwards the arguments to a helper. The
 * small converters and key builders are composed into lookup functions, and those are bundled into
 * the closures handed to HostPersistence operations like AddHost, DeleteHost and RegisterDevice.
 * The ITransaction steps near the end each queue one Redis command, which runs when the
 * surrounding transaction executes.
 */
namespace App.RedisHelpers
{
    using Microsoft.FSharp.Collections;
    using Microsoft.FSharp.Core;
    using StackExchange.Redis;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Threading.Tasks;
    using UdpKit;
    using UdpKit.Master.DataAccess;
    using UdpKit.Master.Models;
    using UdpKit.PubSub;
    using UdpKit.Redis;

    /// <summary>
    /// Only nested closure types live here. Callers build them with the captured values they need
    /// and then use them as ordinary FSharpFunc values.
    /// </summary>
    internal static class PersistenceClosures
    {
        /// <summary>
        /// Reads a Redis value as a long through StackExchange.Redis's explicit RedisValue-to-long
        /// conversion. It serves as the fromRedisValue argument of GetSessionNumberFunc.
        /// </summary>
        [Serializable]
        internal sealed class RedisValueToLong : FSharpFunc<RedisValue, long>
        {
            [DebuggerNonUserCode]
            internal RedisValueToLong()
            {
            }

            public override long Invoke(RedisValue value) => 
                ((long) value);
        }

        /// <summary>
        /// Reads the current session number stored for a session id. The result is an F# option, so
        /// callers can tell a missing number apart from a present one.
        /// </summary>
        [Serializable]
        internal sealed class GetSessionNumberFunc : FSharpFunc<Guid, FSharpOption<long>>
        {
            /// <summary>
            /// The database is captured at construction and reused on every call, so one instance
            /// stays bound to one connection's database.
            /// </summary>
            public IDatabase database;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<RedisValue, long> fromRedisValue;

            [DebuggerNonUserCode]
            internal GetSessionNumberFunc(IDatabase database, FSharpFunc<RedisValue, long> fromRedisValue)
            {
                this.database = database;
                this.fromRedisValue = fromRedisValue;
            }

            /// <summary>
            /// RedisSessionTransactions.GetCurrentSessionNumber does the read. The conversion from
            /// RedisValue to long comes from the captured function rather than being fixed here.
            /// </summary>
            public override FSharpOption<long> Invoke(Guid sessionId) => 
                RedisSessionTransactions.GetCurrentSessionNumber<long>(this.database, this.fromRedisValue, sessionId);
        }

        /// <summary>
        /// Converts a long to a RedisValue through the implicit conversion from
        /// StackExchange.Redis, for code that writes session numbers.
        /// </summary>
        [Serializable]
        internal sealed class LongToRedisValue : FSharpFunc<long, RedisValue>
        {
            [DebuggerNonUserCode]
            internal LongToRedisValue()
            {
            }

            public override RedisValue Invoke(long value) => 
                ((RedisValue) value);
        }

        /// <summary>
        /// A three-argument closure built on OptimizedClosures. It can be invoked with all
        /// arguments at once and still be stored where a curried Guid -&gt; long -&gt; option -&gt;
        /// bool function is expected, as TryAcquireLockFunc does.
        /// </summary>
        [Serializable]
        internal sealed class SetSessionNumberIfValueFunc : OptimizedClosures.FSharpFunc<Guid, long, FSharpOption<long>, bool>
        {
            public IDatabase database;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<long, RedisValue> toRedisValue;

            [DebuggerNonUserCode]
            internal SetSessionNumberIfValueFunc(IDatabase database, FSharpFunc<long, RedisValue> toRedisValue)
            {
                this.database = database;
                this.toRedisValue = toRedisValue;
            }

            /// <summary>
            /// Forwards the session id, the new number and the option value expected to be current
            /// to RedisSessionTransactions.SetSessionNumberIfValue. The bool result is passed back
            /// unchanged.
            /// </summary>
            public override bool Invoke(Guid sessionId, long newSession, FSharpOption<long> existingSessionValue) => 
                RedisSessionTransactions.SetSessionNumberIfValue<long>(this.database, this.toRedisValue, sessionId, newSession, existingSessionValue);
        }

        /// <summary>
        /// Combines a session-number reader and a conditional writer into one function from
        /// (session id, new session number) to a SessionLock.Result. The reader and writer are
        /// meant to be GetSessionNumberFunc and SetSessionNumberIfValueFunc, or functions with the
        /// same shapes.
        /// </summary>
        [Serializable]
        internal sealed class TryAcquireLockFunc : OptimizedClosures.FSharpFunc<Guid, long, SessionLock.Result<long>>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<Guid, FSharpOption<long>> getSessionNumber;
            /// <summary>
            /// Stored in curried form, so any value of this type works here, including the
            /// optimized three-argument closure above.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<Guid, FSharpFunc<long, FSharpFunc<FSharpOption<long>, bool>>> setSessionNumberIfValue;

            [DebuggerNonUserCode]
            internal TryAcquireLockFunc(FSharpFunc<Guid, FSharpOption<long>> getSessionNumber, FSharpFunc<Guid, FSharpFunc<long, FSharpFunc<FSharpOption<long>, bool>>> setSessionNumberIfValue)
            {
                this.getSessionNumber = getSessionNumber;
                this.setSessionNumberIfValue = setSessionNumberIfValue;
            }

            /// <summary>
            /// SessionLock.TryAcquireLock decides whether the lock is taken. This method only
            /// supplies the captured reader and writer along with the two arguments.
            /// </summary>
            public override SessionLock.Result<long> Invoke(Guid sessionId, long newSession) => 
                SessionLock.TryAcquireLock<Guid, long>(this.getSessionNumber, this.setSessionNumberIfValue, sessionId, newSession);
        }

        /// <summary>
        /// Another long-to-RedisValue conversion, typically captured as the toRedisValue of
        /// ExecuteIfOwnerFunc or SetSessionNumberIfValueFunc.
        /// </summary>
        [Serializable]
        internal sealed class LongToRedisValueConverter : FSharpFunc<long, RedisValue>
        {
            [DebuggerNonUserCode]
            internal LongToRedisValueConverter()
            {
            }

            public override RedisValue Invoke(long value) => 
                ((RedisValue) value);
        }

        /// <summary>
        /// Runs a caller-supplied transaction setup for a session, handing ownership checking and
        /// execution to RedisSessionTransactions.ExecuteIfOwner. The setupOperation argument is
        /// typically one of the ITransaction step classes at the end of this file.
        /// </summary>
        [Serializable]
        internal sealed class ExecuteIfOwnerFunc : OptimizedClosures.FSharpFunc<Guid, long, FSharpFunc<ITransaction, Task<bool>>, bool>
        {
            public IDatabase database;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<long, RedisValue> toRedisValue;

            [DebuggerNonUserCode]
            internal ExecuteIfOwnerFunc(IDatabase database, FSharpFunc<long, RedisValue> toRedisValue)
            {
                this.database = database;
                this.toRedisValue = toRedisValue;
            }

            /// <summary>
            /// The session number is converted with the captured toRedisValue inside
            /// ExecuteIfOwner. The returned bool is whatever that helper reports.
            /// </summary>
            public override bool Invoke(Guid sessionId, long sessionNumber, FSharpFunc<ITransaction, Task<bool>> setupOperation) => 
                RedisSessionTransactions.ExecuteIfOwner<long>(this.database, this.toRedisValue, sessionId, sessionNumber, setupOperation);
        }

        /// <summary>
        /// Reads a Host stored under a string key from the KeyValueStore. A missing key yields an
        /// option rather than a Host.
        /// </summary>
        [Serializable]
        internal sealed class GetHostByKeyFunc : FSharpFunc<string, FSharpOption<Host>>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public KeyValueStore store;

            [DebuggerNonUserCode]
            internal GetHostByKeyFunc(KeyValueStore store)
            {
                this.store = store;
            }

            public override FSharpOption<Host> Invoke(string key) => 
                this.store.Get<Host>(key);
        }

        /// <summary>
        /// Turns a host Guid into its key with KeyBuilder.HostKey and then calls the captured key
        /// lookup. Composed with GetHostByKeyFunc, this gives a lookup by host id.
        /// </summary>
        [Serializable]
        internal sealed class GetHostByIdFunc : FSharpFunc<Guid, FSharpOption<Host>>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<string, FSharpOption<Host>> func2;

            [DebuggerNonUserCode]
            internal GetHostByIdFunc(FSharpFunc<string, FSharpOption<Host>> func2)
            {
                this.func2 = func2;
            }

            /// <summary>
            /// The string-typed func2 parameter receives the result of KeyBuilder.HostKey, so the
            /// key format comes entirely from KeyBuilder.
            /// </summary>
            public override FSharpOption<Host> Invoke(Guid hostId) => 
                this.func2.Invoke(KeyBuilder.HostKey(hostId));
        }

        /// <summary>
        /// Builds the Redis key for a host id, typed as RedisKey for direct use in database
        /// commands.
        /// </summary>
        [Serializable]
        internal sealed class HostKeyFunc : FSharpFunc<Guid, RedisKey>
        {
            [DebuggerNonUserCode]
            internal HostKeyFunc()
            {
            }

            public override RedisKey Invoke(Guid hostId) => 
                KeyBuilder.HostKey(hostId);
        }

        /// <summary>
        /// Serializes a Host to bytes with the captured StackExchange.Redis.Extensions serializer.
        /// HostToRedisValueFunc wraps it.
        /// </summary>
        [Serializable]
        internal sealed class SerializeHostFunc : FSharpFunc<Host, byte[]>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public StackExchange.Redis.Extensions.Core.ISerializer serializer;

            [DebuggerNonUserCode]
            internal SerializeHostFunc(StackExchange.Redis.Extensions.Core.ISerializer serializer)
            {
                this.serializer = serializer;
            }

            public override byte[] Invoke(Host host) => 
                this.serializer.Serialize(host);
        }

        /// <summary>
        /// Adapts a Host-to-bytes function into a Host-to-RedisValue function, so the serialized
        /// form can be written with raw database commands.
        /// </summary>
        [Serializable]
        internal sealed class HostToRedisValueFunc : FSharpFunc<Host, RedisValue>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<Host, byte[]> func1;

            [DebuggerNonUserCode]
            internal HostToRedisValueFunc(FSharpFunc<Host, byte[]> func1)
            {
                this.func1 = func1;
            }

            /// <summary>
            /// The byte array converts implicitly to RedisValue. The stored value is exactly the
            /// bytes the captured function produced.
            /// </summary>
            public override RedisValue Invoke(Host host) => 
                this.func1.Invoke(host);
        }

        /// <summary>
        /// Builds the session key from a Guid with KeyBuilder.SessionKey.
        /// DeleteSessionTransactionStep uses a key produced this way, through sessionKey, when it
        /// deletes a session.
        /// </summary>
        [Serializable]
        internal sealed class SessionKeyFunc : FSharpFunc<Guid, RedisKey>
        {
            [DebuggerNonUserCode]
            internal SessionKeyFunc()
            {
            }

            public override RedisKey Invoke(Guid hostId) => 
                KeyBuilder.SessionKey(hostId);
        }

        /// <summary>
        /// Builds the Redis key of a group's set from the group id with KeyBuilder.GroupKey.
        /// </summary>
        [Serializable]
        internal sealed class GroupKeyFunc : FSharpFunc<Guid, RedisKey>
        {
            [DebuggerNonUserCode]
            internal GroupKeyFunc()
            {
            }

            public override RedisKey Invoke(Guid groupId) => 
                KeyBuilder.GroupKey(groupId);
        }

        /// <summary>
        /// Reads every member of the set stored at a key in the KeyValueStore, as strings.
        /// </summary>
        [Serializable]
        internal sealed class GetAllFromSetFunc : FSharpFunc<string, IEnumerable<string>>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public KeyValueStore store;

            [DebuggerNonUserCode]
            internal GetAllFromSetFunc(KeyValueStore store)
            {
                this.store = store;
            }

            public override IEnumerable<string> Invoke(string key) => 
                this.store.GetAllFromSet<string>(key);
        }

        /// <summary>
        /// Lists a group's members by building the group key and passing it to the captured set
        /// reader, normally a GetAllFromSetFunc.
        /// </summary>
        [Serializable]
        internal sealed class GetGroupMembersFunc : FSharpFunc<Guid, IEnumerable<string>>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<string, IEnumerable<string>> func2;

            [DebuggerNonUserCode]
            internal GetGroupMembersFunc(FSharpFunc<string, IEnumerable<string>> func2)
            {
                this.func2 = func2;
            }

            public override IEnumerable<string> Invoke(Guid groupId) => 
                this.func2.Invoke(KeyBuilder.GroupKey(groupId));
        }

        /// <summary>
        /// Same mapping as HostKeyFunc, but it yields a string so it can feed SeqModule.Map in
        /// MapHostKeysFunc and the string-keyed store reads.
        /// </summary>
        [Serializable]
        internal sealed class HostKeyMapper : FSharpFunc<Guid, string>
        {
            [DebuggerNonUserCode]
            internal HostKeyMapper()
            {
            }

            public override string Invoke(Guid hostId) => 
                KeyBuilder.HostKey(hostId);
        }

        /// <summary>
        /// Maps a sequence of host ids to their key strings.
        /// </summary>
        [Serializable]
        internal sealed class MapHostKeysFunc : FSharpFunc<IEnumerable<Guid>, IEnumerable<string>>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<Guid, string> mapping;

            [DebuggerNonUserCode]
            internal MapHostKeysFunc(FSharpFunc<Guid, string> mapping)
            {
                this.mapping = mapping;
            }

            /// <summary>
            /// SeqModule.Map is lazy, so no key is built until the result is enumerated. Each
            /// enumeration maps the source again.
            /// </summary>
            public override IEnumerable<string> Invoke(IEnumerable<Guid> source) => 
                SeqModule.Map<Guid, string>(this.mapping, source);
        }

        /// <summary>
        /// Batch-reads hosts for many keys through KeyValueStore.GetAll. Each result is a tuple of
        /// a string and an optional Host, so a missing host shows up as an empty option rather than
        /// being dropped.
        /// </summary>
        [Serializable]
        internal sealed class GetHostsWithKeysFunc : FSharpFunc<IEnumerable<string>, IEnumerable<Tuple<string, FSharpOption<Host>>>>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public KeyValueStore store;

            [DebuggerNonUserCode]
            internal GetHostsWithKeysFunc(KeyValueStore store)
            {
                this.store = store;
            }

            public override IEnumerable<Tuple<string, FSharpOption<Host>>> Invoke(IEnumerable<string> keys) => 
                this.store.GetAll<Host>(keys);
        }

        /// <summary>
        /// Composes the id-to-key mapping with the batch read, giving a lookup from host ids
        /// straight to the (string, optional Host) pairs.
        /// </summary>
        [Serializable]
        internal sealed class GroupHostsLookupFunc : FSharpFunc<IEnumerable<Guid>, IEnumerable<Tuple<string, FSharpOption<Host>>>>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<IEnumerable<Guid>, IEnumerable<string>> func1;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<IEnumerable<string>, IEnumerable<Tuple<string, FSharpOption<Host>>>> func2;

            [DebuggerNonUserCode]
            internal GroupHostsLookupFunc(FSharpFunc<IEnumerable<Guid>, IEnumerable<string>> func1, FSharpFunc<IEnumerable<string>, IEnumerable<Tuple<string, FSharpOption<Host>>>> func2)
            {
                this.func1 = func1;
                this.func2 = func2;
            }

            /// <summary>
            /// func1 runs first to produce keys, and func2 reads them. Swapping the order would not
            /// type-check, since func2 needs strings.
            /// </summary>
            public override IEnumerable<Tuple<string, FSharpOption<Host>>> Invoke(IEnumerable<Guid> hostIds) => 
                this.func2.Invoke(this.func1.Invoke(hostIds));
        }

        /// <summary>
        /// Builds a Host array for a set of group ids. It supplies HostPersistence.GetHostList with
        /// a group-member reader and a batch host reader.
        /// </summary>
        [Serializable]
        internal sealed class GetHostListFunc : FSharpFunc<IEnumerable<Guid>, Host[]>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public HostPersistence persistence;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<Guid, IEnumerable<string>> getHostIdsInGroup;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<IEnumerable<Guid>, IEnumerable<Tuple<string, FSharpOption<Host>>>> getHosts;

            [DebuggerNonUserCode]
            internal GetHostListFunc(HostPersistence persistence, FSharpFunc<Guid, IEnumerable<string>> getHostIdsInGroup, FSharpFunc<IEnumerable<Guid>, IEnumerable<Tuple<string, FSharpOption<Host>>>> getHosts)
            {
                this.persistence = persistence;
                this.getHostIdsInGroup = getHostIdsInGroup;
                this.getHosts = getHosts;
            }

            /// <summary>
            /// The captured functions decide where data comes from. GetHostList decides how group
            /// members are combined and which hosts end up in the array.
            /// </summary>
            public override Host[] Invoke(IEnumerable<Guid> groupIds) => 
                this.persistence.GetHostList(this.getHostIdsInGroup, this.getHosts, groupIds);
        }

        /// <summary>
        /// Binds a session number to addHostTransaction, giving a Host -&gt; bool function that
        /// HostPersistence can call without knowing about sessions.
        /// </summary>
        [Serializable]
        internal sealed class AddHostToSessionFunc : FSharpFunc<Host, bool>
        {
            public RedisHostPersistence x;
            /// <summary>
            /// The session number fixed at construction. Every call on this instance uses it, so a
            /// new instance is needed for a new session.
            /// </summary>
            public long session;

            [DebuggerNonUserCode]
            internal AddHostToSessionFunc(RedisHostPersistence x, long session)
            {
                this.x = x;
                this.session = session;
            }

            public override bool Invoke(Host host) => 
                this.x.addHostTransaction(this.session, host);
        }

        /// <summary>
        /// Binds a session number to addGroupTransaction, giving a (host id, group id) -&gt; bool
        /// function for adding group membership.
        /// </summary>
        [Serializable]
        internal sealed class AddGroupToSessionFunc : OptimizedClosures.FSharpFunc<Guid, Guid, bool>
        {
            public RedisHostPersistence x;
            public long session;

            [DebuggerNonUserCode]
            internal AddGroupToSessionFunc(RedisHostPersistence x, long session)
            {
                this.x = x;
                this.session = session;
            }

            public override bool Invoke(Guid hostId, Guid groupId) => 
                this.x.addGroupTransaction(this.session, hostId, groupId);
        }

        /// <summary>
        /// Host -&gt; bool closure over addHostTransaction with a fixed session number. It is used
        /// in the same way as AddHostToSessionFunc.
        /// </summary>
        [Serializable]
        internal sealed class AddHostOnSessionFunc : FSharpFunc<Host, bool>
        {
            public RedisHostPersistence x;
            public long session;

            [DebuggerNonUserCode]
            internal AddHostOnSessionFunc(RedisHostPersistence x, long session)
            {
                this.x = x;
                this.session = session;
            }

            public override bool Invoke(Host host) => 
                this.x.addHostTransaction(this.session, host);
        }

        /// <summary>
        /// (host id, group id) -&gt; bool closure over addGroupTransaction with a fixed session
        /// number.
        /// </summary>
        [Serializable]
        internal sealed class AddGroupOnSessionFunc : OptimizedClosures.FSharpFunc<Guid, Guid, bool>
        {
            public RedisHostPersistence x;
            public long session;

            [DebuggerNonUserCode]
            internal AddGroupOnSessionFunc(RedisHostPersistence x, long session)
            {
                this.x = x;
                this.session = session;
            }

            public override bool Invoke(Guid hostId, Guid groupId) => 
                this.x.addGroupTransaction(this.session, hostId, groupId);
        }

        /// <summary>
        /// Adds a host through HostPersistence.AddHost, using the supplied host writer and
        /// group-membership writer. It returns unit, so it can serve as a side-effect-only F#
        /// function.
        /// </summary>
        [Serializable]
        internal sealed class AddHostDelegate : FSharpFunc<Host, Unit>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public HostPersistence persistence;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<Host, bool> addHost;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<Guid, FSharpFunc<Guid, bool>> addGroup;

            [DebuggerNonUserCode]
            internal AddHostDelegate(HostPersistence persistence, FSharpFunc<Host, bool> addHost, FSharpFunc<Guid, FSharpFunc<Guid, bool>> addGroup)
            {
                this.persistence = persistence;
                this.addHost = addHost;
                this.addGroup = addGroup;
            }

            public override Unit Invoke(Host host)
            {
                this.persistence.AddHost(this.addHost, this.addGroup, host);
                // F# represents the unit value as null, so returning null is the normal unit
                // result.
                return null;
            }
        }

        /// <summary>
        /// Host -&gt; bool closure that passes its stored session number and the host to
        /// addHostTransaction.
        /// </summary>
        [Serializable]
        internal sealed class AddHostInSessionFunc : FSharpFunc<Host, bool>
        {
            public RedisHostPersistence x;
            public long session;

            [DebuggerNonUserCode]
            internal AddHostInSessionFunc(RedisHostPersistence x, long session)
            {
                this.x = x;
                this.session = session;
            }

            public override bool Invoke(Host host) => 
                this.x.addHostTransaction(this.session, host);
        }

        /// <summary>
        /// (host id, group id) -&gt; bool closure that passes its stored session number to
        /// addGroupTransaction.
        /// </summary>
        [Serializable]
        internal sealed class AddGroupInSessionFunc : OptimizedClosures.FSharpFunc<Guid, Guid, bool>
        {
            public RedisHostPersistence x;
            public long session;

            [DebuggerNonUserCode]
            internal AddGroupInSessionFunc(RedisHostPersistence x, long session)
            {
                this.x = x;
                this.session = session;
            }

            public override bool Invoke(Guid hostId, Guid groupId) => 
                this.x.addGroupTransaction(this.session, hostId, groupId);
        }

        /// <summary>
        /// Finds a host by id, applies the caller's update function and stores the result through
        /// HostPersistence.FindAndUpdateHost. The host and group writers are captured so the write
        /// can run under a session.
        /// </summary>
        [Serializable]
        internal sealed class FindAndUpdateHostFunc : OptimizedClosures.FSharpFunc<Guid, FSharpFunc<Host, Host>, FSharpOption<Host>>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public HostPersistence persistence;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<Guid, FSharpOption<Host>> getHostById;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<Host, bool> addHost;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<Guid, FSharpFunc<Guid, bool>> addGroup;

            [DebuggerNonUserCode]
            internal FindAndUpdateHostFunc(HostPersistence persistence, FSharpFunc<Guid, FSharpOption<Host>> getHostById, FSharpFunc<Host, bool> addHost, FSharpFunc<Guid, FSharpFunc<Guid, bool>> addGroup)
            {
                this.persistence = persistence;
                this.getHostById = getHostById;
                this.addHost = addHost;
                this.addGroup = addGroup;
            }

            /// <summary>
            /// The option result comes from FindAndUpdateHost. The reader is what tells that method
            /// whether the host exists.
            /// </summary>
            public override FSharpOption<Host> Invoke(Guid hostId, FSharpFunc<Host, Host> update) => 
                this.persistence.FindAndUpdateHost(this.getHostById, this.addHost, this.addGroup, hostId, update);
        }

        /// <summary>
        /// Binds a session number to removeHostTransaction, giving a host id -&gt; bool remover.
        /// </summary>
        [Serializable]
        internal sealed class RemoveHostFromSessionFunc : FSharpFunc<Guid, bool>
        {
            public RedisHostPersistence x;
            public long session;

            [DebuggerNonUserCode]
            internal RemoveHostFromSessionFunc(RedisHostPersistence x, long session)
            {
                this.x = x;
                this.session = session;
            }

            public override bool Invoke(Guid hostId) => 
                this.x.removeHostTransaction(this.session, hostId);
        }

        /// <summary>
        /// Binds a session number to removeGroupTransaction, giving a (host id, group id) -&gt;
        /// bool remover of group membership.
        /// </summary>
        [Serializable]
        internal sealed class RemoveGroupFromSessionFunc : OptimizedClosures.FSharpFunc<Guid, Guid, bool>
        {
            public RedisHostPersistence x;
            public long session;

            [DebuggerNonUserCode]
            internal RemoveGroupFromSessionFunc(RedisHostPersistence x, long session)
            {
                this.x = x;
                this.session = session;
            }

            public override bool Invoke(Guid hostId, Guid groupId) => 
                this.x.removeGroupTransaction(this.session, hostId, groupId);
        }

        /// <summary>
        /// Deletes a host through HostPersistence.DeleteHost. That method gets a reader to load the
        /// host first, plus removers for the host record and its group memberships.
        /// </summary>
        [Serializable]
        internal sealed class DeleteHostFunc : FSharpFunc<Guid, bool>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public HostPersistence persistence;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<Guid, FSharpOption<Host>> getHostById;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<Guid, bool> removeHost;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<Guid, FSharpFunc<Guid, bool>> removeFromGroup;

            [DebuggerNonUserCode]
            internal DeleteHostFunc(HostPersistence persistence, FSharpFunc<Guid, FSharpOption<Host>> getHostById, FSharpFunc<Guid, bool> removeHost, FSharpFunc<Guid, FSharpFunc<Guid, bool>> removeFromGroup)
            {
                this.persistence = persistence;
                this.getHostById = getHostById;
                this.removeHost = removeHost;
                this.removeFromGroup = removeFromGroup;
            }

            /// <summary>
            /// The bool result is DeleteHost's report. This closure adds no checks of its own.
            /// </summary>
            public override bool Invoke(Guid hostId) => 
                this.persistence.DeleteHost(this.getHostById, this.removeHost, this.removeFromGroup, hostId);
        }

        /// <summary>
        /// Host -&gt; bool closure over addHostTransaction with a fixed session number.
        /// </summary>
        [Serializable]
        internal sealed class AddHostWithSessionFunc : FSharpFunc<Host, bool>
        {
            public RedisHostPersistence x;
            public long session;

            [DebuggerNonUserCode]
            internal AddHostWithSessionFunc(RedisHostPersistence x, long session)
            {
                this.x = x;
                this.session = session;
            }

            public override bool Invoke(Host host) => 
                this.x.addHostTransaction(this.session, host);
        }

        /// <summary>
        /// (host id, group id) -&gt; bool closure over addGroupTransaction with a fixed session
        /// number.
        /// </summary>
        [Serializable]
        internal sealed class AddGroupWithSessionFunc : OptimizedClosures.FSharpFunc<Guid, Guid, bool>
        {
            public RedisHostPersistence x;
            public long session;

            [DebuggerNonUserCode]
            internal AddGroupWithSessionFunc(RedisHostPersistence x, long session)
            {
                this.x = x;
                this.session = session;
            }

            public override bool Invoke(Guid hostId, Guid groupId) => 
                this.x.addGroupTransaction(this.session, hostId, groupId);
        }

        /// <summary>
        /// Looks up which host id a device token belongs to by calling findDeviceHost with the OS
        /// and raw token bytes.
        /// </summary>
        [Serializable]
        internal sealed class FindDeviceHostFunc : OptimizedClosures.FSharpFunc<DeviceToken.DeviceOS, byte[], FSharpOption<Guid>>
        {
            public RedisHostPersistence x;

            [DebuggerNonUserCode]
            internal FindDeviceHostFunc(RedisHostPersistence x)
            {
                this.x = x;
            }

            public override FSharpOption<Guid> Invoke(DeviceToken.DeviceOS deviceOS, byte[] token) => 
                this.x.findDeviceHost(deviceOS, token);
        }

        /// <summary>
        /// Registers a device token on a host through HostPersistence.RegisterDevice. It captures
        /// the host reader and writers, a device-owner lookup and a host deleter, so that method
        /// can both update the host and act on another host found for the same token.
        /// </summary>
        [Serializable]
        internal sealed class RegisterDeviceDelegate : OptimizedClosures.FSharpFunc<Guid, DeviceToken, Unit>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public HostPersistence persistence;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<Guid, FSharpOption<Host>> getHostById;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<Host, bool> addHost;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<Guid, FSharpFunc<Guid, bool>> addGroup;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<DeviceToken.DeviceOS, FSharpFunc<byte[], FSharpOption<Guid>>> findDeviceHost;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<Guid, bool> deleteHost;

            [DebuggerNonUserCode]
            internal RegisterDeviceDelegate(HostPersistence persistence, FSharpFunc<Guid, FSharpOption<Host>> getHostById, FSharpFunc<Host, bool> addHost, FSharpFunc<Guid, FSharpFunc<Guid, bool>> addGroup, FSharpFunc<DeviceToken.DeviceOS, FSharpFunc<byte[], FSharpOption<Guid>>> findDeviceHost, FSharpFunc<Guid, bool> deleteHost)
            {
                this.persistence = persistence;
                this.getHostById = getHostById;
                this.addHost = addHost;
                this.addGroup = addGroup;
                this.findDeviceHost = findDeviceHost;
                this.deleteHost = deleteHost;
            }

            /// <summary>
            /// Every captured function and both arguments pass straight through. The order matches
            /// RegisterDevice's parameter list, so changing one means changing the other.
            /// </summary>
            public override Unit Invoke(Guid hostId, DeviceToken deviceToken)
            {
                this.persistence.RegisterDevice(this.getHostById, this.addHost, this.addGroup, this.findDeviceHost, this.deleteHost, hostId, deviceToken);
                return null;
            }
        }

        /// <summary>
        /// Host -&gt; bool closure that passes its stored session number to addHostTransaction.
        /// </summary>
        [Serializable]
        internal sealed class AddHostUnderSessionFunc : FSharpFunc<Host, bool>
        {
            public RedisHostPersistence x;
            public long session;

            [DebuggerNonUserCode]
            internal AddHostUnderSessionFunc(RedisHostPersistence x, long session)
            {
                this.x = x;
                this.session = session;
            }

            public override bool Invoke(Host host) => 
                this.x.addHostTransaction(this.session, host);
        }

        /// <summary>
        /// (host id, group id) -&gt; bool closure that passes its stored session number to
        /// addGroupTransaction.
        /// </summary>
        [Serializable]
        internal sealed class AddGroupUnderSessionFunc : OptimizedClosures.FSharpFunc<Guid, Guid, bool>
        {
            public RedisHostPersistence x;
            public long session;

            [DebuggerNonUserCode]
            internal AddGroupUnderSessionFunc(RedisHostPersistence x, long session)
            {
                this.x = x;
                this.session = session;
            }

            public override bool Invoke(Guid hostId, Guid groupId) => 
                this.x.addGroupTransaction(this.session, hostId, groupId);
        }

        /// <summary>
        /// Removes a host's device registration through HostPersistence.UnregisterDevice. The
        /// reader and writers are captured so the host can be loaded and saved back.
        /// </summary>
        [Serializable]
        internal sealed class UnregisterDeviceDelegate : FSharpFunc<Guid, Unit>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public HostPersistence persistence;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<Guid, FSharpOption<Host>> getHostById;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<Host, bool> addHost;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<Guid, FSharpFunc<Guid, bool>> addGroup;

            [DebuggerNonUserCode]
            internal UnregisterDeviceDelegate(HostPersistence persistence, FSharpFunc<Guid, FSharpOption<Host>> getHostById, FSharpFunc<Host, bool> addHost, FSharpFunc<Guid, FSharpFunc<Guid, bool>> addGroup)
            {
                this.persistence = persistence;
                this.getHostById = getHostById;
                this.addHost = addHost;
                this.addGroup = addGroup;
            }

            public override Unit Invoke(Guid hostId)
            {
                this.persistence.UnregisterDevice(this.getHostById, this.addHost, this.addGroup, hostId);
                return null;
            }
        }

        /// <summary>
        /// Reads a Guid stored under a string key. FindDeviceHostByTokenFunc uses it to map a
        /// device key to a host id.
        /// </summary>
        [Serializable]
        internal sealed class GetHostIdByKeyFunc : FSharpFunc<string, FSharpOption<Guid>>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public KeyValueStore store;

            [DebuggerNonUserCode]
            internal GetHostIdByKeyFunc(KeyValueStore store)
            {
                this.store = store;
            }

            public override FSharpOption<Guid> Invoke(string key) => 
                this.store.Get<Guid>(key);
        }

        /// <summary>
        /// Resolves the host id for a device by building the device key and reading the Guid stored
        /// under it from storage.
        /// </summary>
        [Serializable]
        internal sealed class FindDeviceHostByTokenFunc : OptimizedClosures.FSharpFunc<DeviceToken.DeviceOS, byte[], FSharpOption<Guid>>
        {
            public RedisHostPersistence x;

            [DebuggerNonUserCode]
            internal FindDeviceHostByTokenFunc(RedisHostPersistence x)
            {
                this.x = x;
            }

            public override FSharpOption<Guid> Invoke(DeviceToken.DeviceOS deviceOS, byte[] token)
            {
                // KeyBuilder.DeviceKey yields an optional key. OptionModule.Bind reads the store
                // only when that key is present and otherwise returns None, so an unusable token
                // never reaches Redis. A new lookup closure over storage is built on each call.
                return OptionModule.Bind<string, Guid>(new GetHostIdByKeyFunc(this.x.storage), KeyBuilder.DeviceKey(deviceOS, token));
            }
        }

        /// <summary>
        /// Checks whether a host still owns its device token, using
        /// HostPersistence.IsHostDeviceTokenCurrentOwner with the captured device-owner lookup.
        /// </summary>
        [Serializable]
        internal sealed class IsCurrentOwnerFunc : FSharpFunc<Host, bool>
        {
            public FSharpFunc<DeviceToken.DeviceOS, FSharpFunc<byte[], FSharpOption<Guid>>> findDeviceHost;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public HostPersistence persistence;

            [DebuggerNonUserCode]
            internal IsCurrentOwnerFunc(FSharpFunc<DeviceToken.DeviceOS, FSharpFunc<byte[], FSharpOption<Guid>>> findDeviceHost, HostPersistence persistence)
            {
                this.findDeviceHost = findDeviceHost;
                this.persistence = persistence;
            }

            public override bool Invoke(Host host) => 
                this.persistence.IsHostDeviceTokenCurrentOwner(this.findDeviceHost, host);
        }

        /// <summary>
        /// Turns a group key string back into a group id, or None when the rest is not a GUID.
        /// </summary>
        [Serializable]
        internal sealed class ParseGroupIdFunc : FSharpFunc<string, FSharpOption<Guid>>
        {
            [DebuggerNonUserCode]
            internal ParseGroupIdFunc()
            {
            }

            public override FSharpOption<Guid> Invoke(string key)
            {
                Guid id;
                // Replace removes every occurrence of the prefix, not just a leading one. For
                // "group:xyz", "xyz" is left, TryParse fails and null (F#'s None) is returned. Any
                // text Guid.TryParse accepts after stripping gives Some id.
                return Guid.TryParse(key.Replace("group:", ""), out id) ? new FSharpOption<Guid>(id) : null;
            }
        }

        /// <summary>
        /// Turns a host key string back into a host id, or None when the remainder does not parse
        /// as a GUID.
        /// </summary>
        [Serializable]
        internal sealed class ParseHostIdFunc : FSharpFunc<string, FSharpOption<Guid>>
        {
            [DebuggerNonUserCode]
            internal ParseHostIdFunc()
            {
            }

            public override FSharpOption<Guid> Invoke(string key)
            {
                Guid id;
                // Works like ParseGroupIdFunc with the host prefix. A key with no prefix is parsed
                // as it is, so a bare GUID string also yields Some id.
                return Guid.TryParse(key.Replace("host:", ""), out id) ? new FSharpOption<Guid>(id) : null;
            }
        }

        /// <summary>
        /// Serializes a string to bytes with the captured StackExchange.Redis.Extensions
        /// serializer.
        /// </summary>
        [Serializable]
        internal sealed class SerializeStringFunc : FSharpFunc<string, byte[]>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public StackExchange.Redis.Extensions.Core.ISerializer serializer;

            [DebuggerNonUserCode]
            internal SerializeStringFunc(StackExchange.Redis.Extensions.Core.ISerializer serializer)
            {
                this.serializer = serializer;
            }

            public override byte[] Invoke(string value) => 
                this.serializer.Serialize(value);
        }

        /// <summary>
        /// Reads a Guid stored under a string key from the KeyValueStore. A missing key gives an
        /// empty option.
        /// </summary>
        [Serializable]
        internal sealed class GetIdByKeyFunc : FSharpFunc<string, FSharpOption<Guid>>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public KeyValueStore store;

            [DebuggerNonUserCode]
            internal GetIdByKeyFunc(KeyValueStore store)
            {
                this.store = store;
            }

            public override FSharpOption<Guid> Invoke(string key) => 
                this.store.Get<Guid>(key);
        }

        /// <summary>
        /// One transaction step that writes a host's serialized value under its host key. Both
        /// fields must be set before Invoke, since no constructor fills them.
        /// </summary>
        [Serializable]
        internal sealed class AddHostTransactionStep : FSharpFunc<ITransaction, Task<bool>>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public RedisHostPersistence @this;
            public Host host;

            /// <summary>
            /// hostKey maps the host's Id to the key and hostValue maps the host to the value. The
            /// null TimeSpan? means no expiry, and When.Always overwrites any existing value. The
            /// command is queued on the transaction, so its task completes only after the
            /// transaction executes.
            /// </summary>
            public override Task<bool> Invoke(ITransaction transaction) => 
                transaction.StringSetAsync(this.@this.hostKey.Invoke(this.host.Id), this.@this.hostValue.Invoke(this.host), new TimeSpan?(), When.Always, CommandFlags.None);
        }

        /// <summary>
        /// One transaction step that deletes the key of the host with hostId.
        /// </summary>
        [Serializable]
        internal sealed class DeleteHostTransactionStep : FSharpFunc<ITransaction, Task<bool>>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public RedisHostPersistence @this;
            public Guid hostId;

            /// <summary>
            /// KeyDeleteAsync reports true only if a key was removed. Its task resolves once the
            /// surrounding transaction executes.
            /// </summary>
            public override Task<bool> Invoke(ITransaction transaction) => 
                transaction.KeyDeleteAsync(this.@this.hostKey.Invoke(this.hostId), CommandFlags.None);
        }

        /// <summary>
        /// One transaction step that deletes the session key for hostId, using the sessionKey
        /// function on the captured RedisHostPersistence.
        /// </summary>
        [Serializable]
        internal sealed class DeleteSessionTransactionStep : FSharpFunc<ITransaction, Task<bool>>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public RedisHostPersistence @this;
            public Guid hostId;

            public override Task<bool> Invoke(ITransaction transaction) => 
                transaction.KeyDeleteAsync(this.@this.sessionKey.Invoke(this.hostId), CommandFlags.None);
        }

        /// <summary>
        /// One transaction step that adds the host id, converted by groupValue, to the group's set
        /// at the key from groupKey.
        /// </summary>
        [Serializable]
        internal sealed class AddGroupTransactionStep : FSharpFunc<ITransaction, Task<bool>>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public RedisHostPersistence @this;
            public Guid hostId;
            public Guid groupId;

            /// <summary>
            /// SetAddAsync reports false when the value was already a member, so adding a host
            /// twice gives true and then false.
            /// </summary>
            public override Task<bool> Invoke(ITransaction transaction) => 
                transaction.SetAddAsync(this.@this.groupKey.Invoke(this.groupId), this.@this.groupValue<Guid>(this.hostId), CommandFlags.None);
        }

        /// <summary>
        /// One transaction step that removes the host id from the group's set.
        /// </summary>
        [Serializable]
        internal sealed class RemoveGroupTransactionStep : FSharpFunc<ITransaction, Task<bool>>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public RedisHostPersistence @this;
            public Guid hostId;
            public Guid groupId;

            /// <summary>
            /// SetRemoveAsync reports false when the value was not in the set, for example when
            /// removing a host that was never added to that group.
            /// </summary>
            public override Task<bool> Invoke(ITransaction transaction) => 
                transaction.SetRemoveAsync(this.@this.groupKey.Invoke(this.groupId), this.@this.groupValue<Guid>(this.hostId), CommandFlags.None);
        }
    }
}
