/*
 * Root actor of the master server. It keeps one ClientAgent per peer Guid and, for TCP peers, that
 * peer's socket context, each in a concurrent dictionary. A peer's first message finds or creates
 * its ClientAgent and forwards into it, as ProtocolMessage for datagrams or TCPConnect for TCP.
 * shutdownClient removes and disposes one peer's entries. processShutdown asks every client to
 * stop in parallel, disposes every recorded socket and replies with one combined boolean.
 */
using System;
using System.Runtime.CompilerServices;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Collections;
using static Agent;
using System.Net;
using System.Net.Sockets;
using static AsyncSocket;
using System.Collections.Concurrent;
using UdpKit.Encryption;
using UdpKit.Interfaces.Socket;
using UdpKit.Redis;
using UdpKit.PubSub;
using UdpKit.Protocol;

namespace UdpKit.Master
{
  [Serializable]
  public class MasterAgent
  {
    internal int timeoutMilliseconds;
    internal PushContext pushContext;
    internal ProtocolNetworkContext protocolContext;
    internal RedisHostPersistence hostPersistence;
    internal EventQueue<EventQueueMessage> eventQueue;
    /// <summary>
    /// Peer Guid to its client agent; entries are added by getClientAgent and removed by
    /// shutdownClient.
    /// </summary>
    internal ConcurrentDictionary<Guid, ClientAgent> clients;
    /// <summary>
    /// Peer Guid to its TCP socket context; only TCP first messages with a non-empty peer id add
    /// entries.
    /// </summary>
    internal ConcurrentDictionary<Guid, AsyncSocket.ISocketContext> clientSockets;
    internal AutoCancelAgent<MasterAgentMessage> mailbox;

    public MasterAgent(int timeoutMilliseconds, PushContext pushContext, ProtocolNetworkContext protocolContext, RedisHostPersistence hostPersistence, EventQueue<EventQueueMessage> eventQueue)
    {
      this.timeoutMilliseconds = timeoutMilliseconds;
      this.pushContext = pushContext;
      this.protocolContext = protocolContext;
      this.hostPersistence = hostPersistence;
      this.eventQueue = eventQueue;
      this.clients = new ConcurrentDictionary<Guid, ClientAgent>();
      this.clientSockets = new ConcurrentDictionary<Guid, AsyncSocket.ISocketContext>();
      // Both dictionaries are created before the mailbox starts, because the loop starter is given
      // this instance.
      this.mailbox = AutoCancelAgent<MasterAgentMessage>.Start(new AgentWorkflows.MasterAgentAsync.AgentLoopStarter(this));
    }

