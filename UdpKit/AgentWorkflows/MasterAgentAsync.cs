/*
 * Runs the master side of a mailbox agent: a loop takes MasterAgentMessage values from an F#
 * mailbox, dispatches each by its union tag, then starts its next turn. UDP packets and TCP data
 * are parsed through the master's protocolContext. Connect messages go to the master's
 * first-message handlers, other messages go to the ClientAgent found by peer id, and data that
 * fails to parse is logged and dropped. An exception raised while receiving or handling a message
 * is logged and the loop goes on. The nested function objects capture the master, the inbox or a
 * socket, and supply the async steps, mailbox posters, curried client-agent constructors and
 * per-client shutdown steps built from them.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using static Agent;
using static AsyncSocket;
using Microsoft.FSharp.Collections;
using UdpKit;
using UdpKit.Master;
using UdpKit.Protocol;
using System.Collections.Concurrent;

namespace AgentWorkflows {
  /// <summary>
  /// Static holder for the master agent loop and the small F# function objects it is built from;
  /// none of them keeps state beyond what its constructor captures.
  /// </summary>
  internal static class MasterAgentAsync
  {
    /// <summary>
    /// Logs the exception and returns an empty unit async, so the error handler yields a step that
    /// finishes normally and the agent loop goes on to its next message.
    /// </summary>
    internal static FSharpAsync<Unit> LogMasterError(Exception error)
    {
      UdpLog.Error("Master agent error: {0}", new object[1] {
        error
      });
      return global::Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
    }

    /// <summary>
    /// Builds one turn of the agent loop lazily. Each turn ends by calling RunAgentLoop again
    /// through DelayedAgentLoop, so every turn builds the following one only when it is reached.
    /// </summary>
    internal static FSharpAsync<TResult> RunAgentLoop<TResult>(MasterAgent @this, FSharpMailboxProcessor<MasterAgentMessage> inbox, Unit unitVar0)
    {
      // Delay postpones building the turn until the async actually runs, so constructing the loop
      // does not recurse. The same MasterAgent is passed as both the @this and this0 arguments.
      return global::Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<TResult>(new AgentLoopComputation<TResult>(@this, inbox, @this));
    }

    /// <summary>
    /// Returns a two-argument function bound to one peer id; applying it to a send context and a
    /// poster calls MasterAgent.getClientAgent with all three values. PeerCurrier wraps it so the
    /// arguments can also be supplied one at a time.
    /// </summary>
    internal static FSharpFunc<ISocketSendContext, FSharpFunc<FSharpFunc<MasterAgentMessage, Unit>, ClientAgent>> CreateClientAgent(MasterAgent @this, Guid peerId)
    {
      return new ClientAgentCreator(peerId, @this);
    }

    /// <summary>
    /// Mailbox body: given the mailbox it was started with, it returns the receive-and-dispatch
    /// loop for the captured MasterAgent.
    /// </summary>
    [Serializable]
    internal sealed class AgentLoopStarter : FSharpFunc<FSharpMailboxProcessor<MasterAgentMessage>, FSharpAsync<Unit>>
    {
      [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      public MasterAgent @this;

      internal AgentLoopStarter(MasterAgent @this)
      {
        this.@this = @this;
      }

      public override FSharpAsync<Unit> Invoke(FSharpMailboxProcessor<MasterAgentMessage> inbox)
      {
        // Unit is used as the loop's result type because the loop produces no value.
        return MasterAgentAsync.RunAgentLoop<Unit>(this.@this, inbox, null);
      }
    }

    /// <summary>
    /// Async primitive that reports success with unit at once. The Shutdown branch returns it after
    /// processShutdown has already run synchronously, so that message counts as handled
    /// immediately.
    /// </summary>
    [Serializable]
    internal sealed class CompleteWithUnit : FSharpFunc<global::Microsoft.FSharp.Control.AsyncActivation<Unit>, global::Microsoft.FSharp.Control.AsyncReturn>
    {
      [DebuggerNonUserCode]
      internal CompleteWithUnit()
      {
      }

      public override global::Microsoft.FSharp.Control.AsyncReturn Invoke(global::Microsoft.FSharp.Control.AsyncActivation<Unit> ctxt)
      {
        return ctxt.OnSuccess(null);
      }
    }

    /// <summary>
    /// Wraps the master's mailbox as an F# function that posts a message and returns unit. The TCP
    /// connect path passes it to processFirstTCPProtocolMessage, which gives that method a way to
    /// post MasterAgentMessage values into this mailbox.
    /// </summary>
    [Serializable]
    internal sealed class InboxPoster : FSharpFunc<MasterAgentMessage, Unit>
    {
      [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      public FSharpMailboxProcessor<MasterAgentMessage> inbox;

      [DebuggerNonUserCode]
      internal InboxPoster(FSharpMailboxProcessor<MasterAgentMessage> inbox)
      {
        this.inbox = inbox;
      }

      public override Unit Invoke(MasterAgentMessage message)
      {
        inbox.Post(message);
        return null;
      }
    }

    /// <summary>
    /// Deferred disposal of one socket context. Nothing is disposed when the object is created;
    /// disposal happens only when the delayed async built around it runs.
    /// </summary>
    [Serializable]
    internal sealed class SocketDisposer : FSharpFunc<Unit, FSharpAsync<Unit>>
    {
      public AsyncSocket.ISocketContext socketContext;

      [DebuggerNonUserCode]
      internal SocketDisposer(AsyncSocket.ISocketContext socketContext)
      {
        this.socketContext = socketContext;
      }

      public override FSharpAsync<Unit> Invoke(Unit unitVar)
      {
        // This is reached only when the TCP-close async returned by the handler executes, not when
        // the handler returns it.
        socketContext.Dispose();
        return global::Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
      }
    }

    /// <summary>
    /// Continuation that ignores its unit input and hands back a prebuilt computation, which lets a
    /// fixed async follow another one in a Bind.
    /// </summary>
    [Serializable]
    internal sealed class ComputationReturner : FSharpFunc<Unit, FSharpAsync<Unit>>
    {
      [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      public FSharpAsync<Unit> computation2;

      [DebuggerNonUserCode]
      internal ComputationReturner(FSharpAsync<Unit> computation2)
      {
        this.computation2 = computation2;
      }

      public override FSharpAsync<Unit> Invoke(Unit unitVar0)
      {
        return computation2;
      }
    }

    /// <summary>
    /// Runs computation1 and, once it succeeds with unit, passes that unit to part2 and runs the
    /// async that part2 returns. If computation1 throws, part2 is never invoked.
    /// </summary>
    [Serializable]
    internal sealed class SequentialBind : FSharpFunc<global::Microsoft.FSharp.Control.AsyncActivation<Unit>, global::Microsoft.FSharp.Control.AsyncReturn>
    {
      [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      public FSharpAsync<Unit> computation1;
      [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      public FSharpFunc<Unit, FSharpAsync<Unit>> part2;

      [DebuggerNonUserCode]
      internal SequentialBind(FSharpAsync<Unit> computation1, FSharpFunc<Unit, FSharpAsync<Unit>> part2)
      {
        this.computation1 = computation1;
        this.part2 = part2;
      }

      public override global::Microsoft.FSharp.Control.AsyncReturn Invoke(global::Microsoft.FSharp.Control.AsyncActivation<Unit> ctxt)
      {
        return global::Microsoft.FSharp.Control.AsyncPrimitives.Bind<Unit, Unit>(ctxt, this.computation1, this.part2);
      }
    }

    /// <summary>
    /// Same mailbox poster as InboxPoster. The UDP connect path passes it to
    /// processFirstProtocolMessage.
    /// </summary>
    [Serializable]
    internal sealed class ProtocolInboxPoster : FSharpFunc<MasterAgentMessage, Unit>
    {
      [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      public FSharpMailboxProcessor<MasterAgentMessage> inbox;

      [DebuggerNonUserCode]
      internal ProtocolInboxPoster(FSharpMailboxProcessor<MasterAgentMessage> inbox)
      {
        this.inbox = inbox;
      }

      public override Unit Invoke(MasterAgentMessage message)
      {
        inbox.Post(message);
        return null;
      }
    }

    /// <summary>
    /// Handles one received message. All of the work is done synchronously inside Invoke, and an
    /// already finished async is returned, so the loop moves on as soon as Invoke returns. The one
    /// exception is TCP close, where the returned async still has to dispose the connection's
    /// socket.
    /// </summary>
    [Serializable]
    internal sealed class MasterMessageHandler : FSharpFunc<MasterAgentMessage, FSharpAsync<Unit>>
    {
      [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      public FSharpMailboxProcessor<MasterAgentMessage> inbox;
      [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      public MasterAgent @this;

      internal MasterMessageHandler(FSharpMailboxProcessor<MasterAgentMessage> inbox, MasterAgent @this)
      {
        this.inbox = inbox;
        this.@this = @this;
      }

      public override FSharpAsync<Unit> Invoke(MasterAgentMessage message)
      {
        // Tag 0 is Shutdown, 1 is SocketPacket, 2 is TCPConnection and 3 is ShutDownClient; each
        // branch casts the message to the matching case type before reading its fields.
        switch (message.Tag)
        {
          case 0:
            MasterAgentMessage.Shutdown shutdown = (MasterAgentMessage.Shutdown) message;
            FSharpAsyncReplyChannel<bool> replyChannel = shutdown.item;
            // The reply channel is handed to processShutdown, and this branch sends no reply
            // itself. The loop still takes its next turn after this message, because every branch
            // returns to the next turn.
            this.@this.processShutdown(replyChannel);
            return global::Microsoft.FSharp.Control.AsyncPrimitives.MakeAsync(new CompleteWithUnit());
          case 1:
            MasterAgentMessage.SocketPacket packet = (MasterAgentMessage.SocketPacket) message;
            ISocketSendContext packetSendContext = packet.item3;
            int packetLength = packet.item2;
            byte[] packetData = packet.item1;
            // Parses the buffer together with its byte count. A null option (None) means the bytes
            // did not form a protocol message; the data is then logged with its length, endpoint
            // and protocol, and dropped.
            FSharpOption<Message> packetReceived = this.@this.protocolContext.TryHandleReceive(packetData, packetLength);
            if (packetReceived == null)
            {
              UdpLog.Info(@"[MasterAgent] ignoring invalid {0} bytes of data received from {1} on protocol {2}", new object[3] {
                packetLength,
                packetSendContext.EndPoint,
                packetSendContext.Protocol
              });
              return global::Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
            }
            Message packetMessage = packetReceived.Value;
            // On the UDP path a Result message is dropped without any log line, whereas the TCP
            // path logs it.
            if (packetMessage is global::UdpKit.Protocol.Result)
            {
              return global::Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
            }
            // Connect messages are not routed by peer id. They go to processFirstProtocolMessage
            // together with the sender's context and a poster into this mailbox.
            if (packetMessage is global::UdpKit.Protocol.NetworkChannelConnect)
            {
              this.@this.processFirstProtocolMessage(packetMessage, packetSendContext, new ProtocolInboxPoster(inbox));
              return global::Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
            }
            // Every other message is routed by its PeerId. The matching client agent receives it
            // as a ProtocolMessage together with the context it arrived on.
            FSharpOption<ClientAgent> packetAgent = this.@this.getAgent(packetMessage.PeerId);
            if (packetAgent != null)
            {
              ClientAgent packetClient = packetAgent.Value;
              packetClient.Post.Invoke(ClientAgentMessage.NewProtocolMessage(packetMessage, packetSendContext));
              return global::Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
            }
            // No agent is registered for that peer id, so the message is logged by message id and
            // peer id, then dropped.
            UdpLog.Info(@"[MasterAgent] message {0} no active client {1}", new object[2] {
              packetMessage.MessageId,
              packetMessage.PeerId
            });
            return global::Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
          case 2:
            // The field order differs from SocketPacket: here item1 is the socket context, item2
            // the buffer, item3 the byte count and item4 the peer id.
            MasterAgentMessage.TCPConnection connection = (MasterAgentMessage.TCPConnection) message;
            AsyncSocket.ISocketContext tcpContext = connection.item1;
            int tcpLength = connection.item3;
            Guid tcpPeerId = connection.item4;
            byte[] tcpData = connection.item2;
            // A byte count of 0 ends the connection on this side. Any other count is parsed as a
            // protocol message.
            switch (tcpLength)
            {
              case 0:
                UdpLog.Info(@"[MasterAgent] received 0 bytes of data received from {1}, shutting down TCP Listener", new object[2] {
                  tcpLength,
                  tcpContext.EndPoint
                });
                FSharpAsync<Unit> cleanup;
                // With a non-empty peer id, the socket stored for that peer is removed from
                // clientSockets and disposed right away; if TryRemove finds nothing, there is
                // nothing to do. On every branch cleanup is an empty async, because the work has
                // already happened while the handler was running.
                if (!(global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityIntrinsic<Guid>(tcpPeerId, Guid.Empty)))
                {
                  AsyncSocket.ISocketContext existingSocket = null;
                  if (this.@this.clientSockets.TryRemove(tcpPeerId, out existingSocket))
                  {
                    existingSocket.Dispose();
                    cleanup = global::Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
                  }
                  else
                    cleanup = global::Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
                }
                else
                  cleanup = global::Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
                // The connection's own context is disposed later, when the returned async runs.
                // SequentialBind first runs cleanup, then the continuation returns disposeSocket,
                // whose delayed body calls Dispose.
                FSharpAsync<Unit> disposeSocket = global::Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Unit>(new SocketDisposer(tcpContext));
                FSharpFunc<Unit, FSharpAsync<Unit>> continuation = new ComputationReturner(disposeSocket);
                return global::Microsoft.FSharp.Control.AsyncPrimitives.MakeAsync(new SequentialBind(cleanup, continuation));
              default:
                // A non-zero count takes the same parse path as UDP, but every log line and every
                // forwarded message uses the TCP socket context.
                FSharpOption<Message> tcpReceived = this.@this.protocolContext.TryHandleReceive(tcpData, tcpLength);
                if (tcpReceived == null)
                {
                  UdpLog.Info(@"[MasterAgent] ignoring invalid {0} bytes of data received from {1} on protocol {2}", new object[3] {
                    tcpLength,
                    tcpContext.EndPoint,
                    tcpContext.Protocol
                  });
                  return global::Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
                }
                Message tcpMessage = tcpReceived.Value;
                // Over TCP a Result message is logged with its peer id and then dropped.
                if (tcpMessage is global::UdpKit.Protocol.Result)
                {
                  UdpLog.Info(@"[MasterAgent] Protocol Result on TCP Connect {0}", new object[1] {
                    tcpMessage.PeerId
                  });
                  return global::Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
                }
                // A connect message over TCP goes to processFirstTCPProtocolMessage with the TCP
                // context and an InboxPoster for this mailbox.
                if (tcpMessage is global::UdpKit.Protocol.NetworkChannelConnect)
                {
                  this.@this.processFirstTCPProtocolMessage(tcpMessage, tcpContext, new InboxPoster(inbox));
                  return global::Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
                }
                // Other TCP messages are routed by PeerId like UDP ones. Each is logged first and
                // then forwarded with the TCP context as its send context.
                FSharpOption<ClientAgent> tcpAgent = this.@this.getAgent(tcpMessage.PeerId);
                if (tcpAgent != null)
                {
                  ClientAgent tcpClient = tcpAgent.Value;
                  UdpLog.Info(@"[MasterAgent] other Protocol message on TCP Connect {0}", new object[1] {
                    tcpMessage.PeerId
                  });
                  tcpClient.Post.Invoke(ClientAgentMessage.NewProtocolMessage(tcpMessage, tcpContext));
                  return global::Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
                }
                UdpLog.Info(@"[MasterAgent] message {0} no active client {1}", new object[2] {
                  tcpMessage.MessageId,
                  tcpMessage.PeerId
                });
                return global::Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
            }
          case 3:
            // The client id is passed straight to shutdownClient, and nothing is awaited here.
            MasterAgentMessage.ShutDownClient shutDownClient = (MasterAgentMessage.ShutDownClient) message;
            Guid clientId = shutDownClient.item;
            this.@this.shutdownClient(clientId);
            return global::Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
          // Any other tag is ignored.
          default:
            return global::Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
        }
      }
    }

    /// <summary>
    /// Binds the mailbox Receive to the message handler: the async waits for the next message, then
    /// runs whatever async the handler returns for that message.
    /// </summary>
    [Serializable]
    internal sealed class ReceiveBinder : FSharpFunc<global::Microsoft.FSharp.Control.AsyncActivation<Unit>, global::Microsoft.FSharp.Control.AsyncReturn>
    {
      [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      public FSharpAsync<MasterAgentMessage> computation;
      [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      public FSharpFunc<MasterAgentMessage, FSharpAsync<Unit>> binder;

      [DebuggerNonUserCode]
      internal ReceiveBinder(FSharpAsync<MasterAgentMessage> computation, FSharpFunc<MasterAgentMessage, FSharpAsync<Unit>> binder)
      {
        this.computation = computation;
        this.binder = binder;
      }

      public override global::Microsoft.FSharp.Control.AsyncReturn Invoke(global::Microsoft.FSharp.Control.AsyncActivation<Unit> ctxt)
      {
        return global::Microsoft.FSharp.Control.AsyncPrimitives.Bind<Unit, MasterAgentMessage>(ctxt, this.computation, this.binder);
      }
    }

    /// <summary>
    /// One loop step, built on demand. Each time it runs, it creates a fresh handler that captures
    /// this inbox and this master.
    /// </summary>
    [Serializable]
    internal sealed class ReceiveStep : FSharpFunc<Unit, FSharpAsync<Unit>>
    {
      [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      public FSharpMailboxProcessor<MasterAgentMessage> inbox;
      [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      public MasterAgent @this;

      internal ReceiveStep(FSharpMailboxProcessor<MasterAgentMessage> inbox, MasterAgent @this)
      {
        this.inbox = inbox;
        this.@this = @this;
      }

      public override FSharpAsync<Unit> Invoke(Unit unitVar)
      {
        // Passing null supplies no explicit timeout, so the mailbox's default timeout applies to
        // the wait.
        FSharpAsync<MasterAgentMessage> receive = inbox.Receive(null);
        FSharpFunc<MasterAgentMessage, FSharpAsync<Unit>> handler = new MasterMessageHandler(inbox, this.@this);
        return global::Microsoft.FSharp.Control.AsyncPrimitives.MakeAsync(new ReceiveBinder(receive, handler));
      }
    }

    /// <summary>
    /// Error filter for TryWith that returns Some for every exception. Each exception is therefore
    /// caught and replaced by LogMasterError's async, and none is rethrown.
    /// </summary>
    [Serializable]
    internal sealed class MasterErrorHandler : FSharpFunc<Exception, FSharpOption<FSharpAsync<Unit>>>
    {
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      internal MasterErrorHandler()
      {
      }
      public override FSharpOption<FSharpAsync<Unit>> Invoke(Exception error)
      {
        return FSharpOption<FSharpAsync<Unit>>.Some(MasterAgentAsync.LogMasterError(error));
      }
    }

    /// <summary>
    /// Wraps one loop step in try/with. If receiving or handling a message throws, the exception is
    /// logged and the step completes normally.
    /// </summary>
    [Serializable]
    internal sealed class TryWithAsync : FSharpFunc<global::Microsoft.FSharp.Control.AsyncActivation<Unit>, global::Microsoft.FSharp.Control.AsyncReturn>
    {
      [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      public FSharpAsync<Unit> computation;

      [DebuggerNonUserCode]
      internal TryWithAsync(FSharpAsync<Unit> computation)
      {
        this.computation = computation;
      }

      public override global::Microsoft.FSharp.Control.AsyncReturn Invoke(global::Microsoft.FSharp.Control.AsyncActivation<Unit> ctxt)
      {
        // A new MasterErrorHandler is created for each step; it holds no state, so every instance
        // behaves the same.
        return global::Microsoft.FSharp.Control.AsyncPrimitives.TryWith<Unit>(ctxt, this.computation, new MasterErrorHandler());
      }
    }

    /// <summary>
    /// Deferred recursive call: invoking it starts the next turn of the loop with the same master
    /// and inbox.
    /// </summary>
    [Serializable]
    internal sealed class DelayedAgentLoop<TResult> : FSharpFunc<Unit, FSharpAsync<TResult>>
    {
      [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      public MasterAgent @this;
      [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      public FSharpMailboxProcessor<MasterAgentMessage> inbox;

      internal DelayedAgentLoop(MasterAgent @this, FSharpMailboxProcessor<MasterAgentMessage> inbox)
      {
        this.@this = @this;
        this.inbox = inbox;
      }

      public override FSharpAsync<TResult> Invoke(Unit unitVar)
      {
        return MasterAgentAsync.RunAgentLoop<TResult>(this.@this, inbox, null);
      }
    }

    /// <summary>
    /// Typed counterpart of ComputationReturner: it ignores its unit input and returns the prebuilt
    /// next-turn computation.
    /// </summary>
    [Serializable]
    internal sealed class ReturnComputation<TResult> : FSharpFunc<Unit, FSharpAsync<TResult>>
    {
      [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      public FSharpAsync<TResult> computation2;

      [DebuggerNonUserCode]
      internal ReturnComputation(FSharpAsync<TResult> computation2)
      {
        this.computation2 = computation2;
      }

      public override FSharpAsync<TResult> Invoke(Unit unitVar0)
      {
        return computation2;
      }
    }

    /// <summary>
    /// Runs a unit step, then the TResult computation returned by part2. In the loop, this means
    /// one guarded step followed by the rest of the loop.
    /// </summary>
    [Serializable]
    internal sealed class SequentialBindTyped<TResult> : FSharpFunc<global::Microsoft.FSharp.Control.AsyncActivation<TResult>, global::Microsoft.FSharp.Control.AsyncReturn>
    {
      [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      public FSharpAsync<Unit> computation1;
      [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      public FSharpFunc<Unit, FSharpAsync<TResult>> part2;

      [DebuggerNonUserCode]
      internal SequentialBindTyped(FSharpAsync<Unit> computation1, FSharpFunc<Unit, FSharpAsync<TResult>> part2)
      {
        this.computation1 = computation1;
        this.part2 = part2;
      }

      public override global::Microsoft.FSharp.Control.AsyncReturn Invoke(global::Microsoft.FSharp.Control.AsyncActivation<TResult> ctxt)
      {
        return global::Microsoft.FSharp.Control.AsyncPrimitives.Bind<TResult, Unit>(ctxt, this.computation1, this.part2);
      }
    }

    /// <summary>
    /// One turn of the loop: a guarded receive-and-handle step, followed by the delayed next turn.
    /// Because the error handler catches every exception from the step, the second half runs after
    /// every message.
    /// </summary>
    [Serializable]
    internal sealed class AgentLoopComputation<TResult> : FSharpFunc<Unit, FSharpAsync<TResult>>
    {
      [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      public MasterAgent @this;
      [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      public FSharpMailboxProcessor<MasterAgentMessage> inbox;
      [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      public MasterAgent this0;

      internal AgentLoopComputation(MasterAgent @this, FSharpMailboxProcessor<MasterAgentMessage> inbox, MasterAgent this0)
      {
        this.@this = @this;
        this.inbox = inbox;
        this.this0 = this0;
      }

      public override FSharpAsync<TResult> Invoke(Unit unitVar)
      {
        FSharpAsync<Unit> guardedStep;
        // this0 supplies the master for the receive step, while @this supplies it for the next
        // turn; RunAgentLoop sets both to the same object.
        FSharpAsync<Unit> step = global::Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Unit>(new ReceiveStep(inbox, this0));
        // TryWith covers both the wait for a message and the handling of that message.
        guardedStep = global::Microsoft.FSharp.Control.AsyncPrimitives.MakeAsync(new TryWithAsync(step));
        // The next turn is delayed, so it is built only once guardedStep has completed.
        FSharpAsync<TResult> loop = global::Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<TResult>(new DelayedAgentLoop<TResult>(this.@this, inbox));
        FSharpFunc<Unit, FSharpAsync<TResult>> continuation = new ReturnComputation<TResult>(loop);
        return global::Microsoft.FSharp.Control.AsyncPrimitives.MakeAsync(new SequentialBindTyped<TResult>(guardedStep, continuation));
      }
    }

    /// <summary>
    /// Posts directly through the mbox field of an AutoCancelAgent. It has the same function shape
    /// as InboxPoster, so either can serve as a MasterAgentMessage poster.
    /// </summary>
    [Serializable]
    internal sealed class AutoCancelPoster : FSharpFunc<MasterAgentMessage, Unit>
    {
      [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      public AutoCancelAgent<MasterAgentMessage> agent;

      [DebuggerNonUserCode]
      internal AutoCancelPoster(AutoCancelAgent<MasterAgentMessage> agent)
      {
        this.agent = agent;
      }

      public override Unit Invoke(MasterAgentMessage message)
      {
        agent.mbox.Post(message);
        return null;
      }
    }

    /// <summary>
    /// When invoked with unit, disposes the wrapped AutoCancelAgent through IDisposable.
    /// </summary>
    [Serializable]
    internal sealed class AutoCancelDisposer : FSharpFunc<Unit, Unit>
    {
      [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      public AutoCancelAgent<MasterAgentMessage> agent;

      [DebuggerNonUserCode]
      internal AutoCancelDisposer(AutoCancelAgent<MasterAgentMessage> agent)
      {
        this.agent = agent;
      }

      public override Unit Invoke(Unit unitVar)
      {
        ((IDisposable) agent).Dispose();
        return null;
      }
    }

    /// <summary>
    /// Captures the master, a peer id, a send context and a poster. From these, plus the master's
    /// shared protocolContext, hostPersistence, eventQueue, pushContext and timeoutMilliseconds, it
    /// builds a ClientAgent for a given guid.
    /// </summary>
    [Serializable]
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Closure)]
    [global::System.Runtime.CompilerServices.SpecialName]
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    internal sealed class ClientAgentFactory
    {
      [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      public MasterAgent @this;
      public Guid peerId;
      public ISocketSendContext sendContext;
      public FSharpFunc<MasterAgentMessage, Unit> post;

      internal ClientAgentFactory(MasterAgent @this, Guid peerId, ISocketSendContext sendContext, FSharpFunc<MasterAgentMessage, Unit> post)
      {
        this.@this = @this;
        this.peerId = peerId;
        this.sendContext = sendContext;
        this.post = post;
      }

      /// <summary>
      /// The new agent gets the guid argument as its id, while the log line prints the captured
      /// peerId field.
      /// </summary>
      internal ClientAgent Invoke(Guid guid)
      {
        UdpLog.Info("[MasterAgent] Create new ClientAgent {0}", new object[1] {
          this.peerId
        });
        return new ClientAgent(guid, this.sendContext, this.@this.protocolContext, this.@this.hostPersistence, this.@this.eventQueue, this.@this.pushContext, this.@this.timeoutMilliseconds, this.post);
      }
    }

    /// <summary>
    /// Captures the incoming message, which is used only for the log line, and the new socket
    /// context that Invoke returns in place of an existing one.
    /// </summary>
    [Serializable]
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Closure)]
    [global::System.Runtime.CompilerServices.SpecialName]
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    internal sealed class ExistingSocketReplacer
    {
      public Message message;
      public AsyncSocket.ISocketContext socketContext;

      public ExistingSocketReplacer(Message message, AsyncSocket.ISocketContext socketContext)
      {
        this.message = message;
        this.socketContext = socketContext;
      }

      /// <summary>
      /// Replaces the socket for a peer that already has one. The old socket is disposed and the
      /// new context is returned to be stored, so only one socket per peer stays open. The peer id
      /// is not used.
      /// </summary>
      internal AsyncSocket.ISocketContext Invoke(Guid peerId, AsyncSocket.ISocketContext existingSocket)
      {
        UdpLog.Info("[MasterAgent] Dispose existing socket for {0}", new object[1] {
          this.message.PeerId
        });
        existingSocket.Dispose();
        return this.socketContext;
      }
    }

    /// <summary>
    /// Last stage of the curried client-agent constructor: it takes the poster and applies the
    /// stored function to it, which yields the ClientAgent.
    /// </summary>
    [Serializable]
    internal sealed class ClientAgentCurried : FSharpFunc<FSharpFunc<MasterAgentMessage, Unit>, ClientAgent>
    {
      [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      public FSharpFunc<FSharpFunc<MasterAgentMessage, Unit>, ClientAgent> Closure;

      [DebuggerNonUserCode]
      internal ClientAgentCurried(FSharpFunc<FSharpFunc<MasterAgentMessage, Unit>, ClientAgent> closure)
      {
        this.Closure = closure;
      }

      public override ClientAgent Invoke(FSharpFunc<MasterAgentMessage, Unit> post)
      {
        return this.Closure.Invoke(post);
      }
    }

    /// <summary>
    /// Middle stage: it takes a socket context and wraps the resulting one-argument function in
    /// ClientAgentCurried.
    /// </summary>
    [Serializable]
    internal sealed class SendContextCurrier : FSharpFunc<AsyncSocket.ISocketContext, FSharpFunc<FSharpFunc<MasterAgentMessage, Unit>, ClientAgent>>
    {
      [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      public FSharpFunc<ISocketSendContext, FSharpFunc<FSharpFunc<MasterAgentMessage, Unit>, ClientAgent>> Closure;

      [DebuggerNonUserCode]
      internal SendContextCurrier(FSharpFunc<ISocketSendContext, FSharpFunc<FSharpFunc<MasterAgentMessage, Unit>, ClientAgent>> closure)
      {
        this.Closure = closure;
      }

      public override FSharpFunc<FSharpFunc<MasterAgentMessage, Unit>, ClientAgent> Invoke(AsyncSocket.ISocketContext socketContext)
      {
        // The socket context is accepted where an ISocketSendContext is expected, so the socket
        // context becomes the client's send context.
        FSharpFunc<FSharpFunc<MasterAgentMessage, Unit>, ClientAgent> withSendContext = this.Closure.Invoke(socketContext);
        return new ClientAgentCurried(withSendContext);
      }
    }

    /// <summary>
    /// First stage: given a peer id, it gets the peer-bound function from CreateClientAgent and
    /// wraps it. The full chain is peer id, then socket context, then poster, ending in
    /// getClientAgent(peerId, socketContext, post).
    /// </summary>
    [Serializable]
    internal sealed class PeerCurrier : FSharpFunc<Guid, FSharpFunc<AsyncSocket.ISocketContext, FSharpFunc<FSharpFunc<MasterAgentMessage, Unit>, ClientAgent>>>
    {
      [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      public MasterAgent @this;

      internal PeerCurrier(MasterAgent @this)
      {
        this.@this = @this;
      }

      public override FSharpFunc<AsyncSocket.ISocketContext, FSharpFunc<FSharpFunc<MasterAgentMessage, Unit>, ClientAgent>> Invoke(Guid peerId)
      {
        FSharpFunc<ISocketSendContext, FSharpFunc<FSharpFunc<MasterAgentMessage, Unit>, ClientAgent>> withPeer = MasterAgentAsync.CreateClientAgent(this.@this, peerId);
        return new SendContextCurrier(withPeer);
      }
    }

    /// <summary>
    /// Two-argument function over a captured peer id and master. The OptimizedClosures base lets
    /// both arguments be supplied in one Invoke, while a single-argument Invoke, as
    /// SendContextCurrier uses, still yields a partial function through the base class.
    /// </summary>
    [Serializable]
    internal sealed class ClientAgentCreator : OptimizedClosures.FSharpFunc<ISocketSendContext, FSharpFunc<MasterAgentMessage, Unit>, ClientAgent>
    {
      [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      public Guid peerId;
      [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      public MasterAgent @this;

      internal ClientAgentCreator(Guid peerId, MasterAgent @this)
      {
        this.peerId = peerId;
        this.@this = @this;
      }

      public override ClientAgent Invoke(ISocketSendContext sendContext, FSharpFunc<MasterAgentMessage, Unit> post)
      {
        return this.@this.getClientAgent(peerId, sendContext, post);
      }
    }

    /// <summary>
    /// Builds a ClientAgent Shutdown message around the reply channel that PostAndTryAsyncReply
    /// supplies.
    /// </summary>
    [Serializable]
    internal sealed class ShutdownMessageFactory : FSharpFunc<FSharpAsyncReplyChannel<bool>, ClientAgentMessage>
    {
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      internal ShutdownMessageFactory()
      {
      }

      public override ClientAgentMessage Invoke(FSharpAsyncReplyChannel<bool> channel)
      {
        return ClientAgentMessage.NewShutdown(channel);
      }
    }

    /// <summary>
    /// Completes immediately with the stored reply, including a null option (None).
    /// </summary>
    [Serializable]
    internal sealed class OptionResultReturner : FSharpFunc<global::Microsoft.FSharp.Control.AsyncActivation<FSharpOption<bool>>, global::Microsoft.FSharp.Control.AsyncReturn>
    {
      [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      public FSharpOption<bool> reply;

      [DebuggerNonUserCode]
      internal OptionResultReturner(FSharpOption<bool> reply)
      {
        this.reply = reply;
      }

      public override global::Microsoft.FSharp.Control.AsyncReturn Invoke(global::Microsoft.FSharp.Control.AsyncActivation<FSharpOption<bool>> ctxt)
      {
        return ctxt.OnSuccess(this.reply);
      }
    }

    /// <summary>
    /// Runs once the shutdown wait has ended. It disposes the client and then passes the reply on
    /// unchanged.
    /// </summary>
    [Serializable]
    internal sealed class ClientDisposeContinuation : FSharpFunc<FSharpOption<bool>, FSharpAsync<FSharpOption<bool>>>
    {
      public ClientAgent Client;

      [DebuggerNonUserCode]
      internal ClientDisposeContinuation(ClientAgent client)
      {
        this.Client = client;
      }

      public override FSharpAsync<FSharpOption<bool>> Invoke(FSharpOption<bool> reply)
      {
        // Dispose is invoked with unit even when the reply is None, so a client that gave no
        // answer is still released.
        this.Client.Dispose.Invoke(null);
        return global::Microsoft.FSharp.Control.AsyncPrimitives.MakeAsync(new OptionResultReturner(reply));
      }
    }

    /// <summary>
    /// Bind for option-of-bool asyncs: it waits for the shutdown reply, then runs the dispose
    /// continuation with that reply.
    /// </summary>
    [Serializable]
    internal sealed class OptionBindStep : FSharpFunc<global::Microsoft.FSharp.Control.AsyncActivation<FSharpOption<bool>>, global::Microsoft.FSharp.Control.AsyncReturn>
    {
      [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      public FSharpAsync<FSharpOption<bool>> computation;
      [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      public FSharpFunc<FSharpOption<bool>, FSharpAsync<FSharpOption<bool>>> binder;

      [DebuggerNonUserCode]
      internal OptionBindStep(FSharpAsync<FSharpOption<bool>> computation, FSharpFunc<FSharpOption<bool>, FSharpAsync<FSharpOption<bool>>> binder)
      {
        this.computation = computation;
        this.binder = binder;
      }

      public override global::Microsoft.FSharp.Control.AsyncReturn Invoke(global::Microsoft.FSharp.Control.AsyncActivation<FSharpOption<bool>> ctxt)
      {
        return global::Microsoft.FSharp.Control.AsyncPrimitives.Bind<FSharpOption<bool>, FSharpOption<bool>>(ctxt, this.computation, this.binder);
      }
    }

    /// <summary>
    /// Asks one client to shut down, waits for the optional bool answer, disposes the client and
    /// then yields the reply. For example, a client answering true yields Some true, and a client
    /// giving no answer yields None.
    /// </summary>
    [Serializable]
    internal sealed class ShutdownReplyRequest : FSharpFunc<Unit, FSharpAsync<FSharpOption<bool>>>
    {
      public ClientAgent Client;

      [DebuggerNonUserCode]
      internal ShutdownReplyRequest(ClientAgent client)
      {
        this.Client = client;
      }

      public override FSharpAsync<FSharpOption<bool>> Invoke(Unit unitVar)
      {
        // Some(5000) is passed as the optional timeout argument, and the result is an option of
        // the bool reply.
        FSharpAsync<FSharpOption<bool>> shutdownReply = this.Client.PostAndTryAsyncReply<bool>(new ShutdownMessageFactory(), FSharpOption<int>.Some(5000));
        FSharpFunc<FSharpOption<bool>, FSharpAsync<FSharpOption<bool>>> disposeClient = new ClientDisposeContinuation(this.Client);
        return global::Microsoft.FSharp.Control.AsyncPrimitives.MakeAsync(new OptionBindStep(shutdownReply, disposeClient));
      }
    }

    /// <summary>
    /// Maps a client to its delayed shutdown-and-dispose async. Nothing is posted until that async
    /// runs, so a caller can build one async per client first and start them later.
    /// </summary>
    [Serializable]
    internal sealed class ShutdownRequestStarter : FSharpFunc<ClientAgent, FSharpAsync<FSharpOption<bool>>>
    {
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      internal ShutdownRequestStarter()
      {
      }

      public override FSharpAsync<FSharpOption<bool>> Invoke(ClientAgent client)
      {
        return global::Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<FSharpOption<bool>>(new ShutdownReplyRequest(client));
      }
    }

    /// <summary>
    /// Disposes one socket context and returns unit, shaped as an F# function over a socket
    /// context.
    /// </summary>
    [Serializable]
    internal sealed class SocketDisposeFunc : FSharpFunc<AsyncSocket.ISocketContext, Unit>
    {
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      internal SocketDisposeFunc()
      {
      }

      public override Unit Invoke(AsyncSocket.ISocketContext socket)
      {
        socket.Dispose();
        return null;
      }
    }

    /// <summary>
    /// Combines a running flag with one shutdown reply. Folding from true over [Some true; None;
    /// Some true] gives true, then false, then false, so one missing or false reply makes the total
    /// false.
    /// </summary>
    [Serializable]
    internal sealed class ValidReplyCombiner : OptimizedClosures.FSharpFunc<bool, FSharpOption<bool>, bool>
    {
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      internal ValidReplyCombiner()
      {
      }

      public override bool Invoke(bool allValid, FSharpOption<bool> reply)
      {
        // None means this client gave no reply, and it yields false whatever the flag is.
        if (reply == null)
          return false;
        bool replyValue = reply.Value;
        // With the flag still true, the reply's own value decides; once the flag is false, it
        // stays false.
        if (allValid)
          return replyValue;
        return false;
      }
    }
  }
}
