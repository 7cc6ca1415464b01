/*
 * Implements an optimistic session lock on Redis. Each host's current session number is stored
 * under the key KeyBuilder.SessionKey builds, and changes to it go through Redis transactions
 * guarded by a condition on that key. RedisSessionLock wires a reader (GetCurrentSessionNumber)
 * and a compare-and-set writer (SetSessionNumberIfValue) into SessionLock.TryAcquireLock, with
 * caller-supplied functions converting T to and from RedisValue. RedisIntegerSessionLock supplies
 * those functions for long. ExecuteIfOwner runs queued commands only while a given session still
 * holds the key, and the smaller F# function objects parse Guids, map and filter key/value pairs
 * into options, and deserialize pub/sub messages before passing them to a callback.
 */
namespace UdpKit.Redis
{
    using Microsoft.FSharp.Core;
    using StackExchange.Redis;
    using System;
    using System.Diagnostics;
    using System.Runtime.CompilerServices;
    using System.Threading.Tasks;
    using UdpKit.Master.DataAccess;
    using static UdpKit.Master.DataAccess.SessionLock;

    [CompilationMapping(SourceConstructFlags.Module)]
    public static partial class RedisIntegerSessionLock
    {
        /// <summary>
        /// Returns a curried function that takes the host id and then the session number, storing
        /// long directly as a Redis integer value in both directions.
        /// </summary>
        public static FSharpFunc<Guid, FSharpFunc<long, Result<long>>> TryAcquireLock(IDatabase db)
        {
            return RedisSessionLock.TryAcquireLock<long>(db, new RedisIntegerSessionLock.LongToRedisValue(), new RedisIntegerSessionLock.RedisValueToLong());
        }

        /// <summary>
        /// Serializes the session number both for writes and for the equality condition in
        /// transactions, so it must match what RedisValueToLong reads back.
        /// </summary>
        [Serializable]
        internal sealed class LongToRedisValue : FSharpFunc<long, RedisValue>
        {
            internal LongToRedisValue()
            {
            }

            public override RedisValue Invoke(long value)
            {
                return (RedisValue) value;
            }
        }

        [Serializable]
        internal sealed partial class RedisValueToLong : FSharpFunc<RedisValue, long>
        {
            internal RedisValueToLong()
            {
            }

            /// <summary>
            /// Reached through GetCurrentSessionNumber only after it has checked that the key holds
            /// a value.
            /// </summary>
            public override long Invoke(RedisValue value) => (long)value;
        }

        [Serializable]
        internal sealed partial class RedisValueWriter : FSharpFunc<long, RedisValue>
        {
            internal RedisValueWriter()
            {
            }

            /// <summary>
            /// Same conversion as LongToRedisValue.
            /// </summary>
            public override RedisValue Invoke(long value) => (RedisValue)value;
        }

        [Serializable]
        internal sealed partial class LockAcquirer : OptimizedClosures.FSharpFunc<Guid, long, FSharpFunc<ITransaction, Task<bool>>, bool>
        {
            /// <summary>
            /// Database the ownership transaction runs on; the lock key inside it comes from the
            /// host id passed to Invoke.
            /// </summary>
            public IDatabase Database;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<long, RedisValue> toRedisValue;

            internal LockAcquirer(IDatabase db, FSharpFunc<long, RedisValue> toRedisValue)
            {
                this.Database = db;
                this.toRedisValue = toRedisValue;
            }

            /// <summary>
            /// Takes all three arguments together, so when they are applied one at a time,
            /// ExecuteIfOwner runs only once the setup function arrives; true only if the
            /// transaction committed while the host's key still held session.
            /// </summary>
            public override bool Invoke(Guid hostId, long session, FSharpFunc<ITransaction, Task<bool>> setupOperation) =>
                RedisSessionTransactions.ExecuteIfOwner<long>(Database, toRedisValue, hostId, session, setupOperation);
        }
    }

    [CompilationMapping(SourceConstructFlags.Module)]
    public static partial class RedisSessionLock
    {
        /// <summary>
        /// Curried lock function over the session keys of db: host id, then session number.
        /// </summary>
        public static FSharpFunc<Guid, FSharpFunc<T, Result<T>>> TryAcquireLock<T>(IDatabase db, FSharpFunc<T, RedisValue> toRedisValue, FSharpFunc<RedisValue, T> fromRedisValue)
        {
            // The reader and the conditional setter share db, so for a given Guid both touch the
            // same session key; the result accepts host id and session number together or one at a
            // time.
            return new SessionLockOperations<T>(new SessionNumberReader<T>(db, fromRedisValue), new SessionNumberIfValueSetter<T>(db, toRedisValue));
        }

        [Serializable]
        internal sealed partial class SessionNumberReader<T> : FSharpFunc<Guid, FSharpOption<T>>
        {
            public IDatabase Database;
            public FSharpFunc<RedisValue, T> fromRedisValue;

