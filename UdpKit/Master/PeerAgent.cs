/*
 * Runs one connected peer's side of the master server as a mailbox agent. Protocol messages from
 * the client and events from the pub/sub queue are handled by the process methods. Each reply to
 * the client goes out through parentPost as a SendProtocolMessage. Call setup, ICE candidates,
 * cancels and errors are published to the remote peer's channel, and push notifications to the
 * push channel, after a host lookup in Redis-backed persistence. The agent subscribes to its own
 * peer channel on PeerConnect and to one group channel per PeerGroupRegister, and
 * unsubscribeEvents drops those channels again during processShutdown.
 */
using static Agent;
using AgentWorkflows;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using System;
using System.Collections.Generic;
using UdpKit;
using UdpKit.Master;
using UdpKit.Master.Messages;
using UdpKit.Master.Models;
using UdpKit.PubSub;
using UdpKit.PubSub.Messages;
using UdpKit.Redis;

namespace UdpKit.Master
{
    /// <summary>
    /// Holds the per-peer state that the receive loop closure, the error handler and the process
    /// methods share through the this reference passed to them.
    /// </summary>
    [CompilationMapping(SourceConstructFlags.Closure)]
    [Serializable]
    public class PeerAgent
    {
        internal PushContext pushContext;

        internal ProtocolNetworkContext protocolContext;

        internal Guid peerId;

        /// <summary>
        /// Each process method wraps its outgoing protocol message in
        /// ClientAgentMessage.NewSendProtocolMessage and invokes this, so every reply to the client
        /// passes through the parent agent.
        /// </summary>
        internal FSharpFunc<ClientAgentMessage, Unit> parentPost;

        internal RedisHostPersistence hostPersistence;

        internal EventQueueBroadcaster<EventQueueMessage> eventPublisher;

        internal EventQueueListener<EventQueueMessage> eventListener;

        internal string username;

        /// <summary>
        /// Group ids whose channels unsubscribeEvents drops and whose hosts processHostListRequest
        /// sends. It starts empty, and processGroupRegister does not add to it itself.
        /// </summary>
        internal FSharpList<Guid> groups;

        internal AutoCancelAgent<PeerAgentMessage> mailbox;

        public PeerAgent(Guid peerId, ProtocolNetworkContext protocolContext, RedisHostPersistence hostPersistence, EventQueueListener<EventQueueMessage> eventListener, EventQueueBroadcaster<EventQueueMessage> eventPublisher, PushContext pushContext, FSharpFunc<ClientAgentMessage, Unit> parentPost)
        {
            this.pushContext = pushContext;
            this.protocolContext = protocolContext;
            this.peerId = peerId;
            this.parentPost = parentPost;
            this.hostPersistence = hostPersistence;
            this.eventPublisher = eventPublisher;
            this.eventListener = eventListener;
            this.groups = FSharpList<Guid>.Empty;
            // Started only after the other constructor fields are set, because the receive loop
            // closure is built over this and can reach them as soon as the mailbox starts.
            this.mailbox = AutoCancelAgent<PeerAgentMessage>.Start(new PeerAgentWorkflows.ReceiveLoopClosure(this));
            // The error handler is built over this agent, so it can reach the same subscriptions
            // that unsubscribeEvents drops.
            this.mailbox.AddErrorHandler.Invoke(new PeerAgentWorkflows.UnsubscribeOnErrorHandler(this));
        }

        public FSharpFunc<FSharpFunc<Exception, Unit>, Unit> AddErrorHandler
        {
            get
            {
                return this.mailbox.AddErrorHandler;
            }
        }

        public FSharpFunc<PeerAgentMessage, Unit> Post
        {
            get
            {
                // A new function object is built on each read, but every one of them posts into
                // the same mailbox.
                return new PeerAgentWorkflows.AgentPostFunction(this.mailbox);
            }
        }

