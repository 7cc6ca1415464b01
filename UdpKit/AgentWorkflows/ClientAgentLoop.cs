/*
 * Runs the message loop of one client agent on an F# mailbox, and shuts down the peer and host
 * agents it owns. RunLoop delays a ReceiveLoop, which waits on TryReceive for up to
 * timeoutMilliseconds and passes the result to MessageDispatcher. Each dispatch branch either
 * starts a new turn through RunLoop, so the loop is a chain of async continuations rather than a
 * while statement, or ends the loop by completing with unit. The dispatcher reads and replaces the
 * ClientAgent fields context, tcpAgent, peerAgent and hostAgent as messages arrive. A separate set
 * of step objects asks a running host or peer agent to shut down within 5000 ms, clears the agent
 * field, disposes the agent and yields a bool that is false on timeout or exception. Small
 * function types wrap inbox posts, agent disposal and lazy ToString calls for logging.
 */
namespace AgentWorkflows{
internal static partial class ClientAgentLoop{
  internal static global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit> RunLoop(UdpKit.Master.ClientAgent @this, int timeoutMilliseconds, global::Microsoft.FSharp.Control.FSharpMailboxProcessor<UdpKit.Master.ClientAgentMessage> inbox, long lastActive) {
    return global::Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<global::Microsoft.FSharp.Core.Unit>(new ClientAgentLoop.ReceiveLoop(@this, timeoutMilliseconds, inbox, lastActive, @this));
  }
  
  /// <summary>
  /// Logs the full exception text and yields false, so a failed peer shutdown counts as not clean
  /// instead of propagating. PeerExceptionToFalseHandler calls it from the TryWith that wraps the
  /// peer reply request.
  /// </summary>
  internal static global::Microsoft.FSharp.Control.FSharpAsync<bool> HandlePeerShutdownError(global::System.Exception error) {
    global::UdpKit.UdpLog.Error(error.ToString());
    return global::Microsoft.FSharp.Control.AsyncPrimitives.MakeAsync<bool>(new ClientAgentLoop.PeerErrorContinuation());
  }
  
  /// <summary>
  /// Host counterpart of HandlePeerShutdownError. An exception while asking the host agent to shut
  /// down is logged through ToString, which includes the stack, and becomes a false result via
  /// HostErrorContinuation.
  /// </summary>
  internal static global::Microsoft.FSharp.Control.FSharpAsync<bool> HandleHostShutdownError(global::System.Exception error) {
    global::UdpKit.UdpLog.Error(error.ToString());
    return global::Microsoft.FSharp.Control.AsyncPrimitives.MakeAsync<bool>(new ClientAgentLoop.HostErrorContinuation());
  }
  
  /// <summary>
  /// Function from a mailbox to its first loop turn. Given the inbox, it starts RunLoop with
  /// lastActive set to the UtcNow ticks at the moment of the call, so the idle clock starts when
  /// the agent's body first runs rather than when this object is built.
  /// </summary>
  [global::System.Serializable()]
  internal sealed class TimedLoopInvoker : global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Control.FSharpMailboxProcessor<UdpKit.Master.ClientAgentMessage>, global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit>> {
    
    [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    public UdpKit.Master.ClientAgent @this;
    
    /// <summary>
    /// Receive wait and idle limit in milliseconds. It is copied unchanged into every RunLoop turn
    /// and every continuation object below that restarts the loop.
    /// </summary>
    public int timeoutMilliseconds;

    internal TimedLoopInvoker(UdpKit.Master.ClientAgent @this, int timeoutMilliseconds)
    {
      this.@this = @this;
      this.timeoutMilliseconds = timeoutMilliseconds;
    }
    
    public override global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit> Invoke(global::Microsoft.FSharp.Control.FSharpMailboxProcessor<UdpKit.Master.ClientAgentMessage> inbox) {
      // Ticks are 100 ns units since year 1, the same unit that cutoff.Ticks uses in the send
      // branch, so the two values compare directly.
      return ClientAgentLoop.RunLoop(this.@this, this.timeoutMilliseconds, inbox, global::System.DateTime.UtcNow.Ticks);
    }
  }
  
  /// <summary>
  /// Exception callback for the client agent as a whole. It logs peerId with the exception, then
  /// calls terminateSelf. The bool that terminateSelf returns is discarded here, unlike in the send
  /// branch, where it is logged.
  /// </summary>
  [global::System.Serializable()]
  internal sealed class ClientErrorHandler : global::Microsoft.FSharp.Core.FSharpFunc<global::System.Exception, global::Microsoft.FSharp.Core.Unit> {
    
    [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    public UdpKit.Master.ClientAgent @this;

    internal ClientErrorHandler(UdpKit.Master.ClientAgent @this)
    {
      this.@this = @this;
    }
    
    public override global::Microsoft.FSharp.Core.Unit Invoke(global::System.Exception e) {
      // peerId is read from the agent at the time of the error, not captured when the handler is
      // built.
      global::UdpKit.UdpLog.Error("[ClientAgent] {0} Error: {1}", this.@this.peerId, e);
      this.@this.terminateSelf();
      return null;
    }
  }
  
  /// <summary>
  /// Completes the async with unit and does not call RunLoop. After the send branch finds the agent
  /// idle past the cutoff, no further TryReceive happens, and the mailbox loop ends.
  /// </summary>
  [global::System.Serializable()]
  internal sealed class SendTimeoutContinuation : global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Control.AsyncActivation<global::Microsoft.FSharp.Core.Unit>, global::Microsoft.FSharp.Control.AsyncReturn> {
    
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal SendTimeoutContinuation() {
    }
    
    public override global::Microsoft.FSharp.Control.AsyncReturn Invoke(global::Microsoft.FSharp.Control.AsyncActivation<global::Microsoft.FSharp.Core.Unit> ctxt) {
      return ctxt.OnSuccess(null);
    }
  }
  
  /// <summary>
  /// Same completion as SendTimeoutContinuation, used when protocolSend returns false. The loop
  /// ends after terminateSelf instead of waiting for another message.
  /// </summary>
  [global::System.Serializable()]
  internal sealed class SendFailedContinuation : global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Control.AsyncActivation<global::Microsoft.FSharp.Core.Unit>, global::Microsoft.FSharp.Control.AsyncReturn> {
    
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal SendFailedContinuation() {
    }
    
    public override global::Microsoft.FSharp.Control.AsyncReturn Invoke(global::Microsoft.FSharp.Control.AsyncActivation<global::Microsoft.FSharp.Core.Unit> ctxt) {
      return ctxt.OnSuccess(null);
    }
  }
  
  [global::System.Serializable()]
  internal sealed partial class LoopRestarter : global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.Unit, global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit>> {
    