            internal SessionNumberReader(IDatabase db, FSharpFunc<RedisValue, T> fromRedisValue)
            {
                this.Database = db;
                this.fromRedisValue = fromRedisValue;
            }

            public override FSharpOption<T> Invoke(Guid sessionId) =>
                RedisSessionTransactions.GetCurrentSessionNumber<T>(Database, fromRedisValue, sessionId);
        }

        [Serializable]
        internal sealed partial class SessionNumberIfValueSetter<T> : OptimizedClosures.FSharpFunc<Guid, T, FSharpOption<T>, bool>
        {
            public IDatabase Database;
            public FSharpFunc<T, RedisValue> toRedisValue;

            internal SessionNumberIfValueSetter(IDatabase db, FSharpFunc<T, RedisValue> toRedisValue)
            {
                this.Database = db;
                this.toRedisValue = toRedisValue;
            }

            /// <summary>
            /// existingSessionValue is the value the caller last read; None means the write
            /// succeeds only while the key is still absent.
            /// </summary>
            public override bool Invoke(Guid sessionId, T newSession, FSharpOption<T> existingSessionValue) =>
                RedisSessionTransactions.SetSessionNumberIfValue<T>(Database, toRedisValue, sessionId, newSession, existingSessionValue);
        }

        [Serializable]
        internal sealed partial class SessionLockOperations<T> : OptimizedClosures.FSharpFunc<Guid, T, Result<T>>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<Guid, FSharpOption<T>> getSessionNumber;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<Guid, FSharpFunc<T, FSharpFunc<FSharpOption<T>, bool>>> setSessionNumberIfValue;

            internal SessionLockOperations(FSharpFunc<Guid, FSharpOption<T>> getSessionNumber, FSharpFunc<Guid, FSharpFunc<T, FSharpFunc<FSharpOption<T>, bool>>> setSessionNumberIfValue)
            {
                this.getSessionNumber = getSessionNumber;
                this.setSessionNumberIfValue = setSessionNumberIfValue;
            }

            /// <summary>
            /// Hands the read and the conditional write to SessionLock.TryAcquireLock, which
            /// decides the Result; this class only binds them to Redis.
            /// </summary>
            public override Result<T> Invoke(Guid sessionId, T newSession) =>
                SessionLock.TryAcquireLock<Guid, T>(getSessionNumber, setSessionNumberIfValue, sessionId, newSession);
        }
    }

    [CompilationMapping(SourceConstructFlags.Module)]
    public static partial class RedisSessionTransactions
    {
        /// <summary>
        /// A transaction that commits only while no session is stored under key.
        /// </summary>
        public static Tuple<ITransaction, ConditionResult> CreateTransactionWithSessionConstraint(IDatabase db, RedisKey key)
        {
            // Redis checks the condition when the transaction executes, so a key created by
            // another client after this call still makes the transaction fail.
            ITransaction transaction = db.CreateTransaction();
            return Tuple.Create(transaction, transaction.AddCondition(Condition.KeyNotExists(key)));
        }

        /// <summary>
        /// A transaction that commits only while key still holds session.
        /// </summary>
        public static Tuple<ITransaction, ConditionResult> CreateTransactionWithExistingSessionConstraint<T>(IDatabase db, FSharpFunc<T, RedisValue> toRedisValue, RedisKey key, T session)
        {
            ITransaction transaction = db.CreateTransaction();
            // The comparison is on the serialized form, so toRedisValue must give the same
            // RedisValue for the same session every time, or a real owner fails the check.
            return Tuple.Create(transaction, transaction.AddCondition(Condition.StringEqual(key, toRedisValue.Invoke(session))));
        }

        /// <summary>
        /// Runs the operations set up on the transaction only while session owns the host's lock;
        /// true when the transaction committed.
        /// </summary>
        [CompilationArgumentCounts(new int[] { 1, 1, 1, 1, 1 })]
        public static bool ExecuteIfOwner<T>(IDatabase db, FSharpFunc<T, RedisValue> toRedisValue, Guid hostId, T session, FSharpFunc<ITransaction, Task<bool>> setupOperation)
        {
            // The lock key is derived from hostId, so ownership is checked against the session
            // number stored for that host.
            Tuple<ITransaction, ConditionResult> tuple = CreateTransactionWithExistingSessionConstraint<T>(db, toRedisValue, KeyBuilder.SessionKey(hostId), session);
            // setupOperation only queues commands on the transaction; their tasks complete once
            // Execute runs, so the returned task is not waited on here.
            Task<bool> _ = setupOperation.Invoke(tuple.Item1);
            // When the condition fails Execute returns false and none of the queued commands run;
            // WasSatisfied is checked too, so a failed condition always yields false.
            return tuple.Item1.Execute(CommandFlags.None) && tuple.Item2.WasSatisfied;
        }

        [CompilationArgumentCounts(new int[] { 1, 1, 1 })]
        public static FSharpOption<T> GetCurrentSessionNumber<T>(IDatabase db, FSharpFunc<RedisValue, T> fromRedisValue, Guid sessionId)
        {
            // Same key SetSessionNumberIfValue writes, so a value read here can be passed back to
            // it as existingSessionValue.
            RedisValue value = db.StringGet((RedisKey) KeyBuilder.SessionKey(sessionId), CommandFlags.None);
            if (value.HasValue)
            {
                return FSharpOption<T>.Some(fromRedisValue.Invoke(value));
            }
            // null is F#'s None: the key does not exist, so no session holds this lock yet.
            return null;
        }

        [CompilationArgumentCounts(new int[] { 1, 1, 1, 1, 1 })]
        public static bool SetSessionNumberIfValue<T>(IDatabase db, FSharpFunc<T, RedisValue> toRedisValue, Guid sessionId, T newSession, FSharpOption<T> existingSessionValue)
        {
            RedisKey key = KeyBuilder.SessionKey(sessionId);
            // The guard depends on what the caller saw: with None, the write happens only if the
            // key is still missing; with Some v, it happens only if the key still equals v.
            Tuple<ITransaction, ConditionResult> tuple = (existingSessionValue == null ? CreateTransactionWithSessionConstraint(db, key) : CreateTransactionWithExistingSessionConstraint<T>(db, toRedisValue, key, existingSessionValue.Value));
            ITransaction transaction = tuple.Item1;
            ConditionResult condition = tuple.Item2;
            RedisValue newValue = toRedisValue.Invoke(newSession);
            // When.Always because the guard is the transaction condition, not the SET itself; the
            // task only gets its result after Execute.
            Task<bool> task = transaction.StringSetAsync(key, newValue, null, When.Always, CommandFlags.None);
            if (transaction.Execute(CommandFlags.None) && condition.WasSatisfied)
            {
                // The task has already completed here because the committed transaction ran the
                // SET.
                return task.Result;
            }
            // Example: with 5 stored, existing Some 5 and new 6, the result is true and the key
            // becomes 6; if another writer stored 7 first, nothing is written and the result is
            // false.
            return false;
        }
    }
}