        public FSharpAsync<FSharpOption<Reply>> PostAndTryAsyncReply<Reply>(FSharpFunc<FSharpAsyncReplyChannel<Reply>, PeerAgentMessage> buildMessage, [OptionalArgument] FSharpOption<int> timeout)
        {
            // Yields None instead of a reply when the timeout, in milliseconds, passes before the
            // handler replies, as F# mailbox PostAndTryAsyncReply does.
            return this.mailbox.mbox.PostAndTryAsyncReply<Reply>(buildMessage, timeout);
        }

        public FSharpFunc<Unit, Unit> Dispose
        {
            get
            {
                return new PeerAgentWorkflows.AgentDisposeFunction(this.mailbox);
            }
        }

        /// <summary>
        /// Push is offered only when push is enabled, the host's device has a push platform (not Unknown), and
        /// persistence says the host still owns its device token. This keeps a notification from
        /// going to a token that has moved to another host.
        /// </summary>
        internal bool pushAvailable(Host host)
        {
            if (this.pushContext.enabledFlag)
            {
                DeviceToken.DeviceOS deviceOS = host.DeviceOS;
                if (!deviceOS.Equals(DeviceToken.DeviceOS.Unknown))
                {
                    return this.hostPersistence.IsHostDeviceTokenCurrentOwner.Invoke(host);
                }
            }
            return false;
        }

        /// <summary>
        /// Copies the host fields the protocol carries into a UdpSession; used for host lists,
        /// single host updates and the online check in processCallerInitiate.
        /// </summary>
        internal UdpSession getUdpSession(Host host)
        {
            return new UdpSession(host.Id, host.LastSeen, host.ProtocolToken, host.Name, host.Status, host.ApplicationId, host.ApplicationVersion);
        }

        internal void sendMultiHostInfos(IEnumerable<Host> hostList)
        {
            // Pushing onto a Stack reverses the order, so hosts go out last-first: for hosts A, B,
            // C, the first message is offered C before B and A.
            Stack<Host> stack = new Stack<Host>(hostList);
            UdpLog.Debug("[PeerAgent.sendMultiHostInfos] Sending {0} hosts in MultiHostInfo packets", new object[]
            {
                stack.Count
            });
            // Each pass of the outer loop fills and sends one MultiHostInfo; an empty hostList
            // sends no message at all.
            while (stack.Count > 0)
            {
                UdpKit.Protocol.MultiHostInfo multiHostInfo = this.protocolContext.CreateMessage<UdpKit.Protocol.MultiHostInfo>();
                while (true)
                {
                    bool hostAdded;
                    if (stack.Count > 0)
                    {
                        // Peek rather than Pop, so a host the current message refuses stays on the
                        // stack and becomes the first entry of the next message.
                        hostAdded = multiHostInfo.AddHost(this.getUdpSession(stack.Peek()));
                    }
                    else
                    {
                        hostAdded = false;
                    }
                    if (!hostAdded)
                    {
                        break;
                    }
                    // Removed only after AddHost accepted it. If AddHost accepts two hosts and
                    // refuses the third, that third host starts the next message.
                    stack.Pop();
                }
                // Sent once AddHost refuses or the stack runs out, whichever comes first.
                this.parentPost.Invoke(ClientAgentMessage.NewSendProtocolMessage(multiHostInfo));
            }
        }

