/*
 * Runs a peer agent's mailbox loop, where each pass receives one PeerAgentMessage, hands it to the
 * matching process method on the PeerAgent, and then starts the next pass. RunAgentLoop delays a
 * ReceiveMessageStep. That step binds the inbox receive to a PeerAgentMessageHandler through
 * ReceiveBindAsync. The handler runs its step and then, through SequentialAsyncBinding and
 * ConstantAsync, a delayed ReceiveLoopRestart that calls RunAgentLoop again. The remaining
 * function objects filter hosts, post to or dispose agents, translate event-queue messages into
 * agent messages, and map group ids to channel names or unsubscribe channels.
 */
namespace AgentWorkflows;

using System;
using System.Diagnostics;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using UdpKit.Master;
using UdpKit.Master.Models;
using UdpKit.Protocol;
using UdpKit.PubSub;

internal static partial class PeerAgentWorkflows
{
    /// <summary>
    /// Builds one pass of the loop lazily: Delay means nothing is received until the returned async
    /// is started, and the unit parameter is ignored.
    /// </summary>
    internal static FSharpAsync<Unit> RunAgentLoop(PeerAgent @this, FSharpMailboxProcessor<PeerAgentMessage> inbox, Unit unitVar0)
    {
        // The same agent is passed twice, so the step's @this and this0 fields refer to one
        // object; @this is carried into the restart and this0 receives the process calls.
        return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Unit>(new ReceiveMessageStep(@this, inbox, @this));
    }

    /// <summary>
    /// Returns a chooser that keeps every Host except the one with the given id, for use with a
    /// Some/None filter such as List.choose.
    /// </summary>
    internal static FSharpFunc<Host, FSharpOption<Host>> ExcludeHostById(Guid id)
    {
        // The returned filter compares ids by value with F# generic equality, so any Host whose Id
        // equals the given Guid maps to None and is dropped.
        return new OtherHostFilter(id);
    }

    /// <summary>
    /// Wraps RunAgentLoop as an inbox-to-async function, the shape a mailbox processor body takes,
    /// with the agent bound in advance.
    /// </summary>
    [Serializable]
    internal sealed class ReceiveLoopClosure : FSharpFunc<FSharpMailboxProcessor<PeerAgentMessage>, FSharpAsync<Unit>>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public PeerAgent @this;

        internal ReceiveLoopClosure(PeerAgent @this)
        {
            this.@this = @this;
        }