namespace UdpKit.Redis
{
    using Microsoft.FSharp.Core;
    using System;

    /// <summary>
    /// Also yields None for a null string, since Guid.TryParse returns false for it.
    /// </summary>
    public static class Converter
    {
        /// <summary>
        /// None for text that is not a Guid.
        /// </summary>
        public static FSharpOption<Guid> ParseGuid(string text) => Guid.TryParse(text, out Guid id) ? FSharpOption<Guid>.Some(id) : null;
    }
}

namespace App.RedisHelpers
{
    using Microsoft.FSharp.Core;
    using StackExchange.Redis;
    using System;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using UdpKit.Redis;

    internal static partial class KeyValueStoreHelpers
    {
        [Serializable]
        internal sealed partial class KeyValueToTupleMapper<T> : FSharpFunc<KeyValuePair<string, T>, Tuple<string, FSharpOption<T>>>
        {
            /// <summary>
            /// Provides NullToOption, which decides how a value becomes an option.
            /// </summary>
            public RedisKeyValueStore Store;

            internal KeyValueToTupleMapper(RedisKeyValueStore store)
            {
                this.Store = store;
            }

            /// <summary>
            /// Keeps the key even when the value maps to None; HasValueFilter's input has the same
            /// tuple shape, so it can drop those entries afterwards.
            /// </summary>
            public override Tuple<string, FSharpOption<T>> Invoke(KeyValuePair<string, T> kv) =>
                Tuple.Create(kv.Key, Store.NullToOption(kv.Value));
        }

        [Serializable]
        internal sealed class HasValueFilter<T> : FSharpFunc<Tuple<string, FSharpOption<T>>, bool>
        {
            internal HasValueFilter()
            {
            }

            public override bool Invoke(Tuple<string, FSharpOption<T>> tupledArg)
            {
                // A null option is None, so only pairs whose value is Some pass.
                return tupledArg.Item2 != null;
            }
        }
    }

    internal static class EventListenerHelpers
    {
        [Serializable, SpecialName, StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto), CompilationMapping(SourceConstructFlags.Closure)]
        internal sealed class ListenerEventHandler<T>
        {
            public RedisEventQueueListener<T> Listener;
            public FSharpFunc<string, FSharpFunc<T, Unit>> onEvent;

            public ListenerEventHandler(RedisEventQueueListener<T> listener, FSharpFunc<string, FSharpFunc<T, Unit>> onEvent)
            {
                this.Listener = listener;
                this.onEvent = onEvent;
            }

            /// <summary>
            /// Has the (channel, message) shape of a StackExchange.Redis subscription callback.
            /// </summary>
            internal void Invoke(RedisChannel channel, RedisValue value)
            {
                // The payload is cast to byte[], so it must be the byte form that the listener's
                // serializer can read back as T.
                T message = this.Listener.serializer.Deserialize<T>((byte[]) value);
                // onEvent receives the channel name first, which lets one handler tell apart
                // messages from several channels.
                this.onEvent.Invoke((string) channel).Invoke(message);
            }
        }
    }
}