        /// <summary>
        /// Sends the peer every host in the given groups that was seen within the last 14 days,
        /// after ExcludeHostById drops this peer's own host.
        /// </summary>
        internal void sendOtherHostsInGroups(IEnumerable<Guid> groups)
        {
            FSharpFunc<Host, FSharpOption<Host>> otherHostsFilter = PeerAgentWorkflows.ExcludeHostById(this.peerId);
            // Ticks of the moment 14 days before now in UTC; HostNewerThanFilter is built from
            // this value.
            long cutoffTicks = DateTime.UtcNow.Subtract(TimeSpan.FromDays(14)).Ticks;
            FSharpFunc<Host, FSharpOption<Host>> recentHostsFilter = new PeerAgentWorkflows.HostNewerThanFilter(cutoffTicks);
            // One persistence call covers every group in the list.
            Host[] hosts = this.hostPersistence.GetHostList.Invoke(groups);
            UdpLog.Debug("[PeerAgent.sendOtherHostsInGroups] Found {0} hosts", new object[]
            {
                hosts.Length
            });
            // The recent filter runs first and its output feeds ExcludeHostById. SeqModule.Choose
            // is lazy, so both filters run again each time hostList is enumerated.
            IEnumerable<Host> hostList = SeqModule.Choose<Host, Host>(otherHostsFilter, SeqModule.Choose<Host, Host>(recentHostsFilter, hosts));
            // SeqModule.Length enumerates the filtered sequence once for this log line. The Stack
            // built in sendMultiHostInfos enumerates it a second time.
            UdpLog.Info("[PeerAgent.sendOtherHostsInGroups] Sending filtered list of {0} hosts", new object[]
            {
                SeqModule.Length<Host>(hostList)
            });
            this.sendMultiHostInfos(hostList);
        }

        [CompilationArgumentCounts(new int[]
        {
            1,
            1
        })]
        internal void processPeerConnect(FSharpMailboxProcessor<PeerAgentMessage> agent, UdpKit.Protocol.PeerConnect connectMessage)
        {
            UdpLog.Info("[PeerAgent.Protocol.PeerConnect] Peer {0} connected as user \"{1}\"", new object[]
            {
                this.peerId,
                connectMessage.UserFullName
            });
            // Events on this peer's channel are translated and posted back into this agent's own
            // mailbox, so they are handled like any other PeerAgentMessage.
            FSharpFunc<string, FSharpFunc<EventQueueMessage, Unit>> action = new PeerAgentWorkflows.AgentEventForwarder(this.peerId, new PeerAgentWorkflows.PeerEventTranslator(), new PeerAgentWorkflows.PeerAgentPoster(agent));
            // Subscribes before the Ack is sent, so the subscription is already in place by the
            // time the client sees the Ack.
            this.eventListener.Subscribe(ChannelBuilder.PeerChannel(this.peerId), action);
            this.parentPost.Invoke(ClientAgentMessage.NewSendProtocolMessage(this.protocolContext.CreateAckMessage<UdpKit.Protocol.Ack>(connectMessage)));
        }

        [CompilationArgumentCounts(new int[]
        {
            1,
            1
        })]
        internal Guid processGroupRegister(FSharpMailboxProcessor<PeerAgentMessage> agent, UdpKit.Protocol.PeerGroupRegister registerMessage)
        {
            UdpLog.Info("[PeerAgent.Protocol.PeerGroupRegister] Registering group {0} for peer {1}", new object[]
            {
                registerMessage.GroupId,
                this.peerId
            });
            // The group forwarder is given a GuidInequalityPredicate built from this peer's id and
            // posts into this agent's mailbox.
            FSharpFunc<string, FSharpFunc<EventQueueMessage, Unit>> action = new PeerAgentWorkflows.GroupEventForwarder(this.peerId, new PeerAgentWorkflows.GroupEventTranslator(new PeerAgentWorkflows.GuidInequalityPredicate(this.peerId)), new PeerAgentWorkflows.PeerAgentMessagePoster(agent));
            this.eventListener.Subscribe(ChannelBuilder.GroupChannel(registerMessage.GroupId), action);
            this.parentPost.Invoke(ClientAgentMessage.NewSendProtocolMessage(this.protocolContext.CreateAckMessage<UdpKit.Protocol.Ack>(registerMessage)));
            // A one-element list, so only the hosts of the group just registered are sent, not
            // those of groups registered earlier.
            FSharpList<Guid> groups = FSharpList<Guid>.Cons(registerMessage.GroupId, FSharpList<Guid>.Empty);
            this.sendOtherHostsInGroups(groups);
            // The registered group id is returned to the caller; this method leaves groups
            // unchanged.
            return registerMessage.GroupId;
        }