    /// <summary>
    /// State captured for a restart after a TCP disconnect: the agent, the timeout and the inbox.
    /// lastActive is not captured, because Invoke takes fresh ticks.
    /// </summary>
    [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    public UdpKit.Master.ClientAgent @this;
    
    [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    public int timeoutMilliseconds;
    
    [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    public global::Microsoft.FSharp.Control.FSharpMailboxProcessor<UdpKit.Master.ClientAgentMessage> inbox;

    internal LoopRestarter(UdpKit.Master.ClientAgent @this, int timeoutMilliseconds, global::Microsoft.FSharp.Control.FSharpMailboxProcessor<UdpKit.Master.ClientAgentMessage> inbox)
    {
      this.@this = @this;
      this.timeoutMilliseconds = timeoutMilliseconds;
      this.inbox = inbox;
    }
    
    /// <summary>
    /// A TCPDisconnect counts as activity: the restarted turn gets lastActive equal to now, which
    /// postpones the send-branch idle cutoff by a full timeout.
    /// </summary>
    public override global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit> Invoke(global::Microsoft.FSharp.Core.Unit unitVar) {
      return ClientAgentLoop.RunLoop(this.@this, this.timeoutMilliseconds, this.inbox, global::System.DateTime.UtcNow.Ticks);
    }
  }
  
  /// <summary>
  /// Adapts an already built async into the unit -&gt; async function that Bind expects for its
  /// second part. Every call returns the same computation2 instance, so nothing is rebuilt between
  /// calls.
  /// </summary>
  [global::System.Serializable()]
  internal sealed class ComputationWrapper : global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.Unit, global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit>> {
    
    [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    public global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit> computation2;
    
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal ComputationWrapper(global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit> computation2) {
      this.computation2 = computation2;
    }
    
    public override global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit> Invoke(global::Microsoft.FSharp.Core.Unit unitVar0) {
      return this.computation2;
    }
  }
  
  /// <summary>
  /// Runs computation1, then runs part2 applied to its unit result, through AsyncPrimitives.Bind.
  /// The TCPDisconnect branch uses it to run releaseAgent before the delayed restart.
  /// </summary>
  [global::System.Serializable()]
  internal sealed class SequenceBinder : global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Control.AsyncActivation<global::Microsoft.FSharp.Core.Unit>, global::Microsoft.FSharp.Control.AsyncReturn> {
    
    [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    public global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit> computation1;
    
    [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    public global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.Unit, global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit>> part2;
    
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal SequenceBinder(global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit> computation1, global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.Unit, global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit>> part2) {
      this.computation1 = computation1;
      this.part2 = part2;
    }
    
    public override global::Microsoft.FSharp.Control.AsyncReturn Invoke(global::Microsoft.FSharp.Control.AsyncActivation<global::Microsoft.FSharp.Core.Unit> ctxt) {
      // If computation1 fails, Bind passes the exception to ctxt and part2 is never invoked, so
      // the loop would not restart through this path.
      return global::Microsoft.FSharp.Control.AsyncPrimitives.Bind<global::Microsoft.FSharp.Core.Unit, global::Microsoft.FSharp.Core.Unit>(ctxt, this.computation1, this.part2);
    }
  }
  
  /// <summary>
  /// Inbox callback handed to createPeerAgent. It lets the peer agent send ClientAgentMessage
  /// values back into this client's mailbox, where they are handled by MessageDispatcher like any
  /// other message. It returns unit to the caller.
  /// </summary>
  [global::System.Serializable()]
  internal sealed class PeerInboxPoster : global::Microsoft.FSharp.Core.FSharpFunc<UdpKit.Master.ClientAgentMessage, global::Microsoft.FSharp.Core.Unit> {
    
    [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    public global::Microsoft.FSharp.Control.FSharpMailboxProcessor<UdpKit.Master.ClientAgentMessage> inbox;
    
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal PeerInboxPoster(global::Microsoft.FSharp.Control.FSharpMailboxProcessor<UdpKit.Master.ClientAgentMessage> inbox) {
      this.inbox = inbox;
    }
    
    public override global::Microsoft.FSharp.Core.Unit Invoke(UdpKit.Master.ClientAgentMessage message) {
      this.inbox.Post(message);
      return null;
    }
  }
  
  /// <summary>
  /// Inbox callback given to createHostAgent. The host agent's messages back to the client arrive
  /// in the same mailbox and pass through the same dispatcher switch as peer and TCP messages.
  /// </summary>
  [global::System.Serializable()]
  internal sealed class HostInboxPoster : global::Microsoft.FSharp.Core.FSharpFunc<UdpKit.Master.ClientAgentMessage, global::Microsoft.FSharp.Core.Unit> {
    
    [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    public global::Microsoft.FSharp.Control.FSharpMailboxProcessor<UdpKit.Master.ClientAgentMessage> inbox;
    
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal HostInboxPoster(global::Microsoft.FSharp.Control.FSharpMailboxProcessor<UdpKit.Master.ClientAgentMessage> inbox) {
      this.inbox = inbox;
    }
    
    public override global::Microsoft.FSharp.Core.Unit Invoke(UdpKit.Master.ClientAgentMessage message) {
      // Same poster as PeerInboxPoster, given to the host handler.
      this.inbox.Post(message);
      return null;
    }
  }
  
  /// <summary>
  /// Completes with unit. In the PeerDisconnect branch it becomes the handled step, which
  /// RoutingSequenceBinder then sequences like the Zero results of the other payload branches.
  /// </summary>
  [global::System.Serializable()]
  internal sealed class PeerDisconnectContinuation : global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Control.AsyncActivation<global::Microsoft.FSharp.Core.Unit>, global::Microsoft.FSharp.Control.AsyncReturn> {
    
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal PeerDisconnectContinuation() {
    }
    
    public override global::Microsoft.FSharp.Control.AsyncReturn Invoke(global::Microsoft.FSharp.Control.AsyncActivation<global::Microsoft.FSharp.Core.Unit> ctxt) {
      return ctxt.OnSuccess(null);
    }
  }
  
  [global::System.Serializable()]
  internal sealed partial class ContextAssigningLoop : global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.Unit, global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit>> {
    
    /// <summary>
    /// Continuation run after each ProtocolMessage branch. It stores the message's send context on
    /// the agent, then starts the next loop turn with lastActive reset to now. These fields hold
    /// what that restart needs.
    /// </summary>
    [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    public UdpKit.Master.ClientAgent @this;
    
    [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    public int timeoutMilliseconds;
    
    [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    public global::Microsoft.FSharp.Control.FSharpMailboxProcessor<UdpKit.Master.ClientAgentMessage> inbox;
    
    [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    public UdpKit.Master.ClientAgent this0;
    
    /// <summary>
    /// The send context that arrived with the message being handled. It is written to the agent
    /// only when Invoke runs, which is after the handled step has completed.
    /// </summary>
    public AsyncSocket.ISocketSendContext newContext;

    internal ContextAssigningLoop(UdpKit.Master.ClientAgent @this, int timeoutMilliseconds, global::Microsoft.FSharp.Control.FSharpMailboxProcessor<UdpKit.Master.ClientAgentMessage> inbox, UdpKit.Master.ClientAgent this0, AsyncSocket.ISocketSendContext newContext)
    {
      this.@this = @this;
      this.timeoutMilliseconds = timeoutMilliseconds;
      this.inbox = inbox;
      this.this0 = this0;
      this.newContext = newContext;
    }
    
    public override global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit> Invoke(global::Microsoft.FSharp.Core.Unit unitVar) {
      // This write replaces context for every ProtocolMessage, including payloads that were
      // ignored or logged as unhandled. The branches that already assigned newContext write the
      // same value again here.
      this.this0.context = this.newContext;
      return ClientAgentLoop.RunLoop(this.@this, this.timeoutMilliseconds, this.inbox, global::System.DateTime.UtcNow.Ticks);
    }
  }
  
  /// <summary>
  /// Returns the stored continueLoop async for Bind. It serves the ProtocolMessage branch the way
  /// ComputationWrapper serves the TCPDisconnect branch.
  /// </summary>
  [global::System.Serializable()]
  internal sealed class ComputationReturner : global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.Unit, global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit>> {
    
    [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    public global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit> computation2;
    
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal ComputationReturner(global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit> computation2) {
      this.computation2 = computation2;
    }
    
    public override global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit> Invoke(global::Microsoft.FSharp.Core.Unit unitVar0) {
      return this.computation2;
    }
  }
  
  /// <summary>
  /// Sequences the per-payload handled step with the ContextAssigningLoop restart. Because Bind
  /// only calls part2 after handled succeeds, the context update and the new turn always come after
  /// routing.
  /// </summary>
  [global::System.Serializable()]
  internal sealed class RoutingSequenceBinder : global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Control.AsyncActivation<global::Microsoft.FSharp.Core.Unit>, global::Microsoft.FSharp.Control.AsyncReturn> {
    
    [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    public global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit> computation1;
    
    [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    public global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.Unit, global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit>> part2;
    
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal RoutingSequenceBinder(global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit> computation1, global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.Unit, global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit>> part2) {
      this.computation1 = computation1;
      this.part2 = part2;
    }
    
    public override global::Microsoft.FSharp.Control.AsyncReturn Invoke(global::Microsoft.FSharp.Control.AsyncActivation<global::Microsoft.FSharp.Core.Unit> ctxt) {
      return global::Microsoft.FSharp.Control.AsyncPrimitives.Bind<global::Microsoft.FSharp.Core.Unit, global::Microsoft.FSharp.Core.Unit>(ctxt, this.computation1, this.part2);
    }
  }
  
  /// <summary>
  /// Completes with unit after a Shutdown has been answered, without calling RunLoop. No more
  /// messages are received from the inbox after this point.
  /// </summary>
  [global::System.Serializable()]
  internal sealed class ShutdownContinuation : global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Control.AsyncActivation<global::Microsoft.FSharp.Core.Unit>, global::Microsoft.FSharp.Control.AsyncReturn> {
    
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal ShutdownContinuation() {
    }
    
    public override global::Microsoft.FSharp.Control.AsyncReturn Invoke(global::Microsoft.FSharp.Control.AsyncActivation<global::Microsoft.FSharp.Core.Unit> ctxt) {
      return ctxt.OnSuccess(null);
    }
  }
  
  /// <summary>
  /// Completes with unit after the receive timeout branch has called terminateSelf. As with
  /// shutdown, the loop does not start another turn.
  /// </summary>
  [global::System.Serializable()]
  internal sealed class TimeoutContinuation : global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Control.AsyncActivation<global::Microsoft.FSharp.Core.Unit>, global::Microsoft.FSharp.Control.AsyncReturn> {
    
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal TimeoutContinuation() {
    }
    
    public override global::Microsoft.FSharp.Control.AsyncReturn Invoke(global::Microsoft.FSharp.Control.AsyncActivation<global::Microsoft.FSharp.Core.Unit> ctxt) {
      return ctxt.OnSuccess(null);
    }
  }
  
  [global::System.Serializable()]
  internal sealed partial class MessageDispatcher : global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.FSharpOption<UdpKit.Master.ClientAgentMessage>, global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit>> {
    
    [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    public UdpKit.Master.ClientAgent @this;
    
    [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    public int timeoutMilliseconds;
    
    [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    public global::Microsoft.FSharp.Control.FSharpMailboxProcessor<UdpKit.Master.ClientAgentMessage> inbox;
    
    /// <summary>
    /// Tick count of the last inbound activity, carried from RunLoop. Only the send branch reads
    /// it, to decide whether the agent has gone idle.
    /// </summary>
    public long lastActive;
    
    [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    public UdpKit.Master.ClientAgent this0;

    internal MessageDispatcher(UdpKit.Master.ClientAgent @this, int timeoutMilliseconds, global::Microsoft.FSharp.Control.FSharpMailboxProcessor<UdpKit.Master.ClientAgentMessage> inbox, long lastActive, UdpKit.Master.ClientAgent this0)
    {
      this.@this = @this;
      this.timeoutMilliseconds = timeoutMilliseconds;
      this.inbox = inbox;
      this.lastActive = lastActive;
      this.this0 = this0;
    }
    
    public override global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit> Invoke(global::Microsoft.FSharp.Core.FSharpOption<UdpKit.Master.ClientAgentMessage> received) {
      UdpKit.Master.ClientAgentMessage message;
      // TryReceive yields None when no message arrives within timeoutMilliseconds. That case is
      // mapped to the Timeout message, so both outcomes go through the same switch.
      if ((received == null)) {
        message = UdpKit.Master.ClientAgentMessage.Timeout;
      }
      else {
        message = received.Value;
      }
      // Cases 0 to 4 match the union case casts below. The timeout produced above is handled by
      // case 5.
      switch (message.Tag) {
        case 0:
          {
            UdpKit.Master.ClientAgentMessage.Shutdown shutdown = ((UdpKit.Master.ClientAgentMessage.Shutdown)(message));
            // The reply channel comes from the sender's PostAndReply-style call. It must be
            // answered, or that caller keeps waiting until its own timeout.
            global::Microsoft.FSharp.Control.FSharpAsyncReplyChannel<bool> replyChannel = shutdown.item;
            global::UdpKit.UdpLog.Info("[ClientAgent] Received Shutdown");
            // processShutdown runs synchronously before Reply, so the caller receives its bool
            // result. The loop then ends, because ShutdownContinuation does not restart it.
            bool shutdownCleanly = this.this0.processShutdown();
            replyChannel.Reply(shutdownCleanly);
            return global::Microsoft.FSharp.Control.AsyncPrimitives.MakeAsync<global::Microsoft.FSharp.Core.Unit>(new ClientAgentLoop.ShutdownContinuation());
          }
        case 1:
          {
            UdpKit.Master.ClientAgentMessage.TCPConnect connect = ((UdpKit.Master.ClientAgentMessage.TCPConnect)(message));
            // item1 is the socket context of the new TCP connection, and item2 is the protocol
            // message that came with the connect.
            AsyncSocket.ISocketContext connectContext = connect.item1;
            UdpKit.Protocol.Message connectMessage = connect.item2;
            // processTCPConnect receives the inbox so the agent it builds can post back here. Its
            // result replaces tcpAgent before context switches to the TCP connection's context.
            this.this0.tcpAgent = this.this0.processTCPConnect(this.inbox, connectMessage, connectContext);
            this.this0.context = connectContext;
            // There is no async work left to sequence, so the branch returns the next turn
            // directly, with fresh ticks counting the connect as activity.
            return ClientAgentLoop.RunLoop(this.@this, this.timeoutMilliseconds, this.inbox, global::System.DateTime.UtcNow.Ticks);
          }
        case 2:
          {
            UdpKit.Master.ClientAgentMessage.TCPDisconnect disconnect = ((UdpKit.Master.ClientAgentMessage.TCPDisconnect)(message));
            AsyncSocket.ITCPClientAgent disconnectedAgent = disconnect.item;
            // disposeTCPAgent is called with the agent named in the message, whether or not it is
            // the current tcpAgent. Only a match clears the field, so a disconnect reported by an
            // older TCP agent leaves the current one in place.
            this.this0.disposeTCPAgent(global::Microsoft.FSharp.Core.FSharpOption<AsyncSocket.ITCPClientAgent>.Some(disconnectedAgent));
            global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit> releaseAgent;
            // The check uses F# generic equality, which calls Equals on the stored agent. tcpAgent
            // is an option, and null here means None.
            if (((this.this0.tcpAgent != null) && global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityIntrinsic<AsyncSocket.ITCPClientAgent>(disconnectedAgent, this.this0.tcpAgent.Value))) {
              this.this0.tcpAgent = null;
              // Both outcomes yield Zero. releaseAgent only carries the field update into the Bind
              // ahead of the restart.
              releaseAgent = global::Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
            }
            else {
              releaseAgent = global::Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
            }
            // Delay keeps LoopRestarter from reading UtcNow until releaseAgent has run.
            global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit> restart = global::Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<global::Microsoft.FSharp.Core.Unit>(new ClientAgentLoop.LoopRestarter(this.@this, this.timeoutMilliseconds, this.inbox));
            global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.Unit, global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit>> restartPart = new ClientAgentLoop.ComputationWrapper(restart);
            return global::Microsoft.FSharp.Control.AsyncPrimitives.MakeAsync<global::Microsoft.FSharp.Core.Unit>(new ClientAgentLoop.SequenceBinder(releaseAgent, restartPart));
          }
        case 3:
          {
            UdpKit.Master.ClientAgentMessage.ProtocolMessage protocolMessage = ((UdpKit.Master.ClientAgentMessage.ProtocolMessage)(message));
            // item2 is the send context the payload arrived on. It becomes the agent's context
            // once the message has been routed.
            AsyncSocket.ISocketSendContext newContext = protocolMessage.item2;
            UdpKit.Protocol.Message payload = protocolMessage.item1;
            // Every protocol payload is logged here before the type tests. Unhandled and ignored
            // messages therefore still appear in this log.
            UdpKit.Master.LoggingHelper.ProtocolMessage(payload, newContext);
            global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit> handled;
            // The type tests run in order, and the first match wins. The earlier branches create
            // or address specific agents, and the later groups forward to whichever agent already
            // exists.
            if (payload is UdpKit.Protocol.NetworkChannelConnect channelConnect) {
              // context is read before the assignment below, so this logs the endpoint and
              // protocol of the previous context, not of newContext.
              global::UdpKit.UdpLog.Info("[ClientAgent] NetworkChannelConnect Peer {0} {1} {2}", this.this0.peerId, this.this0.context.EndPoint, this.this0.context.Protocol);
              // The inbox is passed so the channel-connect handling can post messages back into
              // this loop.
              this.this0.processChannelConnect(this.inbox, channelConnect);
              this.this0.context = newContext;
              handled = global::Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
            }
            else if (payload is UdpKit.Protocol.PeerConnect peerConnect) {
              global::Microsoft.FSharp.Core.FSharpOption<UdpKit.Master.PeerAgent> existingPeer = this.this0.peerAgent;
              // On the first PeerConnect a peer agent is created with the inbox poster, given the
              // PeerConnect as its first message, and stored. Later PeerConnects are only
              // forwarded to the existing agent.
              if ((existingPeer == null)) {
                UdpKit.Master.PeerAgent peer = this.this0.createPeerAgent(peerConnect, new ClientAgentLoop.PeerInboxPoster(this.inbox));
                // No other message is handled between create, post and store, because the next
                // TryReceive only starts after this turn's continuation runs.
                peer.Post.Invoke(UdpKit.Master.PeerAgentMessage.NewProtocolMessage(peerConnect));
                this.this0.peerAgent = global::Microsoft.FSharp.Core.FSharpOption<UdpKit.Master.PeerAgent>.Some(peer);
                this.this0.context = newContext;
                handled = global::Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
              }
              else {
                UdpKit.Master.PeerAgent peer = existingPeer.Value;
                peer.Post.Invoke(UdpKit.Master.PeerAgentMessage.NewProtocolMessage(peerConnect));
                handled = global::Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
              }
            }
            else if (payload is UdpKit.Protocol.HostRegister hostRegister) {
              global::Microsoft.FSharp.Core.FSharpOption<UdpKit.Master.HostAgent> existingHost = this.this0.hostAgent;
              // Same pattern as PeerConnect: the first HostRegister creates and stores a host
              // agent and posts the registration to it, and later ones are forwarded to that
              // agent.
              if ((existingHost == null)) {
                UdpKit.Master.HostAgent host = this.this0.createHostAgent(hostRegister, new ClientAgentLoop.HostInboxPoster(this.inbox));
                host.Post.Invoke(UdpKit.Master.HostAgentMessage.NewProtocolMessage(hostRegister));
                this.this0.hostAgent = global::Microsoft.FSharp.Core.FSharpOption<UdpKit.Master.HostAgent>.Some(host);
                this.this0.context = newContext;
                handled = global::Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
              }
              else {
                // A repeated HostRegister does not create a second host agent. It reaches the
                // existing one, which decides what to do with it.
                UdpKit.Master.HostAgent host = existingHost.Value;
                host.Post.Invoke(UdpKit.Master.HostAgentMessage.NewProtocolMessage(hostRegister));
                handled = global::Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
              }
            }
            else if (payload is UdpKit.Protocol.CancelOutgoingSession
                || payload is UdpKit.Protocol.PeerGroupRegister
                || payload is UdpKit.Protocol.GetHostList
                || payload is UdpKit.Protocol.CallerInitiate
                || payload is UdpKit.Protocol.AddICECandidate
                || (payload is UdpKit.Protocol.EndSession && !(payload is UdpKit.Protocol.CancelIncomingSession))
                || payload is UdpKit.Protocol.RelayClientError) {
              // Peer-bound payloads. An EndSession that is also a CancelIncomingSession is
              // excluded from this group and is picked up by the host-bound test below instead.
              // With no peer agent the message is dropped with an info log, for example a
              // GetHostList that arrives before any PeerConnect.
              global::Microsoft.FSharp.Core.FSharpOption<UdpKit.Master.PeerAgent> runningPeer = this.this0.peerAgent;
              if ((runningPeer == null)) {
                // This logs the current context, not newContext, although ContextAssigningLoop
                // still switches to newContext afterwards.
                global::UdpKit.UdpLog.Info("[ClientAgent] ignoring message {0} for peer {1} from {2}:{3}; no running peer agent.", payload.MessageId, payload.PeerId, this.this0.context.Protocol, this.this0.context.EndPoint);
                handled = global::Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
              }
              else {
                UdpKit.Master.PeerAgent peer = runningPeer.Value;
                // The payload is wrapped in PeerAgentMessage.ProtocolMessage and posted. The peer
                // agent handles it on its own mailbox, so this branch does not wait for it.
                peer.Post.Invoke(UdpKit.Master.PeerAgentMessage.NewProtocolMessage(payload));
                handled = global::Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
              }
            }
            else if (payload is UdpKit.Protocol.HostStatusChange
                || payload is UdpKit.Protocol.DeviceTokenRegister
                || payload is UdpKit.Protocol.UnregisterDevice
                || payload is UdpKit.Protocol.HostGroupRegister
                || payload is UdpKit.Protocol.CalleeAccept
                || payload is UdpKit.Protocol.CancelIncomingSession) {
              // Host-bound payloads, including CancelIncomingSession. When no host agent has been
              // created by a HostRegister, they are dropped with an info log.
              global::Microsoft.FSharp.Core.FSharpOption<UdpKit.Master.HostAgent> runningHost = this.this0.hostAgent;
              if ((runningHost == null)) {
                global::UdpKit.UdpLog.Info("[ClientAgent] ignoring message {0} for peer {1} from {2}:{3}; no running host agent.", payload.MessageId, payload.PeerId, this.this0.context.Protocol, this.this0.context.EndPoint);
                handled = global::Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
              }
              else {
                UdpKit.Master.HostAgent host = runningHost.Value;
                // Posted without waiting, the same way as the peer-bound messages. Any error
                // inside the host agent does not surface in this branch.
                host.Post.Invoke(UdpKit.Master.HostAgentMessage.NewProtocolMessage(payload));
                handled = global::Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
              }
            }
            else if (payload is UdpKit.Protocol.PeerKeepAlive) {
              // The keep-alive is handled by processKeepAlive. Like every ProtocolMessage, it also
              // leads to a fresh lastActive through ContextAssigningLoop, which is what keeps the
              // send-branch idle check from firing.
              this.this0.processKeepAlive(this.inbox);
              handled = global::Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
            }
            else if (payload is UdpKit.Protocol.PeerDisconnect) {
              global::UdpKit.UdpLog.Info("[ClientAgent] PeerDisconnect: {0}", this.this0.peerId);
              // The bool from terminateSelf is not used in this branch. handled completes with
              // unit, and the branch then joins the common sequence below.
              this.this0.terminateSelf();
              handled = global::Microsoft.FSharp.Control.AsyncPrimitives.MakeAsync<global::Microsoft.FSharp.Core.Unit>(new ClientAgentLoop.PeerDisconnectContinuation());
            }
            else {
              // Unknown payload types are only logged at Warn level. The loop continues, and
              // context is still updated.
              global::UdpKit.UdpLog.Warn("[ClientAgent] Unhandled message {0} from peer {1}", payload.MessageId, payload.PeerId);
              handled = global::Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
            }
            // Delay defers ContextAssigningLoop, so its context write and its UtcNow read both
            // happen after handled has completed.
            global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit> continueLoop = global::Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<global::Microsoft.FSharp.Core.Unit>(new ClientAgentLoop.ContextAssigningLoop(this.@this, this.timeoutMilliseconds, this.inbox, this.this0, newContext));
            global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.Unit, global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit>> continuePart = new ClientAgentLoop.ComputationReturner(continueLoop);
            return global::Microsoft.FSharp.Control.AsyncPrimitives.MakeAsync<global::Microsoft.FSharp.Core.Unit>(new ClientAgentLoop.RoutingSequenceBinder(handled, continuePart));
          }
        case 5:
          {
            // Reached when a whole timeoutMilliseconds passed with no message of any kind,
            // including send requests. The agent terminates itself, and the loop ends.
            global::UdpKit.UdpLog.Info("[ClientAgent] Timeout: {0}", this.this0.peerId);
            this.this0.terminateSelf();
            return global::Microsoft.FSharp.Control.AsyncPrimitives.MakeAsync<global::Microsoft.FSharp.Core.Unit>(new ClientAgentLoop.TimeoutContinuation());
          }
        case 4:
        default:
          {
            UdpKit.Master.ClientAgentMessage.SendProtocolMessage send = ((UdpKit.Master.ClientAgentMessage.SendProtocolMessage)(message));
            // The outgoing protocol message to write to the client. It is only sent if the agent
            // has had inbound activity recently enough.
            UdpKit.Protocol.Message outgoing = send.item;
            global::System.DateTime now = global::System.DateTime.UtcNow;
            // Example: with timeoutMilliseconds 30000 and lastActive taken at 12:00:00, a send at
            // 12:00:20 has cutoff 11:59:50, lastActive is not earlier, and the message is sent. A
            // send at 12:00:45 has cutoff 12:00:15, lastActive is earlier, and the agent
            // terminates without sending.
            global::System.DateTime cutoff = now.AddMilliseconds(-this.timeoutMilliseconds);
            bool shutdownCleanly;
            // The comparison is strict, so a lastActive exactly at the cutoff still counts as
            // active. Because successful sends keep the old lastActive, a steady stream of
            // outgoing messages with nothing inbound still reaches this cutoff.
            if ((this.lastActive < cutoff.Ticks)) {
              shutdownCleanly = this.this0.terminateSelf();
              global::UdpKit.UdpLog.Info("[ClientAgent] Timeout: {0} shutdown cleanly: {1}", this.this0.peerId, shutdownCleanly);
              return global::Microsoft.FSharp.Control.AsyncPrimitives.MakeAsync<global::Microsoft.FSharp.Core.Unit>(new ClientAgentLoop.SendTimeoutContinuation());
            }
            // On success the loop continues with the unchanged lastActive. Sending never extends
            // the idle window.
            if (this.this0.protocolSend(outgoing)) {
              return ClientAgentLoop.RunLoop(this.@this, this.timeoutMilliseconds, this.inbox, this.lastActive);
            }
            // A false result from protocolSend ends the agent. The shutdown flag from
            // terminateSelf is only logged.
            shutdownCleanly = this.this0.terminateSelf();
            global::UdpKit.UdpLog.Info("[ClientAgent] Failed protocolSend: {0} shutdown cleanly: {1}", this.this0.peerId, shutdownCleanly);
            return global::Microsoft.FSharp.Control.AsyncPrimitives.MakeAsync<global::Microsoft.FSharp.Core.Unit>(new ClientAgentLoop.SendFailedContinuation());
          }
      }
    }
  }
  
  /// <summary>
  /// Binds the TryReceive result to MessageDispatcher. The option is Some when a message arrived
  /// and None when the wait timed out.
  /// </summary>
  [global::System.Serializable()]
  internal sealed class ReceiveBinder : global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Control.AsyncActivation<global::Microsoft.FSharp.Core.Unit>, global::Microsoft.FSharp.Control.AsyncReturn> {
    
    [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    public global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.FSharpOption<UdpKit.Master.ClientAgentMessage>> computation;
    
    [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    public global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.FSharpOption<UdpKit.Master.ClientAgentMessage>, global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit>> binder;
    
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal ReceiveBinder(global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.FSharpOption<UdpKit.Master.ClientAgentMessage>> computation, global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.FSharpOption<UdpKit.Master.ClientAgentMessage>, global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit>> binder) {
      this.computation = computation;
      this.binder = binder;
    }
    
    public override global::Microsoft.FSharp.Control.AsyncReturn Invoke(global::Microsoft.FSharp.Control.AsyncActivation<global::Microsoft.FSharp.Core.Unit> ctxt) {
      return global::Microsoft.FSharp.Control.AsyncPrimitives.Bind<global::Microsoft.FSharp.Core.Unit, global::Microsoft.FSharp.Core.FSharpOption<UdpKit.Master.ClientAgentMessage>>(ctxt, this.computation, this.binder);
    }
  }
  
  [global::System.Serializable()]
  internal sealed partial class ReceiveLoop : global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.Unit, global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit>> {
    
    [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    public UdpKit.Master.ClientAgent @this;
    
    [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    public int timeoutMilliseconds;
    
    [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    public global::Microsoft.FSharp.Control.FSharpMailboxProcessor<UdpKit.Master.ClientAgentMessage> inbox;
    
    public long lastActive;
    
    [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    public UdpKit.Master.ClientAgent this0;

    internal ReceiveLoop(UdpKit.Master.ClientAgent @this, int timeoutMilliseconds, global::Microsoft.FSharp.Control.FSharpMailboxProcessor<UdpKit.Master.ClientAgentMessage> inbox, long lastActive, UdpKit.Master.ClientAgent this0)
    {
      this.@this = @this;
      this.timeoutMilliseconds = timeoutMilliseconds;
      this.inbox = inbox;
      this.lastActive = lastActive;
      this.this0 = this0;
    }
    
    /// <summary>
    /// Each turn starts a new TryReceive with the full timeout, so the receive wait restarts
    /// whenever any message, including a send request, has been handled.
    /// </summary>
    public override global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit> Invoke(global::Microsoft.FSharp.Core.Unit unitVar) {
      global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.FSharpOption<UdpKit.Master.ClientAgentMessage>> receive = this.inbox.TryReceive(global::Microsoft.FSharp.Core.FSharpOption<int>.Some(this.timeoutMilliseconds));
      // lastActive is copied into the dispatcher, which is the only place it is compared against
      // the clock.
      global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.FSharpOption<UdpKit.Master.ClientAgentMessage>, global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit>> dispatch = new ClientAgentLoop.MessageDispatcher(this.@this, this.timeoutMilliseconds, this.inbox, this.lastActive, this.this0);
      return global::Microsoft.FSharp.Control.AsyncPrimitives.MakeAsync<global::Microsoft.FSharp.Core.Unit>(new ClientAgentLoop.ReceiveBinder(receive, dispatch));
    }
  }
  
  /// <summary>
  /// Exposes posting into an AutoCancelAgent's mbox as an F# function value that takes the message
  /// and returns unit.
  /// </summary>
  [global::System.Serializable()]
  internal sealed class AgentPoster : global::Microsoft.FSharp.Core.FSharpFunc<UdpKit.Master.ClientAgentMessage, global::Microsoft.FSharp.Core.Unit> {
    
    [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    public Agent.AutoCancelAgent<UdpKit.Master.ClientAgentMessage> agent;
    
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal AgentPoster(Agent.AutoCancelAgent<UdpKit.Master.ClientAgentMessage> agent) {
      this.agent = agent;
    }
    
    public override global::Microsoft.FSharp.Core.Unit Invoke(UdpKit.Master.ClientAgentMessage message) {
      // The post goes to the agent's mbox field directly.
      this.agent.mbox.Post(message);
      return null;
    }
  }
  
  /// <summary>
  /// Disposes the AutoCancelAgent through IDisposable when it is invoked with unit.
  /// </summary>
  [global::System.Serializable()]
  internal sealed class AgentDisposer : global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.Unit, global::Microsoft.FSharp.Core.Unit> {
    
    [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    public Agent.AutoCancelAgent<UdpKit.Master.ClientAgentMessage> agent;
    
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal AgentDisposer(Agent.AutoCancelAgent<UdpKit.Master.ClientAgentMessage> agent) {
      this.agent = agent;
    }
    
    public override global::Microsoft.FSharp.Core.Unit Invoke(global::Microsoft.FSharp.Core.Unit unitVar) {
      ((global::System.IDisposable)(this.agent)).Dispose();
      return null;
    }
  }
  
  /// <summary>
  /// Completes with true. HostShutdownStep uses it when no host agent is running, so an absent
  /// agent counts as a clean shutdown.
  /// </summary>
  [global::System.Serializable()]
  internal sealed class TrueContinuation : global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Control.AsyncActivation<bool>, global::Microsoft.FSharp.Control.AsyncReturn> {
    
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal TrueContinuation() {
    }
    
    public override global::Microsoft.FSharp.Control.AsyncReturn Invoke(global::Microsoft.FSharp.Control.AsyncActivation<bool> ctxt) {
      return ctxt.OnSuccess(true);
    }
  }
  
  /// <summary>
  /// Wraps the host agent's ToString as a unit -&gt; string function and passes it as an argument
  /// to the PostAndReply log line.
  /// </summary>
  [global::System.Serializable()]
  internal sealed class HostAgentStringifier : global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.Unit, string> {
    
    public UdpKit.Master.HostAgent agent;
    
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal HostAgentStringifier(UdpKit.Master.HostAgent agent) {
      this.agent = agent;
    }
    
    public override string Invoke(global::Microsoft.FSharp.Core.Unit unitVar) {
      return this.agent.ToString();
    }
  }
  
  /// <summary>
  /// Builds HostAgentMessage.Shutdown around the reply channel that PostAndTryAsyncReply creates,
  /// so the host agent can answer with a bool.
  /// </summary>
  [global::System.Serializable()]
  internal sealed class HostShutdownMessageFactory : global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Control.FSharpAsyncReplyChannel<bool>, UdpKit.Master.HostAgentMessage> {
    
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal HostShutdownMessageFactory() {
    }
    
    public override UdpKit.Master.HostAgentMessage Invoke(global::Microsoft.FSharp.Control.FSharpAsyncReplyChannel<bool> channel) {
      return UdpKit.Master.HostAgentMessage.NewShutdown(channel);
    }
  }
  
  /// <summary>
  /// Like HostAgentStringifier, but passed to the log line written after the host agent is
  /// disposed.
  /// </summary>
  [global::System.Serializable()]
  internal sealed class HostAgentLabel : global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.Unit, string> {
    
    public UdpKit.Master.HostAgent agent;
    
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal HostAgentLabel(UdpKit.Master.HostAgent agent) {
      this.agent = agent;
    }
    
    public override string Invoke(global::Microsoft.FSharp.Core.Unit unitVar) {
      return this.agent.ToString();
    }
  }
  
  /// <summary>
  /// Completes with false. HostDisposeContinuation uses it when the host gave no reply within the
  /// 5000 ms limit.
  /// </summary>
  [global::System.Serializable()]
  internal sealed class FalseContinuation : global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Control.AsyncActivation<bool>, global::Microsoft.FSharp.Control.AsyncReturn> {
    
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal FalseContinuation() {
    }
    
    public override global::Microsoft.FSharp.Control.AsyncReturn Invoke(global::Microsoft.FSharp.Control.AsyncActivation<bool> ctxt) {
      return ctxt.OnSuccess(false);
    }
  }
  
  /// <summary>
  /// Passes the host agent's own bool reply through unchanged as the result of the shutdown step.
  /// </summary>
  [global::System.Serializable()]
  internal sealed class ValueContinuation : global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Control.AsyncActivation<bool>, global::Microsoft.FSharp.Control.AsyncReturn> {
    
    public bool result;
    
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal ValueContinuation(bool result) {
      this.result = result;
    }
    
    public override global::Microsoft.FSharp.Control.AsyncReturn Invoke(global::Microsoft.FSharp.Control.AsyncActivation<bool> ctxt) {
      return ctxt.OnSuccess(this.result);
    }
  }
  
  [global::System.Serializable()]
  internal sealed partial class HostDisposeContinuation : global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.FSharpOption<bool>, global::Microsoft.FSharp.Control.FSharpAsync<bool>> {
    
    [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    public UdpKit.Master.ClientAgent @this;
    
    public UdpKit.Master.HostAgent agent;

    internal HostDisposeContinuation(UdpKit.Master.ClientAgent @this, UdpKit.Master.HostAgent agent)
    {
      this.@this = @this;
      this.agent = agent;
    }
    
    /// <summary>
    /// Runs after the reply wait. The host agent is disposed whether or not it replied, and then
    /// the option is logged. None, meaning no answer within 5000 ms, yields false, and Some b
    /// yields b.
    /// </summary>
    public override global::Microsoft.FSharp.Control.FSharpAsync<bool> Invoke(global::Microsoft.FSharp.Core.FSharpOption<bool> reply) {
      // Dispose is a unit -> unit function on the agent, and null is how unit is passed to it.
      this.agent.Dispose.Invoke(null);
      global::UdpKit.UdpLog.Info("[ClientAgent.ProcessShutdown] peerId={0} HostAgent.Dispose {1} {2}", this.@this.peerId, reply, new ClientAgentLoop.HostAgentLabel(this.agent));
      if ((reply == null)) {
        return global::Microsoft.FSharp.Control.AsyncPrimitives.MakeAsync<bool>(new ClientAgentLoop.FalseContinuation());
      }
      else {
        bool shutdownCleanly = reply.Value;
        return global::Microsoft.FSharp.Control.AsyncPrimitives.MakeAsync<bool>(new ClientAgentLoop.ValueContinuation(shutdownCleanly));
      }
    }
  }
  
  /// <summary>
  /// Binds the option-returning reply request to HostDisposeContinuation, so disposal happens only
  /// after the wait ends one way or the other.
  /// </summary>
  [global::System.Serializable()]
  internal sealed class OptionBinder : global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Control.AsyncActivation<bool>, global::Microsoft.FSharp.Control.AsyncReturn> {
    
    [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    public global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.FSharpOption<bool>> computation;
    
    [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    public global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.FSharpOption<bool>, global::Microsoft.FSharp.Control.FSharpAsync<bool>> binder;
    
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal OptionBinder(global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.FSharpOption<bool>> computation, global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.FSharpOption<bool>, global::Microsoft.FSharp.Control.FSharpAsync<bool>> binder) {
      this.computation = computation;
      this.binder = binder;
    }
    
    public override global::Microsoft.FSharp.Control.AsyncReturn Invoke(global::Microsoft.FSharp.Control.AsyncActivation<bool> ctxt) {
      return global::Microsoft.FSharp.Control.AsyncPrimitives.Bind<bool, global::Microsoft.FSharp.Core.FSharpOption<bool>>(ctxt, this.computation, this.binder);
    }
  }
  
  [global::System.Serializable()]
  internal sealed partial class HostReplyRequester : global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.Unit, global::Microsoft.FSharp.Control.FSharpAsync<bool>> {
    
    [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    public UdpKit.Master.ClientAgent @this;
    
    public UdpKit.Master.HostAgent agent;

    internal HostReplyRequester(UdpKit.Master.ClientAgent @this, UdpKit.Master.HostAgent agent)
    {
      this.@this = @this;
      this.agent = agent;
    }
    
    public override global::Microsoft.FSharp.Control.FSharpAsync<bool> Invoke(global::Microsoft.FSharp.Core.Unit unitVar) {
      // PostAndTryAsyncReply with Some 5000 waits at most five seconds and yields None on timeout
      // instead of throwing.
      global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.FSharpOption<bool>> reply = this.agent.PostAndTryAsyncReply<bool>(new ClientAgentLoop.HostShutdownMessageFactory(), global::Microsoft.FSharp.Core.FSharpOption<int>.Some(5000));
      global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.FSharpOption<bool>, global::Microsoft.FSharp.Control.FSharpAsync<bool>> onReply = new ClientAgentLoop.HostDisposeContinuation(this.@this, this.agent);
      return global::Microsoft.FSharp.Control.AsyncPrimitives.MakeAsync<bool>(new ClientAgentLoop.OptionBinder(reply, onReply));
    }
  }
  
  /// <summary>
  /// Handler for TryWith. It returns Some for every exception, so every exception is caught, logged
  /// by HandleHostShutdownError and turned into false.
  /// </summary>
  [global::System.Serializable()]
  internal sealed class ExceptionToFalseHandler : global::Microsoft.FSharp.Core.FSharpFunc<global::System.Exception, global::Microsoft.FSharp.Core.FSharpOption<global::Microsoft.FSharp.Control.FSharpAsync<bool>>> {
    
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal ExceptionToFalseHandler() {
    }
    
    public override global::Microsoft.FSharp.Core.FSharpOption<global::Microsoft.FSharp.Control.FSharpAsync<bool>> Invoke(global::System.Exception error) {
      return global::Microsoft.FSharp.Core.FSharpOption<global::Microsoft.FSharp.Control.FSharpAsync<bool>>.Some(ClientAgentLoop.HandleHostShutdownError(error));
    }
  }
  
  /// <summary>
  /// Wraps the delayed host reply request in TryWith, so an exception from posting, waiting or
  /// disposing ends in false instead of failing the whole shutdown.
  /// </summary>
  [global::System.Serializable()]
  internal sealed class TryWithWrapper : global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Control.AsyncActivation<bool>, global::Microsoft.FSharp.Control.AsyncReturn> {
    
    [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    public global::Microsoft.FSharp.Control.FSharpAsync<bool> computation;
    
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal TryWithWrapper(global::Microsoft.FSharp.Control.FSharpAsync<bool> computation) {
      this.computation = computation;
    }
    
    public override global::Microsoft.FSharp.Control.AsyncReturn Invoke(global::Microsoft.FSharp.Control.AsyncActivation<bool> ctxt) {
      return global::Microsoft.FSharp.Control.AsyncPrimitives.TryWith<bool>(ctxt, this.computation, new ClientAgentLoop.ExceptionToFalseHandler());
    }
  }
  
  [global::System.Serializable()]
  internal sealed class HostShutdownStep : global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.Unit, global::Microsoft.FSharp.Control.FSharpAsync<bool>> {
    
    [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    public UdpKit.Master.ClientAgent @this;

    internal HostShutdownStep(UdpKit.Master.ClientAgent @this)
    {
      this.@this = @this;
    }
    
    public override global::Microsoft.FSharp.Control.FSharpAsync<bool> Invoke(global::Microsoft.FSharp.Core.Unit unitVar) {
      // With no host agent the step yields true at once, and nothing is posted.
      global::Microsoft.FSharp.Core.FSharpOption<UdpKit.Master.HostAgent> runningHost = this.@this.hostAgent;
      if ((runningHost == null)) {
        return global::Microsoft.FSharp.Control.AsyncPrimitives.MakeAsync<bool>(new ClientAgentLoop.TrueContinuation());
      }
      else {
        UdpKit.Master.HostAgent agent = runningHost.Value;
        // The field is cleared before the request is built, so a later shutdown step or message
        // route finds no host agent, even if the reply never comes.
        this.@this.hostAgent = null;
        global::UdpKit.UdpLog.Info("[ClientAgent.ProcessShutdown] peerId={0} HostAgent.PostAndReply {1}", this.@this.peerId, new ClientAgentLoop.HostAgentStringifier(agent));
        // Delay means the Shutdown message is not posted until the returned async runs inside the
        // TryWith.
        global::Microsoft.FSharp.Control.FSharpAsync<bool> requestReply = global::Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<bool>(new ClientAgentLoop.HostReplyRequester(this.@this, agent));
        return global::Microsoft.FSharp.Control.AsyncPrimitives.MakeAsync<bool>(new ClientAgentLoop.TryWithWrapper(requestReply));
      }
    }
  }
  
  /// <summary>
  /// Peer counterpart of TrueContinuation. When no peer agent exists, the peer part of the shutdown
  /// counts as clean.
  /// </summary>
  [global::System.Serializable()]
  internal sealed class PeerTrueContinuation : global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Control.AsyncActivation<bool>, global::Microsoft.FSharp.Control.AsyncReturn> {
    
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal PeerTrueContinuation() {
    }
    
    public override global::Microsoft.FSharp.Control.AsyncReturn Invoke(global::Microsoft.FSharp.Control.AsyncActivation<bool> ctxt) {
      return ctxt.OnSuccess(true);
    }
  }
  
  /// <summary>
  /// Lazily produces the peer agent's ToString for the PostAndReply log line.
  /// </summary>
  [global::System.Serializable()]
  internal sealed class PeerAgentStringifier : global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.Unit, string> {
    
    public UdpKit.Master.PeerAgent agent;
    
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal PeerAgentStringifier(UdpKit.Master.PeerAgent agent) {
      this.agent = agent;
    }
    
    public override string Invoke(global::Microsoft.FSharp.Core.Unit unitVar) {
      return this.agent.ToString();
    }
  }
  
  /// <summary>
  /// Builds PeerAgentMessage.Shutdown around the reply channel, so the peer agent can answer the
  /// shutdown request with a bool.
  /// </summary>
  [global::System.Serializable()]
  internal sealed class PeerShutdownMessageFactory : global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Control.FSharpAsyncReplyChannel<bool>, UdpKit.Master.PeerAgentMessage> {
    
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal PeerShutdownMessageFactory() {
    }
    
    public override UdpKit.Master.PeerAgentMessage Invoke(global::Microsoft.FSharp.Control.FSharpAsyncReplyChannel<bool> channel) {
      return UdpKit.Master.PeerAgentMessage.NewShutdown(channel);
    }
  }
  
  /// <summary>
  /// Like PeerAgentStringifier, but used in the log line written after the peer agent is disposed.
  /// </summary>
  [global::System.Serializable()]
  internal sealed class PeerAgentLabel : global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.Unit, string> {
    
    public UdpKit.Master.PeerAgent agent;
    
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal PeerAgentLabel(UdpKit.Master.PeerAgent agent) {
      this.agent = agent;
    }
    
    public override string Invoke(global::Microsoft.FSharp.Core.Unit unitVar) {
      return this.agent.ToString();
    }
  }
  
  /// <summary>
  /// Completes with false when the peer agent did not reply within the limit.
  /// </summary>
  [global::System.Serializable()]
  internal sealed class PeerFalseContinuation : global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Control.AsyncActivation<bool>, global::Microsoft.FSharp.Control.AsyncReturn> {
    
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal PeerFalseContinuation() {
    }
    
    public override global::Microsoft.FSharp.Control.AsyncReturn Invoke(global::Microsoft.FSharp.Control.AsyncActivation<bool> ctxt) {
      return ctxt.OnSuccess(false);
    }
  }
  
  /// <summary>
  /// Passes the peer agent's reply bool through as the step result.
  /// </summary>
  [global::System.Serializable()]
  internal sealed class PeerValueContinuation : global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Control.AsyncActivation<bool>, global::Microsoft.FSharp.Control.AsyncReturn> {
    
    public bool result;
    
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal PeerValueContinuation(bool result) {
      this.result = result;
    }
    
    public override global::Microsoft.FSharp.Control.AsyncReturn Invoke(global::Microsoft.FSharp.Control.AsyncActivation<bool> ctxt) {
      return ctxt.OnSuccess(this.result);
    }
  }
  
  [global::System.Serializable()]
  internal sealed partial class PeerDisposeContinuation : global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.FSharpOption<bool>, global::Microsoft.FSharp.Control.FSharpAsync<bool>> {
    
    [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    public UdpKit.Master.ClientAgent @this;
    
    public UdpKit.Master.PeerAgent agent;

    internal PeerDisposeContinuation(UdpKit.Master.ClientAgent @this, UdpKit.Master.PeerAgent agent)
    {
      this.@this = @this;
      this.agent = agent;
    }
    
    /// <summary>
    /// The peer agent is disposed in both outcomes. A missing reply gives false, and a reply gives
    /// its own value, mirroring the host path.
    /// </summary>
    public override global::Microsoft.FSharp.Control.FSharpAsync<bool> Invoke(global::Microsoft.FSharp.Core.FSharpOption<bool> reply) {
      this.agent.Dispose.Invoke(null);
      global::UdpKit.UdpLog.Info("[ClientAgent.ProcessShutdown] peerId={0} PeerAgent.Dispose {1} {2}", this.@this.peerId, reply, new ClientAgentLoop.PeerAgentLabel(this.agent));
      if ((reply == null)) {
        return global::Microsoft.FSharp.Control.AsyncPrimitives.MakeAsync<bool>(new ClientAgentLoop.PeerFalseContinuation());
      }
      else {
        bool shutdownCleanly = reply.Value;
        return global::Microsoft.FSharp.Control.AsyncPrimitives.MakeAsync<bool>(new ClientAgentLoop.PeerValueContinuation(shutdownCleanly));
      }
    }
  }
  
  /// <summary>
  /// Binds the peer reply option to PeerDisposeContinuation.
  /// </summary>
  [global::System.Serializable()]
  internal sealed class PeerOptionBinder : global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Control.AsyncActivation<bool>, global::Microsoft.FSharp.Control.AsyncReturn> {
    
    [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    public global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.FSharpOption<bool>> computation;
    
    [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    public global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.FSharpOption<bool>, global::Microsoft.FSharp.Control.FSharpAsync<bool>> binder;
    
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal PeerOptionBinder(global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.FSharpOption<bool>> computation, global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.FSharpOption<bool>, global::Microsoft.FSharp.Control.FSharpAsync<bool>> binder) {
      this.computation = computation;
      this.binder = binder;
    }
    
    public override global::Microsoft.FSharp.Control.AsyncReturn Invoke(global::Microsoft.FSharp.Control.AsyncActivation<bool> ctxt) {
      return global::Microsoft.FSharp.Control.AsyncPrimitives.Bind<bool, global::Microsoft.FSharp.Core.FSharpOption<bool>>(ctxt, this.computation, this.binder);
    }
  }
  
  [global::System.Serializable()]
  internal sealed partial class PeerReplyRequester : global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.Unit, global::Microsoft.FSharp.Control.FSharpAsync<bool>> {
    
    [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    public UdpKit.Master.ClientAgent @this;
    
    public UdpKit.Master.PeerAgent agent;

    internal PeerReplyRequester(UdpKit.Master.ClientAgent @this, UdpKit.Master.PeerAgent agent)
    {
      this.@this = @this;
      this.agent = agent;
    }
    
    public override global::Microsoft.FSharp.Control.FSharpAsync<bool> Invoke(global::Microsoft.FSharp.Core.Unit unitVar) {
      // Waits at most 5000 ms for the peer agent's answer. A timeout yields None, not an
      // exception.
      global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.FSharpOption<bool>> reply = this.agent.PostAndTryAsyncReply<bool>(new ClientAgentLoop.PeerShutdownMessageFactory(), global::Microsoft.FSharp.Core.FSharpOption<int>.Some(5000));
      global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.FSharpOption<bool>, global::Microsoft.FSharp.Control.FSharpAsync<bool>> onReply = new ClientAgentLoop.PeerDisposeContinuation(this.@this, this.agent);
      return global::Microsoft.FSharp.Control.AsyncPrimitives.MakeAsync<bool>(new ClientAgentLoop.PeerOptionBinder(reply, onReply));
    }
  }
  
  /// <summary>
  /// Catches every exception from the peer shutdown request by always returning Some.
  /// HandlePeerShutdownError logs it and yields false.
  /// </summary>
  [global::System.Serializable()]
  internal sealed class PeerExceptionToFalseHandler : global::Microsoft.FSharp.Core.FSharpFunc<global::System.Exception, global::Microsoft.FSharp.Core.FSharpOption<global::Microsoft.FSharp.Control.FSharpAsync<bool>>> {
    
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal PeerExceptionToFalseHandler() {
    }
    
    public override global::Microsoft.FSharp.Core.FSharpOption<global::Microsoft.FSharp.Control.FSharpAsync<bool>> Invoke(global::System.Exception error) {
      return global::Microsoft.FSharp.Core.FSharpOption<global::Microsoft.FSharp.Control.FSharpAsync<bool>>.Some(ClientAgentLoop.HandlePeerShutdownError(error));
    }
  }
  
  /// <summary>
  /// Wraps the delayed peer reply request in TryWith with PeerExceptionToFalseHandler.
  /// </summary>
  [global::System.Serializable()]
  internal sealed class PeerTryWithWrapper : global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Control.AsyncActivation<bool>, global::Microsoft.FSharp.Control.AsyncReturn> {
    
    [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    public global::Microsoft.FSharp.Control.FSharpAsync<bool> computation;
    
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal PeerTryWithWrapper(global::Microsoft.FSharp.Control.FSharpAsync<bool> computation) {
      this.computation = computation;
    }
    
    public override global::Microsoft.FSharp.Control.AsyncReturn Invoke(global::Microsoft.FSharp.Control.AsyncActivation<bool> ctxt) {
      return global::Microsoft.FSharp.Control.AsyncPrimitives.TryWith<bool>(ctxt, this.computation, new ClientAgentLoop.PeerExceptionToFalseHandler());
    }
  }
  
  [global::System.Serializable()]
  internal sealed class PeerShutdownStep : global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.Unit, global::Microsoft.FSharp.Control.FSharpAsync<bool>> {
    
    [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    public UdpKit.Master.ClientAgent @this;

    internal PeerShutdownStep(UdpKit.Master.ClientAgent @this)
    {
      this.@this = @this;
    }
    
    /// <summary>
    /// With no peer agent the step yields true at once. Otherwise peerAgent is cleared before the
    /// reply request is built, so later messages for the peer are dropped by the routing in
    /// MessageDispatcher.
    /// </summary>
    public override global::Microsoft.FSharp.Control.FSharpAsync<bool> Invoke(global::Microsoft.FSharp.Core.Unit unitVar) {
      global::Microsoft.FSharp.Core.FSharpOption<UdpKit.Master.PeerAgent> runningPeer = this.@this.peerAgent;
      if ((runningPeer == null)) {
        return global::Microsoft.FSharp.Control.AsyncPrimitives.MakeAsync<bool>(new ClientAgentLoop.PeerTrueContinuation());
      }
      else {
        UdpKit.Master.PeerAgent agent = runningPeer.Value;
        global::UdpKit.UdpLog.Info("[ClientAgent.ProcessShutdown] peerId={0} PeerAgent.PostAndReply {1}", this.@this.peerId, new ClientAgentLoop.PeerAgentStringifier(agent));
        this.@this.peerAgent = null;
        // Delay defers the post of the Shutdown message until the async runs inside the TryWith.
        global::Microsoft.FSharp.Control.FSharpAsync<bool> requestReply = global::Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<bool>(new ClientAgentLoop.PeerReplyRequester(this.@this, agent));
        return global::Microsoft.FSharp.Control.AsyncPrimitives.MakeAsync<bool>(new ClientAgentLoop.PeerTryWithWrapper(requestReply));
      }
    }
  }
  
  /// <summary>
  /// Two-argument logical and over shutdown results. For example, (true, false) gives false and
  /// (true, true) gives true.
  /// </summary>
  [global::System.Serializable()]
  internal sealed class AndCombiner : global::Microsoft.FSharp.Core.OptimizedClosures.FSharpFunc<bool, bool, bool> {
    
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal AndCombiner() {
    }
    
    /// <summary>
    /// Both arguments are already evaluated when Invoke is called, so returning early on a false
    /// left skips no work.
    /// </summary>
    public override bool Invoke(bool left, bool right) {
      if (left) {
        return right;
      }
      else {
        return false;
      }
    }
  }
  
  /// <summary>
  /// Completes with false for HandleHostShutdownError, so an exception in the host shutdown reads
  /// as not clean.
  /// </summary>
  [global::System.Serializable()]
  internal sealed class HostErrorContinuation : global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Control.AsyncActivation<bool>, global::Microsoft.FSharp.Control.AsyncReturn> {
    
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal HostErrorContinuation() {
    }
    
    public override global::Microsoft.FSharp.Control.AsyncReturn Invoke(global::Microsoft.FSharp.Control.AsyncActivation<bool> ctxt) {
      return ctxt.OnSuccess(false);
    }
  }
  
  /// <summary>
  /// Completes with false for HandlePeerShutdownError.
  /// </summary>
  [global::System.Serializable()]
  internal sealed class PeerErrorContinuation : global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Control.AsyncActivation<bool>, global::Microsoft.FSharp.Control.AsyncReturn> {
    
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal PeerErrorContinuation() {
    }
    
    public override global::Microsoft.FSharp.Control.AsyncReturn Invoke(global::Microsoft.FSharp.Control.AsyncActivation<bool> ctxt) {
      return ctxt.OnSuccess(false);
    }
  }
  
  /// <summary>
  /// Exception callback for a peer agent. An error inside the peer agent is logged with this
  /// client's peerId and ends the whole client agent through terminateSelf.
  /// </summary>
  [global::System.Serializable()]
  internal sealed class PeerErrorLogger : global::Microsoft.FSharp.Core.FSharpFunc<global::System.Exception, global::Microsoft.FSharp.Core.Unit> {
    
    [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    public UdpKit.Master.ClientAgent @this;

    internal PeerErrorLogger(UdpKit.Master.ClientAgent @this)
    {
      this.@this = @this;
    }
    
    public override global::Microsoft.FSharp.Core.Unit Invoke(global::System.Exception e) {
      global::UdpKit.UdpLog.Error("[ClientAgent] {0} PeerAgent Error {1}", this.@this.peerId, e);
      this.@this.terminateSelf();
      return null;
    }
  }
  
  /// <summary>
  /// Exception callback for a host agent. As with the peer callback, a host agent error terminates
  /// the client agent, and the returned flag is not used.
  /// </summary>
  [global::System.Serializable()]
  internal sealed class HostErrorLogger : global::Microsoft.FSharp.Core.FSharpFunc<global::System.Exception, global::Microsoft.FSharp.Core.Unit> {
    
    [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    public UdpKit.Master.ClientAgent @this;

    internal HostErrorLogger(UdpKit.Master.ClientAgent @this)
    {
      this.@this = @this;
    }
    
    public override global::Microsoft.FSharp.Core.Unit Invoke(global::System.Exception e) {
      global::UdpKit.UdpLog.Error("[ClientAgent] {0} HostAgent Error {1}", this.@this.peerId, e);
      this.@this.terminateSelf();
      return null;
    }
  }
  
  /// <summary>
  /// Holds the client inbox as a ClientAgentMessage -&gt; unit function. It behaves the same way as
  /// the peer and host posters, which all post into one mailbox.
  /// </summary>
  [global::System.Serializable()]
  internal sealed class TcpInboxPoster : global::Microsoft.FSharp.Core.FSharpFunc<UdpKit.Master.ClientAgentMessage, global::Microsoft.FSharp.Core.Unit> {
    
    public global::Microsoft.FSharp.Control.FSharpMailboxProcessor<UdpKit.Master.ClientAgentMessage> inbox;
    
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal TcpInboxPoster(global::Microsoft.FSharp.Control.FSharpMailboxProcessor<UdpKit.Master.ClientAgentMessage> inbox) {
      this.inbox = inbox;
    }
    
    public override global::Microsoft.FSharp.Core.Unit Invoke(UdpKit.Master.ClientAgentMessage message) {
      // Lets the TCP receive loop post into the client inbox. Like the others, Post only enqueues.
      this.inbox.Post(message);
      return null;
    }
  }
}
}
