/*
 * Wraps a QueryManager with a cancellable background loop and a millisecond clock measured from
 * startTime. Start launches the loop on the thread pool under cancellationSource's token, and Stop
 * cancels that token. ProcessSend stamps each query with the current relative time before
 * forwarding it, while ProcessResult forwards results unchanged.
 */
using System;
using System.Threading;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using UdpKit.Protocol;

namespace UdpKit.Master
{
    [Serializable]
    public class QueryManagerWrapper
    {
        internal QueryManager queryManager;
        internal long startTime;
        internal CancellationTokenSource cancellationSource;

        public QueryManagerWrapper(QueryManager queryManager, long startTime, CancellationTokenSource cancellationSource)
        {
            this.queryManager = queryManager;
            this.startTime = startTime;
            this.cancellationSource = cancellationSource;
        }

        #region Start Stop

        public void Start()
        {
            FSharpAsync.Start(this.queryLoop<Unit>(),  FSharpOption<CancellationToken>.Some(cancellationSource.Token));
        }

        public void Stop()
        {
            cancellationSource.Cancel();
        }
        #endregion

        #region Process Methods
        public void ProcessSend(Query qry, IResponseContext responseContext)
        {
            queryManager.ProcessSend(qry,
                                      responseContext, this.getTimeStamp()); 
        }

        public void ProcessResult(Result res)
        {
            queryManager.ProcessResult(res);
        }
        #endregion

        /// <summary>
        /// Converts UTC ticks to whole milliseconds and subtracts startTime, so startTime must use
        /// the same units. For example, 1500 ms after such a start, it returns 1500. The cast to
        /// uint keeps only the low 32 bits.
        /// </summary>
        internal uint getTimeStamp()
        {
            DateTime now = DateTime.UtcNow;
            return (uint)(now.Ticks / TimeSpan.TicksPerMillisecond - startTime);
        }

        internal FSharpAsync<T> queryLoop<T>()
        {
            return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<T>(new global::AgentWorkflows.QueryManagerHelpers.QueryUpdateLoop<T>(this));
        }
    }
}
