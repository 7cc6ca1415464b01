/*
 * Tracks sent queries by message id until a result arrives, they time out or they are dropped.
 * ProcessSend registers a query on its first attempt. Update, called with the current time,
 * resends due queries through OnResend and reports expired ones through OnFailure. ProcessResult
 * removes each query a result acknowledges and marks it succeeded. All access to Queries is under
 * _lock, and with blockWhenEmpty Update sleeps on that lock until ProcessSend adds a query.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace UdpKit.Protocol
{
    public class QueryManager
    {
        private Dictionary<Guid, Query> Queries = new Dictionary<Guid, Query>();
        private object _lock = new object();
        
        /// <summary>
        /// Reused buffer of keys to remove after Update's loop, because a Dictionary cannot be
        /// changed while it is being enumerated.
        /// </summary>
        private List<Guid> deadQueries = new List<Guid>();
        
        private readonly Action<Message, IResponseContext> OnResend;
        private readonly Action<Query> OnFailure;
        private bool BlockWhenEmpty;
        
        public QueryManager(Action<Message, IResponseContext> onResend, Action<Query> onFailure, bool blockWhenEmpty = false)
        {
            OnResend = onResend ?? throw new ArgumentNullException(nameof(onResend)); 
            OnFailure = onFailure ?? throw new ArgumentNullException(nameof(onFailure));
            BlockWhenEmpty = blockWhenEmpty;
        }

        public void Update(uint now)
        {
            lock (_lock)
            {
                if (BlockWhenEmpty && Queries.Count == 0)
                {
                    // Monitor.Wait releases _lock while sleeping, so ProcessSend can take it, add
                    // a query and Pulse to wake this thread.
                    Monitor.Wait(_lock);
                }
                
                foreach (var pending in Queries)
                {
                    var qry = pending.Value;
                    // Null entries are logged and skipped but stay in the table.
                    if (qry == null)
                    {
                        UdpLog.Error("[QueryManager] Query is null");
                        continue;
                        
                    }
                    
                    // Timeout is checked before resend, so an expired query is never resent in the
                    // same pass.
                    if (qry.IsTimedOut(now))
                    {
                        try
                        {
                            UdpLog.Warn($"[QueryManager] Query Id={qry.MessageId} failed after count={qry.Attempts}" + 
                                        $" attempts");
                            // Failed is set before OnFailure so the callback sees the final state;
                            // the finally records the key for removal even if the callback throws.
                            qry.Failed = true;
                            OnFailure(qry);
                        }
                        finally
                        {
                            // will remove outside of iteration.
                            deadQueries.Add(pending.Key);
                        }
                    }
                    else if (qry.ShouldResend(now))
                    {
                        // Dropped queries are removed without calling OnFailure once their resend
                        // comes due.
                        if (qry.Dropped)
                        {
                            deadQueries.Add(pending.Key);
                        }
                        else
                        {
                            // Counts the attempt before resending, in the same way ProcessSend
                            // counts the first send.
                            qry.IterateAttempts();
                            if (qry.Target != null)
                            {
                                // if requested, resend the query 
                                OnResend(qry, qry.Target);
                            }
                            else
                            {
                                UdpLog.Warn($"[QueryManager] Query Target is null Id={qry.MessageId}" +
                                            $" type={qry.GetType()}");
                            }
                        }
                    }
                }

                // Cleared after removal so the keys do not carry over into the next pass.
                RemoveQueries(deadQueries);
                deadQueries.Clear();
            }
        }

        public void ProcessSend(Query qry, IResponseContext endpoint, uint sendTime)
        {
            // Target, attempt count and send time are refreshed on every call; only a first
            // attempt registers the query.
            qry.Target = endpoint;
            qry.IterateAttempts();
            qry.SetSendTime(sendTime);

            // Registering only when IsFirstAttempt is true keeps Dictionary.Add from meeting a
            // duplicate key on repeat calls.
            if (qry.IsFirstAttempt)
            {
                if (qry.IsUnique)
                {
                    // Runs before the new query is added, so the filter cannot fail the query
                    // being sent.
                    QueryFilter(qry.GetType(), endpoint);
                }

                lock (_lock)
                { 
                    // Add newly sent query
                    Queries.Add(qry.MessageId, qry); 
                    // Wakes one Update thread blocked in Monitor.Wait on an empty table.
                    Monitor.Pulse(_lock);
                }
            }
        }
        
        public IEnumerable<Query> ProcessResult(Result result)
        {
            // A MultiAck yields every Guid it carries; any other Result yields only its Query id.
            var ackedQueries = UnpackAckedQueries(result);
            var queries = new List<Query>(ackedQueries.Length);
            foreach (var guid in ackedQueries) {
                // The lock is taken once per id, so other calls can interleave between ids; an id
                // repeated in one ack matches only once and is then logged as unmatched.
                lock (_lock) {
                    if (Queries.ContainsKey(guid))
                        queries.Add(ProcessSingleResult(guid, result));
                    else
                        UdpLog.Info("[{0}] Received query result {1}; no pending query match found; ignoring", nameof(ProcessResult), result.Query);
                }
            }
            return queries;
        }

        private Guid[] UnpackAckedQueries(Result result)
        {
            return result is MultiAck multiAck ? multiAck.Acks.ToArray() : new Guid[] {result.Query};
        }

        private Query ProcessSingleResult(Guid guid, Result result)
        {
            // The caller must hold _lock and have checked ContainsKey, because the indexer throws
            // for a missing id.
            var qry = Queries[guid];
            Queries.Remove(guid);
                
            qry.Result = result;
            qry.Failed = false;
            // Every query acknowledged by one MultiAck receives the same Result object.
            qry.Succeeded = true;

            return qry;
        }

        /// <summary>
        /// Fails pending queries of same type that haven't received ack before sending another query of
        /// that type, to the same target.
        /// </summary>
        /// <param name="t">Type of the query being sent</param>
        /// <param name="responseContext"> aka target </param>
        private void QueryFilter(Type t, IResponseContext responseContext)
        {
            lock (_lock)
            {
                var ToRemove = new List<Guid>();
                foreach (KeyValuePair<Guid, Query> query in Queries)
                {
                    // Target is compared by reference, so a different context object for the same
                    // endpoint does not match.
                    if (query.Value.GetType() == t && query.Value.Target == responseContext)
                    {
                        UdpLog.Info($"[{nameof(QueryFilter)}]" +
                                    $" Failing pending unique query {query.Key} since a newer version has been sent,");
                        // Filtered queries are marked failed, but OnFailure is not called for
                        // them.
                        query.Value.Failed = true;
                        ToRemove.Add(query.Key);
                    }
                }
                RemoveQueries(ToRemove);
            }
        }

        /// <summary>
        /// Keys that are already gone are skipped, since Dictionary.Remove returns false instead of
        /// throwing.
        /// </summary>
        private void RemoveQueries(List<Guid> deadQueries)
        {
            foreach (Guid key in deadQueries)
            {
                Queries.Remove(key);
            }
        }
    }
}