    /// <summary>Specialised Functions for the Agent in F#</summary>
    public FSharpFunc<MasterAgentMessage, Unit> Post
    {
      get
      {
        return new AgentWorkflows.MasterAgentAsync.AutoCancelPoster(mailbox);
      }
    }
    /// <summary>Specialised Functions for the Agent in F#</summary>
    public FSharpAsync<FSharpOption<Reply>> PostAndTryAsyncReply<Reply>(FSharpFunc<FSharpAsyncReplyChannel<Reply>, MasterAgentMessage> msgf, [Microsoft.FSharp.Core.OptionalArgument] FSharpOption<int> timeout)
    {
      return mailbox.mbox.PostAndTryAsyncReply<Reply>(msgf, timeout);
    }
    /// <summary>Specialised Functions for the Agent in F#</summary>
    public FSharpFunc<Unit, Unit> Dispose
    {
      get
      {
        return new AgentWorkflows.MasterAgentAsync.AutoCancelDisposer(mailbox);
      }
    }
    internal ClientAgent getClientAgent(Guid peerId, AsyncSocket.ISocketSendContext sendContext, FSharpFunc<MasterAgentMessage, Unit> post)
    {
      // ConcurrentDictionary may run the factory more than once under concurrent calls for one id,
      // but only one ClientAgent is stored and returned to every caller.
      return this.clients.GetOrAdd(peerId, new Func<Guid, ClientAgent>(new AgentWorkflows.MasterAgentAsync.ClientAgentFactory(this, peerId, sendContext, post).Invoke));
    }
    internal FSharpOption<ClientAgent> getAgent(Guid peerId)
    {
      ClientAgent value = null;
      if (this.clients.TryGetValue(peerId, out value))
      {
        return FSharpOption<ClientAgent>.Some(value);
      }
      // Returning null is F#'s None, so callers see an absent agent rather than an exception.
      return null;
    }
    internal void processFirstProtocolMessage(UdpKit.Protocol.Message message, AsyncSocket.ISocketSendContext sendContext, FSharpFunc<MasterAgentMessage, Unit> post)
    {
      var agent = this.getClientAgent(message.PeerId, sendContext, post);
      // The agent is created or found first, and only then is the message posted into its mailbox.
      agent.Post.Invoke(ClientAgentMessage.NewProtocolMessage(message, sendContext));
    }
    internal void processFirstTCPProtocolMessage(UdpKit.Protocol.Message message, AsyncSocket.ISocketContext socketContext, FSharpFunc<MasterAgentMessage, Unit> post)
    {
      UdpLog.Info("[MasterAgent] first TCP protocol message for {0} on {1}", new object[] { message.PeerId, socketContext.EndPoint });
      // An empty peer id still reaches an agent below, but its socket is never recorded, so
      // shutdownClient cannot dispose it by id.
      if (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityIntrinsic<Guid>(message.PeerId, System.Guid.Empty) == false)
      {
        // If a socket is already stored for this peer, ExistingSocketReplacer decides the stored
        // value from the message and the new socket.
        this.clientSockets.AddOrUpdate(message.PeerId, socketContext, new Func<Guid, AsyncSocket.ISocketContext, AsyncSocket.ISocketContext>(new AgentWorkflows.MasterAgentAsync.ExistingSocketReplacer(message, socketContext).Invoke));
      }
      // The agent comes from PeerCurrier, given this master, the peer id, the socket and the post
      // function, with the three arguments applied in one call.
      var agent = FSharpFunc<Guid, AsyncSocket.ISocketContext>.InvokeFast<FSharpFunc<MasterAgentMessage, Unit>, ClientAgent>(new AgentWorkflows.MasterAgentAsync.PeerCurrier(this), message.PeerId, socketContext, post);
      agent.Post.Invoke(ClientAgentMessage.NewTCPConnect(socketContext, message));
    }
    internal void shutdownClient(Guid id)
    {
      ClientAgent value = null;
      // The agent and the socket are removed independently, so a peer with only one of them
      // recorded is still cleaned up; a repeated id finds nothing and only logs.
      if (this.clients.TryRemove(id, out value))
      {
        value.Dispose.Invoke(null);
      }
      AsyncSocket.ISocketContext sock = null;
      if (this.clientSockets.TryRemove(id, out sock))
      {
        sock.Dispose();
      }
      UdpLog.Info("[MasterAgent.shutdownClient] id={0} active clients {1}", new object[] { id, this.clients.Count });
    }
    internal void processShutdown(FSharpAsyncReplyChannel<bool> replyTo)
    {
      // Every client's shutdown request runs in parallel, and RunSynchronously blocks until all
      // have answered; each answer is an option, so a missing reply stays distinguishable.
      var resultArr = Microsoft.FSharp.Control.FSharpAsync.RunSynchronously<FSharpOption<bool>[]>(Microsoft.FSharp.Control.FSharpAsync.Parallel<FSharpOption<bool>>(Microsoft.FSharp.Collections.SeqModule.Map<ClientAgent, FSharpAsync<FSharpOption<bool>>>(new AgentWorkflows.MasterAgentAsync.ShutdownRequestStarter(), this.clients.Values)), null, null);
      // Sockets are disposed after all client shutdowns return, but they remain in the dictionary.
      Microsoft.FSharp.Collections.SeqModule.Iterate<AsyncSocket.ISocketContext>(new AgentWorkflows.MasterAgentAsync.SocketDisposeFunc(), this.clientSockets.Values);
      // The fold starts from true, so with no clients the reply is true.
      replyTo.Reply(Microsoft.FSharp.Collections.SeqModule.Fold<FSharpOption<bool>, bool>(new AgentWorkflows.MasterAgentAsync.ValidReplyCombiner(), true, resultArr));
    }
  }
}