        internal void processHostUpdate(HostUpdate message)
        {
            UdpLog.Info("[AgentMessage.HostUpdate] Peer {0} received notification of host {1} update", new object[]
            {
                this.peerId,
                message.hostKey
            });
            // An F# None option is null at runtime, which is what the check below tests for.
            FSharpOption<Host> hostOption = this.hostPersistence.FindHost(message.hostKey);
            if (hostOption == null)
            {
                UdpLog.Error("[PeerAgent.processHostUpdate] Host not found {0}", new object[]
                {
                    message.hostKey
                });
                // No message goes to the client when the host is missing; only the error is
                // logged.
                return;
            }
            Host host = hostOption.Value;
            // A single HostInfo carries the updated host, unlike the batched MultiHostInfo used
            // for lists.
            UdpKit.Protocol.HostInfo hostInfo = this.protocolContext.CreateMessage<UdpKit.Protocol.HostInfo>();
            hostInfo.Host = this.getUdpSession(host);
            this.parentPost.Invoke(ClientAgentMessage.NewSendProtocolMessage(hostInfo));
        }

        internal void processHostDisconnect(UdpKit.Master.Messages.HostDisconnect message)
        {
            UdpLog.Info("[AgentMessage.HostDisconnect] Peer {0} received notification of host {1} disconnect", new object[]
            {
                this.peerId,
                message.hostKey
            });
            UdpKit.Protocol.HostDisconnected hostDisconnected = this.protocolContext.CreateMessage<UdpKit.Protocol.HostDisconnected>();
            // Only the host id is forwarded; no persistence lookup is needed for a disconnect.
            hostDisconnected.DisconnectedHostId = message.hostKey;
            this.parentPost.Invoke(ClientAgentMessage.NewSendProtocolMessage(hostDisconnected));
        }

        internal void processHostListRequest(UdpKit.Protocol.GetHostList requestMessage)
        {
            UdpLog.Info("[Protocol.GetHostList] Host list requested by peer {0}", new object[]
            {
                this.peerId
            });
            // Acked first, then the hosts of every group in groups are sent in one or more
            // MultiHostInfo messages.
            this.parentPost.Invoke(ClientAgentMessage.NewSendProtocolMessage(this.protocolContext.CreateAckMessage<UdpKit.Protocol.Ack>(requestMessage)));
            this.sendOtherHostsInGroups(this.groups);
        }

        internal void processEndSession(UdpKit.Master.Messages.EndSession message)
        {
            UdpLog.Info("[AgentMessage.CancelCallSession] from: {0} {1} {2}", new object[]
            {
                message.remotePeerKey,
                message.callSessionKey,
                message.terminationReason
            });
            // Turns an EndSession event received from another peer into a protocol EndSession for
            // this client, copying the sender, the session id and the reason.
            UdpKit.Protocol.EndSession endSession = this.protocolContext.CreateMessage<UdpKit.Protocol.EndSession>();
            endSession.RemotePeerId = message.remotePeerKey;
            endSession.CallSessionId = message.callSessionKey;
            endSession.Reason = message.terminationReason;
            this.parentPost.Invoke(ClientAgentMessage.NewSendProtocolMessage(endSession));
        }

        internal void processSendEndSession(UdpKit.Protocol.EndSession endSessionMessage)
        {
            UdpLog.Info("[Protocol.EndSession] Peer {0} sending cancel session {1}", new object[]
            {
                this.peerId,
                endSessionMessage.CallSessionId
            });
            // Published to the remote peer's channel with this peer as the sender. Unlike
            // processCancelOutgoingSession, there is no host lookup and no push.
            this.eventPublisher.Publish(ChannelBuilder.PeerChannel(endSessionMessage.RemotePeerId), EventQueueMessage.NewEndSession(new UdpKit.PubSub.Messages.EndSession(endSessionMessage.CallSessionId, this.peerId, endSessionMessage.Reason)));
            this.parentPost.Invoke(ClientAgentMessage.NewSendProtocolMessage(this.protocolContext.CreateAckMessage<UdpKit.Protocol.Ack>(endSessionMessage)));
        }