        public override FSharpAsync<Unit> Invoke(FSharpMailboxProcessor<PeerAgentMessage> inbox)
        {
            return PeerAgentWorkflows.RunAgentLoop(@this, inbox, null);
        }
    }

    /// <summary>
    /// Exception handler that ignores the exception it is given and only calls unsubscribeEvents on
    /// the agent, so the agent's event subscriptions are dropped whatever the error was.
    /// </summary>
    [Serializable]
    internal sealed class UnsubscribeOnErrorHandler : FSharpFunc<Exception, Unit>
    {
        [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
        public PeerAgent @this;

        internal UnsubscribeOnErrorHandler(PeerAgent @this)
        {
            this.@this = @this;
        }

        public override Unit Invoke(Exception e)
        {
            @this.unsubscribeEvents();
            return null;
        }
    }

    /// <summary>
    /// An async body that completes at once by calling the activation's success continuation with
    /// unit; it is the step used for the Shutdown message.
    /// </summary>
    [Serializable]
    internal sealed class UnitAsyncCompletion : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
    {
        [DebuggerNonUserCode]
        internal UnitAsyncCompletion()
        {
        }

        public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt)
        {
            return ctxt.OnSuccess(null);
        }
    }

    [Serializable]
    internal sealed partial class ReceiveLoopRestart : FSharpFunc<Unit, FSharpAsync<Unit>>
    {
        [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
        public PeerAgent @this;

        [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
        public FSharpMailboxProcessor<PeerAgentMessage> inbox;

        internal ReceiveLoopRestart(PeerAgent @this, FSharpMailboxProcessor<PeerAgentMessage> inbox)
        {
            this.@this = @this;
            this.inbox = inbox;
        }

        /// <summary>
        /// Called when the delayed restart is started, and re-enters RunAgentLoop with the same
        /// agent and inbox, so the next pass reads from the same mailbox.
        /// </summary>
        public override FSharpAsync<Unit> Invoke(Unit unitVar)
        {
            return PeerAgentWorkflows.RunAgentLoop(@this, inbox, null);
        }
    }

    /// <summary>
    /// Continuation that ignores its unit argument and returns the stored async every time; the
    /// restart async is therefore built before the step runs, and it is only started afterwards.
    /// </summary>
    [Serializable]
    internal sealed class ConstantAsync : FSharpFunc<Unit, FSharpAsync<Unit>>
    {
        [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
        public FSharpAsync<Unit> computation2;

        [DebuggerNonUserCode]
        internal ConstantAsync(FSharpAsync<Unit> computation2)
        {
            this.computation2 = computation2;
        }

        public override FSharpAsync<Unit> Invoke(Unit unitVar0)
        {
            return computation2;
        }
    }

    /// <summary>
    /// Runs computation1 and, on success, passes its unit result to part2. Bind uses ctxt's
    /// continuations, so if computation1 fails or is cancelled, the failure goes through ctxt and
    /// part2 does not run.
    /// </summary>
    [Serializable]
    internal sealed class SequentialAsyncBinding : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
    {
        [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
        public FSharpAsync<Unit> computation1;

        [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
        public FSharpFunc<Unit, FSharpAsync<Unit>> part2;

        [DebuggerNonUserCode]
        internal SequentialAsyncBinding(FSharpAsync<Unit> computation1, FSharpFunc<Unit, FSharpAsync<Unit>> part2)
        {
            this.computation1 = computation1;
            this.part2 = part2;
        }

        public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt)
        {
            return AsyncPrimitives.Bind<Unit, Unit>(ctxt, computation1, part2);
        }
    }

    [Serializable]
    internal sealed partial class PeerAgentMessageHandler : FSharpFunc<PeerAgentMessage, FSharpAsync<Unit>>
    {
        [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
        public PeerAgent @this;

        [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
        public FSharpMailboxProcessor<PeerAgentMessage> inbox;

        [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
        public PeerAgent this0;

        internal PeerAgentMessageHandler(PeerAgent @this, FSharpMailboxProcessor<PeerAgentMessage> inbox, PeerAgent this0)
        {
            this.@this = @this;
            this.inbox = inbox;
            this.this0 = this0;
        }

        /// <summary>
        /// Each recognised message triggers one synchronous process call on the agent, and its step
        /// is an empty async. ProtocolMessage content of an unmatched type, and unmatched message
        /// kinds, are consumed with no effect.
        /// </summary>
        public override FSharpAsync<Unit> Invoke(PeerAgentMessage message)
        {
            FSharpAsync<Unit> step;
            switch (message)
            {
                case PeerAgentMessage.EndSession endSession:
                    this0.processEndSession(endSession.Item);
                    step = ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
                    break;

                case PeerAgentMessage.ProtocolMessage protocolMessage:
                {
                    Message content = protocolMessage.Item;
                    if (content is PeerConnect peerConnect)
                    {
                        // processPeerConnect runs before username is assigned, so during that call
                        // the agent's username still holds its previous value.
                        this0.processPeerConnect(inbox, peerConnect);
                        this0.username = peerConnect.UserFullName;
                        step = ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
                    }
                    else if (content is PeerGroupRegister groupRegister)
                    {
                        // The Guid returned by processGroupRegister is prepended to groups; Cons
                        // does no duplicate check, so registering the same group twice leaves it
                        // in the list twice.
                        this0.groups = FSharpList<Guid>.Cons(this0.processGroupRegister(inbox, groupRegister), this0.groups);
                        step = ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
                    }
                    else if (content is GetHostList hostListRequest)
                    {
                        this0.processHostListRequest(hostListRequest);
                        step = ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
                    }
                    else if (content is CallerInitiate callerInitiate)
                    {
                        this0.processCallerInitiate(inbox, callerInitiate);
                        step = ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
                    }
                    else if (content is AddICECandidate addCandidate)
                    {
                        this0.processICECandidateSend(addCandidate);
                        step = ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
                    }
                    else if (content is CancelOutgoingSession cancelSession)
                    {
                        this0.processCancelOutgoingSession(cancelSession);
                        step = ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
                    }
                    else if (content is EndSession sendEndSession)
                    {
                        this0.processSendEndSession(sendEndSession);
                        step = ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
                    }
                    else if (content is RelayClientError relayError)
                    {
                        this0.processRelayClientError(relayError);
                        step = ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
                    }
                    else
                    {
                        step = ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
                    }

                    break;
                }

                case PeerAgentMessage.Shutdown shutdown:
                    // After processShutdown the step still completes normally with unit, and the
                    // restart below is bound after it like any other case, so the loop goes on to
                    // receive again.
                    this0.processShutdown(shutdown.Item);
                    step = AsyncPrimitives.MakeAsync<Unit>(new UnitAsyncCompletion());
                    break;

                case PeerAgentMessage.ReceivedCalleeConnectionAccept connectionAccept:
                    this0.processReceivedCalleeConnectionAccept(connectionAccept.Item);
                    step = ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
                    break;

                case PeerAgentMessage.ReceivedErrorTrigger errorTrigger:
                    this0.processReceivedErrorTrigger(errorTrigger.Item);
                    step = ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
                    break;

                case PeerAgentMessage.HostUpdate hostUpdate:
                    this0.processHostUpdate(hostUpdate.Item);
                    step = ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
                    break;

                case PeerAgentMessage.ICECandidateReceived candidateReceived:
                    this0.processICECandidateReceived(candidateReceived.Item);
                    step = ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
                    break;

                case PeerAgentMessage.HostDisconnect hostDisconnect:
                    this0.processHostDisconnect(hostDisconnect.Item);
                    step = ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
                    break;

                default:
                    step = ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
                    break;
            }

            // Delay defers the RunAgentLoop call until the step has completed, so the next pass is
            // only built when it is about to run.
            FSharpAsync<Unit> restart = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Unit>(new ReceiveLoopRestart(@this, inbox));
            FSharpFunc<Unit, FSharpAsync<Unit>> continuation = new ConstantAsync(restart);
            // The next Receive is only issued after this step finishes, so messages are handled
            // one at a time in the order the mailbox delivers them, and the agent's fields are
            // only touched from this sequence.
            return AsyncPrimitives.MakeAsync<Unit>(new SequentialAsyncBinding(step, continuation));
        }
    }

    /// <summary>
    /// Waits for computation (the inbox receive) and passes the received message to binder,
    /// reporting through ctxt's continuations.
    /// </summary>
    [Serializable]
    internal sealed class ReceiveBindAsync : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
    {
        [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
        public FSharpAsync<PeerAgentMessage> computation;

        [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
        public FSharpFunc<PeerAgentMessage, FSharpAsync<Unit>> binder;

        [DebuggerNonUserCode]
        internal ReceiveBindAsync(FSharpAsync<PeerAgentMessage> computation, FSharpFunc<PeerAgentMessage, FSharpAsync<Unit>> binder)
        {
            this.computation = computation;
            this.binder = binder;
        }

        public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt)
        {
            return AsyncPrimitives.Bind<Unit, PeerAgentMessage>(ctxt, computation, binder);
        }
    }

    [Serializable]
    internal sealed partial class ReceiveMessageStep : FSharpFunc<Unit, FSharpAsync<Unit>>
    {
        [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
        public PeerAgent @this;

        [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
        public FSharpMailboxProcessor<PeerAgentMessage> inbox;

        [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
        public PeerAgent this0;

        internal ReceiveMessageStep(PeerAgent @this, FSharpMailboxProcessor<PeerAgentMessage> inbox, PeerAgent this0)
        {
            this.@this = @this;
            this.inbox = inbox;
            this.this0 = this0;
        }

        public override FSharpAsync<Unit> Invoke(Unit unitVar)
        {
            // null is the F# None option, so Receive is given no timeout of its own and the
            // mailbox's default timeout applies.
            FSharpAsync<PeerAgentMessage> receive = inbox.Receive(null);
            FSharpFunc<PeerAgentMessage, FSharpAsync<Unit>> handler = new PeerAgentMessageHandler(@this, inbox, this0);
            return AsyncPrimitives.MakeAsync<Unit>(new ReceiveBindAsync(receive, handler));
        }
    }

    /// <summary>
    /// Posts each message into the wrapped agent's mbox without waiting for it to be processed.
    /// </summary>
    [Serializable]
    internal sealed class AgentPostFunction : FSharpFunc<PeerAgentMessage, Unit>
    {
        [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
        public Agent.AutoCancelAgent<PeerAgentMessage> agent;

        [DebuggerNonUserCode]
        internal AgentPostFunction(Agent.AutoCancelAgent<PeerAgentMessage> agent)
        {
            this.agent = agent;
        }

        public override Unit Invoke(PeerAgentMessage message)
        {
            agent.mbox.Post(message);
            return null;
        }
    }

    /// <summary>
    /// Disposes the wrapped agent through its IDisposable implementation and returns unit.
    /// </summary>
    [Serializable]
    internal sealed class AgentDisposeFunction : FSharpFunc<Unit, Unit>
    {
        [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
        public Agent.AutoCancelAgent<PeerAgentMessage> agent;

        [DebuggerNonUserCode]
        internal AgentDisposeFunction(Agent.AutoCancelAgent<PeerAgentMessage> agent)
        {
            this.agent = agent;
        }

        public override Unit Invoke(Unit unitVar)
        {
            ((IDisposable)agent).Dispose();
            return null;
        }
    }

    /// <summary>
    /// Keeps a Host only when its LastSeen is strictly greater than oldHostTicks. For example, with
    /// oldHostTicks = 100, LastSeen 100 is dropped and 101 is kept.
    /// </summary>
    [Serializable]
    internal sealed class HostNewerThanFilter : FSharpFunc<Host, FSharpOption<Host>>
    {
        public long oldHostTicks;

        [DebuggerNonUserCode]
        internal HostNewerThanFilter(long oldHostTicks)
        {
            this.oldHostTicks = oldHostTicks;
        }

        public override FSharpOption<Host> Invoke(Host host)
        {
            // oldHostTicks is cast to ulong for the comparison, so a negative value becomes a very
            // large number; for example, -1 becomes ulong.MaxValue, and then no host passes.
            if (host.LastSeen > (ulong)oldHostTicks)
            {
                return FSharpOption<Host>.Some(host);
            }

            return null;
        }
    }

    [Serializable]
    internal sealed class OtherHostFilter : FSharpFunc<Host, FSharpOption<Host>>
    {
        public Guid ExcludedId;

        [DebuggerNonUserCode]
        internal OtherHostFilter(Guid id)
        {
            this.ExcludedId = id;
        }

        public override FSharpOption<Host> Invoke(Host host)
        {
            Guid hostId = host.Id;
            // Equal ids fall through to null, which is the None option, so the excluded host is
            // dropped by a chooser.
            if (LanguagePrimitives.HashCompare.GenericEqualityIntrinsic<Guid>(hostId, ExcludedId) is false)
            {
                return FSharpOption<Host>.Some(host);
            }

            return null;
        }
    }

    /// <summary>
    /// Adapts the peer-event translation to a function object; the Some/None result is passed on
    /// unchanged from TranslatePeerEventToAgentMessage.
    /// </summary>
    [Serializable]
    internal sealed class PeerEventTranslator : FSharpFunc<EventQueueMessage, FSharpOption<PeerAgentMessage>>
    {
        [DebuggerNonUserCode]
        internal PeerEventTranslator()
        {
        }

        public override FSharpOption<PeerAgentMessage> Invoke(EventQueueMessage message)
        {
            return EventQueueMessageTranslation.TranslatePeerEventToAgentMessage(message);
        }
    }

    /// <summary>
    /// Posts each message straight to the wrapped mailbox processor and returns unit.
    /// </summary>
    [Serializable]
    internal sealed class PeerAgentPoster : FSharpFunc<PeerAgentMessage, Unit>
    {
        public FSharpMailboxProcessor<PeerAgentMessage> agent;

        [DebuggerNonUserCode]
        internal PeerAgentPoster(FSharpMailboxProcessor<PeerAgentMessage> agent)
        {
            this.agent = agent;
        }

        public override Unit Invoke(PeerAgentMessage message)
        {
            agent.Post(message);
            return null;
        }
    }

    /// <summary>
    /// Two-argument handler for event-queue deliveries that takes the channel and the message. It
    /// forwards them to OnEventQueueMessage together with the bound agent id, translator and post
    /// function.
    /// </summary>
    [Serializable]
    internal sealed class AgentEventForwarder : OptimizedClosures.FSharpFunc<string, EventQueueMessage, Unit>
    {
        [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
        public Guid agentId;

        [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
        public FSharpFunc<EventQueueMessage, FSharpOption<PeerAgentMessage>> agentMessageCreator;

        [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
        public FSharpFunc<PeerAgentMessage, Unit> agentPost;

        [DebuggerNonUserCode]
        internal AgentEventForwarder(Guid agentId, FSharpFunc<EventQueueMessage, FSharpOption<PeerAgentMessage>> agentMessageCreator, FSharpFunc<PeerAgentMessage, Unit> agentPost)
        {
            this.agentId = agentId;
            this.agentMessageCreator = agentMessageCreator;
            this.agentPost = agentPost;
        }

        public override Unit Invoke(string channel, EventQueueMessage message)
        {
            AgentEventQueueSubscriber.OnEventQueueMessage<PeerAgentMessage>(agentId, agentMessageCreator, agentPost, channel, message);
            return null;
        }
    }

    /// <summary>
    /// Returns true for every id except ExcludedId; comparison is by Guid value.
    /// </summary>
    [Serializable]
    internal sealed class GuidInequalityPredicate : FSharpFunc<Guid, bool>
    {
        [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
        public Guid ExcludedId;

        [DebuggerNonUserCode]
        internal GuidInequalityPredicate(Guid excludedId)
        {
            this.ExcludedId = excludedId;
        }

        public override bool Invoke(Guid id)
        {
            return LanguagePrimitives.HashCompare.GenericEqualityIntrinsic<Guid>(ExcludedId, id) is false;
        }
    }

    /// <summary>
    /// Passes the bound id filter and each event-queue message to
    /// TranslateGroupEventToAgentMessage, returning its Some/None result unchanged.
    /// </summary>
    [Serializable]
    internal sealed class GroupEventTranslator : FSharpFunc<EventQueueMessage, FSharpOption<PeerAgentMessage>>
    {
        [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
        public FSharpFunc<Guid, bool> filter;

        [DebuggerNonUserCode]
        internal GroupEventTranslator(FSharpFunc<Guid, bool> filter)
        {
            this.filter = filter;
        }

        public override FSharpOption<PeerAgentMessage> Invoke(EventQueueMessage message)
        {
            return EventQueueMessageTranslation.TranslateGroupEventToAgentMessage(filter, message);
        }
    }

    /// <summary>
    /// Same behaviour as PeerAgentPoster: posts each message to the wrapped mailbox processor and
    /// returns unit.
    /// </summary>
    [Serializable]
    internal sealed class PeerAgentMessagePoster : FSharpFunc<PeerAgentMessage, Unit>
    {
        public FSharpMailboxProcessor<PeerAgentMessage> agent;

        [DebuggerNonUserCode]
        internal PeerAgentMessagePoster(FSharpMailboxProcessor<PeerAgentMessage> agent)
        {
            this.agent = agent;
        }

        public override Unit Invoke(PeerAgentMessage message)
        {
            agent.Post(message);
            return null;
        }
    }

    /// <summary>
    /// Same forwarding as AgentEventForwarder, as a separate type with its own agent id, translator
    /// and post function.
    /// </summary>
    [Serializable]
    internal sealed class GroupEventForwarder : OptimizedClosures.FSharpFunc<string, EventQueueMessage, Unit>
    {
        [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
        public Guid agentId;

        [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
        public FSharpFunc<EventQueueMessage, FSharpOption<PeerAgentMessage>> agentMessageCreator;

        [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
        public FSharpFunc<PeerAgentMessage, Unit> agentPost;

        [DebuggerNonUserCode]
        internal GroupEventForwarder(Guid agentId, FSharpFunc<EventQueueMessage, FSharpOption<PeerAgentMessage>> agentMessageCreator, FSharpFunc<PeerAgentMessage, Unit> agentPost)
        {
            this.agentId = agentId;
            this.agentMessageCreator = agentMessageCreator;
            this.agentPost = agentPost;
        }

        public override Unit Invoke(string channel, EventQueueMessage message)
        {
            AgentEventQueueSubscriber.OnEventQueueMessage<PeerAgentMessage>(agentId, agentMessageCreator, agentPost, channel, message);
            return null;
        }
    }

    /// <summary>
    /// Unsubscribes the bound listener from the channel name it is given.
    /// </summary>
    [Serializable]
    internal sealed class EventQueueUnsubscriber : FSharpFunc<string, Unit>
    {
        [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
        public EventQueueListener<EventQueueMessage> listener;

        [DebuggerNonUserCode]
        internal EventQueueUnsubscriber(EventQueueListener<EventQueueMessage> listener)
        {
            this.listener = listener;
        }

        public override Unit Invoke(string channel)
        {
            listener.Unsubscribe(channel);
            return null;
        }
    }

    /// <summary>
    /// Maps a group id to its channel name through ChannelBuilder.GroupChannel, so a list of group
    /// ids can be turned into channel names.
    /// </summary>
    [Serializable]
    internal sealed class GroupChannelNameBuilder : FSharpFunc<Guid, string>
    {
        [DebuggerNonUserCode]
        internal GroupChannelNameBuilder()
        {
        }

        public override string Invoke(Guid group)
        {
            return ChannelBuilder.GroupChannel(group);
        }
    }
}
