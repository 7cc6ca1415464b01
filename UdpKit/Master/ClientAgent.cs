/*
 * Per-peer actor on the master server. It keeps one peer's network, persistence, event-queue and
 * push contexts, and it starts its own mailbox when it is constructed. The internal handlers take
 * the running mailbox as a parameter and answer by posting messages back into it. They also build
 * PeerAgent and HostAgent children that share this agent's contexts, and they replace the TCP
 * agent when a TCP connection arrives. terminateSelf tears the peer down in a fixed order:
 * encryptor removal, then child shutdown, then a ShutDownClient notice to the parent.
 */
using System;
using System.Runtime.CompilerServices;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Collections;
using static Agent;
using System.Net;
using UdpKit.Redis;
using UdpKit.PubSub;

namespace UdpKit.Master
{
  [Serializable]
  public class ClientAgent
  {
    internal PushContext pushContext;
    internal ProtocolNetworkContext protocolContext;
    internal Guid peerId;
    /// <summary>
    /// Posting function of the owning master agent; terminateSelf uses it to report this peer's
    /// shutdown.
    /// </summary>
    internal FSharpFunc<MasterAgentMessage, Unit> parentPost;
    internal RedisHostPersistence hostPersistence;
    internal EventQueue<EventQueueMessage> eventQueue;
    /// <summary>
    /// Send context of the connection that created this agent; both outgoing sends and encryptor
    /// removal go through it.
    /// </summary>
    internal AsyncSocket.ISocketSendContext context;
    /// <summary>
    /// These three are F# options, where None is represented as null, so a null check means the
    /// child is absent.
    /// </summary>
    internal FSharpOption<PeerAgent> peerAgent;
    internal FSharpOption<HostAgent> hostAgent;
    internal FSharpOption<AsyncSocket.ITCPClientAgent> tcpAgent;
    internal AutoCancelAgent<ClientAgentMessage> mailbox;

    public ClientAgent(Guid peerId, AsyncSocket.ISocketSendContext context, ProtocolNetworkContext protocolContext, RedisHostPersistence hostPersistence, EventQueue<EventQueueMessage> eventQueue, PushContext pushContext, int timeoutMilliseconds, FSharpFunc<MasterAgentMessage, Unit> parentPost)
    {
      this.pushContext = pushContext;
      this.protocolContext = protocolContext;
      this.peerId = peerId;
      this.parentPost = parentPost;
      this.hostPersistence = hostPersistence;
      this.eventQueue = eventQueue;
      this.context = context;
      // The mailbox begins running inside the constructor, before the error handler is attached on
      // the next line; the loop object gets this instance and the timeout.
      this.mailbox = AutoCancelAgent<ClientAgentMessage>.Start(new AgentWorkflows.ClientAgentLoop.TimedLoopInvoker(this, timeoutMilliseconds));
      this.mailbox.AddErrorHandler.Invoke(new AgentWorkflows.ClientAgentLoop.ClientErrorHandler(this));
    }