        /// <summary>
        /// The cancel always reaches the remote peer's channel when the host exists. A push cancel
        /// is added when push is available and a push went out for this call session. The Ack is
        /// sent even when the host is not found.
        /// </summary>
        internal void processCancelOutgoingSession(UdpKit.Protocol.CancelOutgoingSession cancelSessionMessage)
        {
            UdpLog.Info("[Protocol.CancelOutgoingSession] Peer {0} sending cancel session {1}", new object[]
            {
                this.peerId,
                cancelSessionMessage.CallSessionId
            });
            // Looked up only to decide on the push cancel; when the host is missing, nothing is
            // published.
            FSharpOption<Host> hostOption = this.hostPersistence.FindHost(cancelSessionMessage.RemotePeerId);
            if (hostOption == null)
            {
                UdpLog.Error("[PeerAgent.processCancelOutGoingSession] Host not found {0}", new object[]
                {
                    cancelSessionMessage.RemotePeerId
                });
            }
            else
            {
                Host host = hostOption.Value;
                bool canPush = this.pushAvailable(host);
                // Cancels the push that CallerInitiate sent for this session, whatever the
                // callee's state is now.
                bool pushWasSent = this.pushContext.pushLookupStore.HasNotificationBeenSent(cancelSessionMessage.CallSessionId, cancelSessionMessage.RemotePeerId);
                if (canPush && pushWasSent)
                {
                    UdpLog.Info("[Protocol.CancelOutgoingSession] Dispatched CallCancelNotification to PushService DeviceOS={0} DeviceToken={1}", new object[]
                    {
                        host.DeviceOS,
                        Util.BytesToHex(host.DeviceToken)
                    });
                    this.eventPublisher.Publish(this.pushContext.channelName, EventQueueMessage.NewPushCallCancelNotification(new PushCallCancelNotification(host.ApplicationId, host.DeviceOS, host.DeviceToken, cancelSessionMessage.CallSessionId, cancelSessionMessage.PeerId)));
                }
                // Published whether or not a push cancel went out, with this peer's id as the
                // sender.
                this.eventPublisher.Publish(ChannelBuilder.PeerChannel(cancelSessionMessage.RemotePeerId), EventQueueMessage.NewEndSession(new UdpKit.PubSub.Messages.EndSession(cancelSessionMessage.CallSessionId, this.peerId, cancelSessionMessage.Reason)));
            }
            this.parentPost.Invoke(ClientAgentMessage.NewSendProtocolMessage(this.protocolContext.CreateAckMessage<UdpKit.Protocol.Ack>(cancelSessionMessage)));
        }

