/*
 * Function objects used by the query manager wrapper's async code. RetrySendHandler hands a
 * message and its response context to the protocol network context's RetrySend, and
 * QueryFailureLogger writes a warning naming a failed query. QueryUpdateLoop drives one polling
 * step: it calls queryManager.Update with the wrapper's current timestamp, then builds an async
 * that sleeps 10 ms and continues into queryLoop through QueryLoopStep. AsyncBindStep is the piece
 * that sequences the sleep before that continuation.
 */
using System;
using System.Diagnostics;
using System.Linq;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Reflection;
using Microsoft.FSharp.Linq;

namespace AgentWorkflows
{
  static partial class QueryManagerHelpers
  {
    [System.SerializableAttribute()]
    [System.Runtime.CompilerServices.SpecialName]
    [Microsoft.FSharp.Core.CompilationMappingAttribute(Microsoft.FSharp.Core.SourceConstructFlags.Closure)]
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
    internal sealed class RetrySendHandler
    {
      /// <summary>
      /// This is the context captured at construction; every Invoke forwards to it.
      /// </summary>
      public UdpKit.Master.ProtocolNetworkContext protocolSender;
      
      public RetrySendHandler(UdpKit.Master.ProtocolNetworkContext protocolSender)
      {
        this.protocolSender = protocolSender;
      }

      /// <summary>
      /// This is a pure pass-through with no result; any retry behaviour lives in RetrySend.
      /// </summary>
      internal void Invoke(UdpKit.Protocol.Message message, UdpKit.IResponseContext responseContext)
      {
        this.protocolSender.RetrySend(message, responseContext);
      }
    }
    
    [System.SerializableAttribute()]
    [System.Runtime.CompilerServices.SpecialName]
    [Microsoft.FSharp.Core.CompilationMappingAttribute(Microsoft.FSharp.Core.SourceConstructFlags.Closure)]
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
    internal static class QueryFailureLogger
    {
      /// <summary>
      /// It only logs, formatting the query's MessageId and PeerId into the warning; nothing is
      /// retried or rethrown.
      /// </summary>
      internal static void Invoke(UdpKit.Protocol.Query query)
      {
        UdpKit.UdpLog.Warn("[QueryManagerWrapper] query {0} from peer {1} failed", query.MessageId, query.PeerId);
      }
    }
    
    [Serializable]
    internal sealed partial class QueryLoopStep<T> : FSharpFunc<Unit, FSharpAsync<T>>
    {
      /// <summary>
      /// This is the wrapper whose queryLoop is re-entered on each Invoke.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public UdpKit.Master.QueryManagerWrapper @this;

      internal QueryLoopStep(UdpKit.Master.QueryManagerWrapper @this)
      {
        this.@this = @this;
      }
      /// <summary>
      /// The Unit argument is ignored. A fresh queryLoop async is created each time, and it runs
      /// only when the enclosing bind reaches it after the sleep.
      /// </summary>
      public override FSharpAsync<T> Invoke(Unit unitVar)
      {
        return this.@this.queryLoop<T>();
      }
    }
    
    /// <summary>
    /// Binds computation to binder inside the given activation, so binder's async starts only after
    /// computation completes with its Unit result.
    /// </summary>
    [Serializable]
    internal sealed class AsyncBindStep<T> : FSharpFunc<AsyncActivation<T>, AsyncReturn>
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpAsync<Unit> computation;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<Unit, FSharpAsync<T>> binder;
      [DebuggerNonUserCode]
      internal AsyncBindStep(FSharpAsync<Unit> computation, FSharpFunc<Unit, FSharpAsync<T>> binder)
      {
        this.computation = computation;
        this.binder = binder;
      }
      public override AsyncReturn Invoke(AsyncActivation<T> ctxt)
      {
        // Bind takes the activation context so the continuation inherits its cancellation and
        // continuations.
        return AsyncPrimitives.Bind<T, Unit>(ctxt, this.computation, this.binder);
      }
    }
    
    [Serializable]
    internal sealed class QueryUpdateLoop<T> : FSharpFunc<Unit, FSharpAsync<T>>
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public UdpKit.Master.QueryManagerWrapper @this;

      internal QueryUpdateLoop(UdpKit.Master.QueryManagerWrapper @this)
      {
        this.@this = @this;
      }
      public override FSharpAsync<T> Invoke(Unit unitVar)
      {
        // Update runs synchronously at the moment Invoke is called, before any waiting, so each
        // step updates first and sleeps afterwards.
        this.@this.queryManager.Update(this.@this.getTimeStamp());
        // This sets a 10 ms pause between updates; FSharpAsync.Sleep waits without holding a
        // thread.
        FSharpAsync<Unit> computation = FSharpAsync.Sleep(10);
        FSharpFunc<Unit, FSharpAsync<T>> binder = new QueryManagerHelpers.QueryLoopStep<T>(this.@this);
        // Nothing inside the returned async runs until it is started; the bind step only describes
        // sleep-then-continue.
        return AsyncPrimitives.MakeAsync<T>(new QueryManagerHelpers.AsyncBindStep<T>(computation, binder));
      }
    }
  }
}