    /// <summary>Specialised Functions for the Agent in F#</summary>
    public FSharpFunc<ClientAgentMessage, Unit> Post
    {
      get
      {
        // Each read of Post builds a new wrapper, but every wrapper targets the same mailbox.
        return new AgentWorkflows.ClientAgentLoop.AgentPoster(mailbox);
      }
    }
    /// <summary>Specialised Functions for the Agent in F#</summary>
    public FSharpAsync<FSharpOption<Reply>> PostAndTryAsyncReply<Reply>(FSharpFunc<FSharpAsyncReplyChannel<Reply>, ClientAgentMessage> msgf, [Microsoft.FSharp.Core.OptionalArgument] FSharpOption<int> timeout)
    {
      return mailbox.mbox.PostAndTryAsyncReply<Reply>(msgf, timeout);
    }
    /// <summary>Specialised Functions for the Agent in F#</summary>
    public FSharpFunc<Unit, Unit> Dispose
    {
      get
      {
        return new AgentWorkflows.ClientAgentLoop.AgentDisposer(mailbox);
      }
    }
    /// <summary>
    /// The result is not sent here; it is posted as SendProtocolMessage to the given mailbox, so
    /// the send happens when that message is processed.
    /// </summary>
    internal void processChannelConnect(FSharpMailboxProcessor<ClientAgentMessage> agent, UdpKit.Protocol.NetworkChannelConnect message)
    {
      agent.Post(ClientAgentMessage.NewSendProtocolMessage(ProtocolMessageTranslation.BuildNetworkChannelConnectResult(protocolContext, message)));
    }
    internal void processKeepAlive(FSharpMailboxProcessor<ClientAgentMessage> agent)
    {
      UdpLog.Info("[Protocol.PeerKeepAlive] Peer {0} keep alive received", new object[] { this.peerId });
      // Each keep-alive gets a newly created PeerKeepAliveAck, queued through the mailbox like
      // other outgoing messages.
      agent.Post(ClientAgentMessage.NewSendProtocolMessage(this.protocolContext.CreateMessage<UdpKit.Protocol.PeerKeepAliveAck>()));
    }
    internal void disposeTCPAgent(FSharpOption<AsyncSocket.ITCPClientAgent> tcpAgent)
    {
      UdpLog.Info("[ClientAgent] disposeTCPAgent for {0}", new object[] { this.peerId });
      // A None option arrives as null, so this exits before the Value access that would otherwise
      // throw.
      if (tcpAgent == null)
      {
        UdpLog.Info("[ClientAgent] disposeTCPAgent no agent exists for {0}", new object[] { this.peerId });
        return;
      }
      var agent = tcpAgent.Value;
      UdpLog.Info("[ClientAgent] TCP Agent clean up for {0}", new object[] { this.peerId });
      // A failing Dispose is logged as a warning and swallowed, so callers such as processShutdown
      // and processTCPConnect carry on.
      try
      {
        agent.Dispose();
      }
      catch (Exception ex)
      {
        UdpLog.Warn("[ClientAgent] TCP Agent clean up failed with: {0} for {1}", new object[] { ex, this.peerId });
      }
    }
    /// <summary>
    /// The TCP agent is disposed first, then the host and peer shutdown steps run. The result is
    /// the fold of their two booleans.
    /// </summary>
    internal bool processShutdown()
    {
      UdpLog.Info("[ClientAgent] Shutting down peerId={0}", new object[] { this.peerId });
      this.disposeTCPAgent(this.tcpAgent);
      var hostShutdown = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<bool>(new AgentWorkflows.ClientAgentLoop.HostShutdownStep(this));
      var peerShutdown = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<bool>(new AgentWorkflows.ClientAgentLoop.PeerShutdownStep(this));
      // Parallel runs both steps concurrently, with results in array order peer then host;
      // RunSynchronously blocks this thread until both finish.
      var array = Microsoft.FSharp.Control.FSharpAsync.RunSynchronously<bool[]>(Microsoft.FSharp.Control.FSharpAsync.Parallel<bool>(new FSharpAsync<bool>[] { peerShutdown, hostShutdown }), null, null);
      // Folding starts from true over exactly two elements, one per shutdown step.
      var result = Microsoft.FSharp.Collections.SeqModule.Fold<bool, bool>(new AgentWorkflows.ClientAgentLoop.AndCombiner(), true, array);
      UdpLog.Info("[ClientAgent.ProcessShutdown] peerId={0} Response={1}", new object[] { this.peerId, result });
      return result;
    }
    internal bool terminateSelf()
    {
      // The peer's encryptor is removed before the children are shut down, and the parent is
      // notified only afterwards.
      this.context.RemoveEncryptor(this.peerId);
      bool success = this.processShutdown();
      // The parent is notified whether or not shutdown succeeded; success only changes which log
      // level records it.
      this.parentPost.Invoke(MasterAgentMessage.NewShutDownClient(this.peerId));
      if (success) 
      {
        UdpLog.Info("[ClientAgent] Client {0} cleanly shutdown.", new object[] { this.peerId });
      }
      else 
      {
        UdpLog.Error("[ClientAgent] Client {0} poorly shutdown or error.", new object[] { this.peerId });
      }
      return success;
    }
    internal PeerAgent createPeerAgent(UdpKit.Protocol.PeerConnect msg, FSharpFunc<ClientAgentMessage, Unit> postback)
    {
      UdpLog.Info("[ClientAgent] CreatePeerAgent {0}", new object[] { msg.PeerId });
      // Each child gets its own subscriber and publisher connection from the shared event queue,
      // plus the postback it can use to reach this agent.
      var agent = new PeerAgent(msg.PeerId, this.protocolContext, this.hostPersistence, this.eventQueue.ConnectAsSubscriber(), this.eventQueue.ConnectAsPublisher(), this.pushContext, postback);
      agent.mailbox.AddErrorHandler.Invoke(new AgentWorkflows.ClientAgentLoop.PeerErrorLogger(this));
      return agent;
    }
    internal HostAgent createHostAgent(UdpKit.Protocol.HostRegister msg, FSharpFunc<ClientAgentMessage, Unit> postback)
    {
      UdpLog.Info("[ClientAgent] CreateHostAgent {0}", new object[] { msg.PeerId });
      // SessionNumber from the register message is widened to long for the HostAgent constructor.
      var agent = new HostAgent(msg.PeerId, (long)(msg.SessionNumber), this.protocolContext, this.hostPersistence, this.eventQueue.ConnectAsSubscriber(), this.eventQueue.ConnectAsPublisher(), postback);
      agent.mailbox.AddErrorHandler.Invoke(new AgentWorkflows.ClientAgentLoop.HostErrorLogger(this));
      return agent;
    }
    internal FSharpOption<AsyncSocket.ITCPClientAgent> processTCPConnect(FSharpMailboxProcessor<ClientAgentMessage> inbox, UdpKit.Protocol.Message msg, AsyncSocket.ISocketContext socket)
    {
      // Any previous TCP agent is disposed before the new one is built, so a reconnect on a fresh
      // socket replaces it.
      this.disposeTCPAgent(this.tcpAgent);
      var agent = new TcpClientAgentProcess(this.peerId, socket, this.protocolContext, new AgentWorkflows.ClientAgentLoop.TcpInboxPoster(inbox));
      UdpLog.Info("[ClientAgent] TCPAgent started on {0}", new object[] { socket.EndPoint });
      // The message that opened the TCP connection is re-posted as an ordinary ProtocolMessage,
      // tagged with the new socket, so normal handling processes it.
      inbox.Post(ClientAgentMessage.NewProtocolMessage(msg, socket));
      UdpLog.Info("[ClientAgent] TCP peer started on {0}", new object[] { socket.EndPoint });
      return FSharpOption<AsyncSocket.ITCPClientAgent>.Some(agent);
    }
    internal bool protocolSend(UdpKit.Protocol.Message msg)
    {
      LoggingHelper.ProtocolMessage(msg, this.context);
      try 
      {
        // FakeResponseContext pairs this peer's id with the stored send context, so the reply goes
        // out addressed to this peer.
        this.protocolContext.Send(msg, new AsyncSocket.FakeResponseContext(this.peerId, this.context));
        return true;
      }
      catch (Exception ex)
      {
        UdpLog.Error(ex.ToString(), new object[] { });
        return false;
      }
    }
  }
}