        [CompilationArgumentCounts(new int[]
        {
            1,
            1
        })]
        internal void processCallerInitiate(FSharpMailboxProcessor<PeerAgentMessage> agent, UdpKit.Protocol.CallerInitiate callerInitiateMessage)
        {
            UdpLog.Info("[Protocol.CallerInitiate] Peer {0} sending SDP and requesting call initiation to host {1}", new object[]
            {
                this.peerId,
                callerInitiateMessage.RemotePeerId
            });
            // A missing callee skips both the push and the channel publish, but the Ack below is
            // still sent.
            FSharpOption<Host> hostOption = this.hostPersistence.FindHost(callerInitiateMessage.RemotePeerId);
            if (hostOption == null)
            {
                UdpLog.Error("[Protocol.processCallerInitiate] Host not found {0}", new object[]
                {
                    callerInitiateMessage.RemotePeerId
                });
            }
            else
            {
                Host host = hostOption.Value;
                bool canPush = this.pushAvailable(host);
                UdpSession udpSession = this.getUdpSession(host);
                // Keyed by call session and callee, so a repeated CallerInitiate for the same
                // session finds the mark set below and sends no second push.
                bool pushNotYetSent = !this.pushContext.pushLookupStore.HasNotificationBeenSent(callerInitiateMessage.CallSessionId, callerInitiateMessage.RemotePeerId);
                bool calleeTakesPush;
                OnlineState onlineState = udpSession.OnlineState;
                // The callee takes a push when its session reads Online; otherwise only when its
                // device is iOS. For example, an offline Android callee gets no push and an
                // offline iOS callee does.
                if (onlineState.Equals(OnlineState.Online))
                {
                    calleeTakesPush = true;
                }
                else
                {
                    DeviceToken.DeviceOS deviceOS = host.DeviceOS;
                    calleeTakesPush = deviceOS.Equals(DeviceToken.DeviceOS.iOS);
                }
                if (canPush && calleeTakesPush && pushNotYetSent)
                {
                    UdpLog.Info("[Protocol.CallerInitiate] Dispatched PushCallNotification to PushService DeviceOS={0} DeviceToken={1}", new object[]
                    {
                        host.DeviceOS,
                        Util.BytesToHex(host.DeviceToken)
                    });
                    // The push carries the caller's username, the SDP, the token and the
                    // application version, so the callee can answer from the notification.
                    this.eventPublisher.Publish(this.pushContext.channelName, EventQueueMessage.NewPushCallNotification(new PushCallNotification(host.ApplicationId, host.DeviceOS, host.DeviceToken, this.username, callerInitiateMessage.CallSessionId, this.peerId, callerInitiateMessage.RemotePeerId, callerInitiateMessage.Token, callerInitiateMessage.SDP.String, callerInitiateMessage.ApplicationVersion)));
                    // Marked only after the push is published; processCancelOutgoingSession reads
                    // this mark to decide whether a push cancel is needed.
                    this.pushContext.pushLookupStore.NotificationSent(callerInitiateMessage.CallSessionId, callerInitiateMessage.RemotePeerId);
                }
                // The call initiation always goes to the callee's peer channel when the host
                // exists, whether or not a push was sent.
                this.eventPublisher.Publish(ChannelBuilder.PeerChannel(callerInitiateMessage.RemotePeerId), EventQueueMessage.NewCallerConnectionInitiation(new UdpKit.PubSub.Messages.CallerConnectionInitiation(callerInitiateMessage.CallSessionId, this.peerId, callerInitiateMessage.SDP.String, callerInitiateMessage.Token, callerInitiateMessage.ApplicationVersion)));
            }
            this.parentPost.Invoke(ClientAgentMessage.NewSendProtocolMessage(this.protocolContext.CreateAckMessage<UdpKit.Protocol.Ack>(callerInitiateMessage)));
        }

        internal void processICECandidateSend(UdpKit.Protocol.AddICECandidate sendICECandidateMessage)
        {
            UdpLog.Info("[Protocol.processICECandidateSend] Peer {0} sending ice candidate {1} for call session {2}", new object[]
            {
                this.peerId,
                sendICECandidateMessage.ICECandidate,
                sendICECandidateMessage.CallSessionId
            });
            // The Ack goes out before the candidate is published, the reverse of the order in
            // processSendEndSession.
            this.parentPost.Invoke(ClientAgentMessage.NewSendProtocolMessage(this.protocolContext.CreateAckMessage<UdpKit.Protocol.Ack>(sendICECandidateMessage)));
            // Forwarded without a host lookup; this peer's id is added as the sender.
            this.eventPublisher.Publish(ChannelBuilder.PeerChannel(sendICECandidateMessage.RemotePeerId), EventQueueMessage.NewICECandidateSend(new ICECandidateSend(sendICECandidateMessage.CallSessionId, this.peerId, sendICECandidateMessage.SDPMlineIndex, sendICECandidateMessage.SDPMid, sendICECandidateMessage.ICECandidate)));
        }

        internal void processRelayClientError(UdpKit.Protocol.RelayClientError relayClientErrorMessage)
        {
            this.parentPost.Invoke(ClientAgentMessage.NewSendProtocolMessage(this.protocolContext.CreateAckMessage<UdpKit.Protocol.Ack>(relayClientErrorMessage)));
            // Only the error id and this peer's id are forwarded to the remote peer's channel.
            this.eventPublisher.Publish(ChannelBuilder.PeerChannel(relayClientErrorMessage.RemotePeerId), EventQueueMessage.NewRelayClientError(new UdpKit.PubSub.Messages.RelayClientError(this.peerId, relayClientErrorMessage.ErrorId)));
        }

        internal void processReceivedCalleeConnectionAccept(ReceivedCalleeConnectionAccept message)
        {
            UdpLog.Info("[AgentMessage.ReceivedCalleeConnectionAccept] Peer {0} received call initiation accept and SDP from host {1}", new object[]
            {
                this.peerId,
                message.PeerGuid
            });
            // AgentMessageTranslation builds the protocol CalleeAccept from the received event.
            this.parentPost.Invoke(ClientAgentMessage.NewSendProtocolMessage(AgentMessageTranslation.BuildProtocolCalleeAccept(this.protocolContext, message)));
        }

        internal void processReceivedErrorTrigger(ReceivedErrorTrigger message)
        {
            UdpLog.Info("[AgentMessage.ReceivedErrorTrigger] Peer {0} received error trigger from peer {1} with ErrorId {2}", new object[]
            {
                this.peerId,
                message.TriggerGuid,
                message.ErrorGuid
            });
            // Only the error id is passed on to the client; the id of the triggering peer appears
            // in the log alone.
            UdpKit.Protocol.RelayedClientError relayedClientError = this.protocolContext.CreateMessage<UdpKit.Protocol.RelayedClientError>();
            relayedClientError.ErrorId = message.ErrorGuid;
            this.parentPost.Invoke(ClientAgentMessage.NewSendProtocolMessage(relayedClientError));
        }

        internal void processICECandidateReceived(ICECandidateReceived message)
        {
            UdpLog.Info("[AgentMessage.ICECandidateReceived] Peer {0} received ICE candidate from peer {1} with candidate {2}", new object[]
            {
                this.peerId,
                message.sendingPeerValue,
                message.candidateText
            });
            // AgentMessageTranslation builds the protocol message from the received candidate.
            this.parentPost.Invoke(ClientAgentMessage.NewSendProtocolMessage(AgentMessageTranslation.BuildProtocolICECandidateReceived(this.protocolContext, message)));
        }

        internal void unsubscribeEvents()
        {
            PeerAgentWorkflows.EventQueueUnsubscriber action = new PeerAgentWorkflows.EventQueueUnsubscriber(this.eventListener);
            string[] array = new string[]
            {
                ChannelBuilder.PeerChannel(this.peerId)
            };
            // Unsubscribes from the channel of each group in groups, then from this peer's own
            // channel last.
            SeqModule.Iterate<string>(action, SeqModule.Append<string>(SeqModule.Map<Guid, string>(new PeerAgentWorkflows.GroupChannelNameBuilder(), this.groups), array));
        }

        internal void processShutdown(FSharpAsyncReplyChannel<bool> replyOn)
        {
            try
            {
                UdpLog.Info("[PeerAgent.ProcessShutdown] Shutting down peer agent {0}", new object[]
                {
                    this.peerId
                });
                this.unsubscribeEvents();
                // Replying true tells the waiting caller that the unsubscribes completed.
                replyOn.Reply(true);
            }
            catch (Exception ex)
            {
                UdpLog.Error("[PeerAgent] Error shutting down {0}", new object[]
                {
                    ex
                });
                // A reply is sent on failure too, so a caller waiting on PostAndTryAsyncReply gets
                // false instead of waiting out its timeout.
                replyOn.Reply(false);
            }
        }
    }
}
