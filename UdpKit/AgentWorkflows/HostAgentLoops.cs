/*
 * Runs a host agent's mailbox loop. Each pass receives one HostAgentMessage, hands it to the
 * matching process method on the agent, and then schedules a fresh pass for the same session
 * number. The loop is built from small F# closure classes: ReceiveLoop binds the receive to
 * HostMessageDispatcher, and the dispatcher's result is chained through BindThenContinue and
 * ReturnComputation to a SessionLoopDelay that calls RunSessionLoop again. A HostRegister that the
 * agent accepts runs a nested loop under the session number carried by the message. The other
 * classes are one-purpose functions for posting to agents, publishing events to channels, and
 * building updated Host records and their events.
 */
using System;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using UdpKit.Master;
using UdpKit.Master.Models;
using UdpKit.Protocol;
using UdpKit.PubSub;
using UdpKit.PubSub.Messages;

namespace AgentWorkflows
{
	internal static partial class HostAgentLoops
	{
		/// <summary>
		/// Builds the loop lazily: nothing is received until the returned async is started. Every
		/// later pass comes from a new call to this method, so the recursion is expressed through
		/// async binds rather than a C# loop.
		/// </summary>
		internal static FSharpAsync<Unit> RunSessionLoop(HostAgent hostAgent, FSharpMailboxProcessor<HostAgentMessage> inbox, long sessionNumber)
		{
			// self and hostAgent are the same object. Both are kept because the dispatcher calls
			// process methods through self and rebuilds loops from hostAgent.
			HostAgent self = hostAgent;
			return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Unit>(new ReceiveLoop(hostAgent, inbox, sessionNumber, self));
		}

		/// <summary>
		/// Returns a copy of the host with only LastSeen changed, set to the current UTC time in
		/// ticks. DateTime ticks are never negative, so the cast to ulong keeps the value
		/// unchanged.
		/// </summary>
		internal static Host RefreshLastSeen(Host host)
		{
			return new Host(host.Id, (ulong)DateTime.UtcNow.Ticks, host.Groups, host.Status, host.DeviceOS, host.DeviceToken, host.Name, host.ApplicationId, host.ApplicationVersion, host.ProtocolToken);
		}

		/// <summary>
		/// The function given to the mailbox processor as its body. It reads hostAgent.session when
		/// the processor starts it, not when the starter is built.
		/// </summary>
		internal sealed class HostAgentLoopStarter : FSharpFunc<FSharpMailboxProcessor<HostAgentMessage>, FSharpAsync<Unit>>
		{
			public HostAgent hostAgent;

			internal HostAgentLoopStarter(HostAgent hostAgent)
			{
				this.hostAgent = hostAgent;
			}

			public override FSharpAsync<Unit> Invoke(FSharpMailboxProcessor<HostAgentMessage> inbox)
			{
				return RunSessionLoop(hostAgent, inbox, hostAgent.session);
			}
		}

		/// <summary>
		/// Error callback. Whatever exception arrives, it drops the agent's event subscriptions and
		/// otherwise ignores the exception.
		/// </summary>
		internal sealed class UnsubscribeOnErrorHandler : FSharpFunc<Exception, Unit>
		{
			public HostAgent hostAgent;

			internal UnsubscribeOnErrorHandler(HostAgent hostAgent)
			{
				this.hostAgent = hostAgent;
			}

			public override Unit Invoke(Exception e)
			{
				hostAgent.unsubscribeEvents();
				// Unit is represented by null in F# interop, so returning null is the normal unit
				// result.
				return null;
			}
		}

		/// <summary>
		/// An async body that succeeds at once with unit. It is used as the Shutdown result so the
		/// bind that follows still runs.
		/// </summary>
		internal sealed class CompleteWithUnit : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
		{
			internal CompleteWithUnit()
			{
			}

			public override AsyncReturn Invoke(AsyncActivation<Unit> context)
			{
				return context.OnSuccess(null);
			}
		}

		internal sealed partial class SessionLoopDelay : FSharpFunc<Unit, FSharpAsync<Unit>>
		{
			public HostAgent hostAgent;
			public FSharpMailboxProcessor<HostAgentMessage> inbox;
			public long sessionNumber;

			internal SessionLoopDelay(HostAgent hostAgent, FSharpMailboxProcessor<HostAgentMessage> inbox, long sessionNumber)
			{
				this.hostAgent = hostAgent;
				this.inbox = inbox;
				this.sessionNumber = sessionNumber;
			}

			public override FSharpAsync<Unit> Invoke(Unit unitVar)
			{
				return RunSessionLoop(hostAgent, inbox, sessionNumber);
			}
		}

		/// <summary>
		/// A continuation that ignores its unit argument and returns a computation built in
		/// advance, here the delayed next pass.
		/// </summary>
		internal sealed class ReturnComputation : FSharpFunc<Unit, FSharpAsync<Unit>>
		{
			public FSharpAsync<Unit> computation;

			internal ReturnComputation(FSharpAsync<Unit> computation)
			{
				this.computation = computation;
			}

			public override FSharpAsync<Unit> Invoke(Unit unitVar)
			{
				return computation;
			}
		}

		/// <summary>
		/// Runs first and passes its unit result to continuation. This is how each handled message
		/// is followed by the next loop pass.
		/// </summary>
		internal sealed class BindThenContinue : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
		{
			public FSharpAsync<Unit> first;
			public FSharpFunc<Unit, FSharpAsync<Unit>> continuation;

			internal BindThenContinue(FSharpAsync<Unit> first, FSharpFunc<Unit, FSharpAsync<Unit>> continuation)
			{
				this.first = first;
				this.continuation = continuation;
			}

			public override AsyncReturn Invoke(AsyncActivation<Unit> context)
			{
				return AsyncPrimitives.Bind<Unit, Unit>(context, first, continuation);
			}
		}

		internal sealed partial class HostMessageDispatcher : FSharpFunc<HostAgentMessage, FSharpAsync<Unit>>
		{
			public HostAgent hostAgent;
			public FSharpMailboxProcessor<HostAgentMessage> inbox;
			public long sessionNumber;
			public HostAgent self;

			internal HostMessageDispatcher(HostAgent hostAgent, FSharpMailboxProcessor<HostAgentMessage> inbox, long sessionNumber, HostAgent self)
			{
				this.hostAgent = hostAgent;
				this.inbox = inbox;
				this.sessionNumber = sessionNumber;
				this.self = self;
			}

			/// <summary>
			/// Picks the computation for one message and then appends the next pass with the same
			/// sessionNumber. The message's own session number is used only after a successful
			/// HostRegister.
			/// </summary>
			public override FSharpAsync<Unit> Invoke(HostAgentMessage message)
			{
				FSharpAsync<Unit> handled;

				// Connection initiation gets the inbox so the agent can use this mailbox while
				// handling it.
				if (message is HostAgentMessage.CallerConnectionInitiation callerConnectionInitiation) {
					self.processCallerConnectionInitiation(inbox, callerConnectionInitiation.Item);
					handled = ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
				} else if (message is HostAgentMessage.Shutdown shutdown) {
					// Shutdown is told which session received it. The unit result is still bound
					// to the next pass below.
					self.processShutdown(sessionNumber, shutdown.Item);
					handled = AsyncPrimitives.MakeAsync<Unit>(new CompleteWithUnit());
				} else {
					// Any message that is neither CallerConnectionInitiation nor Shutdown must be
					// a ProtocolMessage. Any other case throws InvalidCastException here and stops
					// the loop.
					var protocolMessage = ((HostAgentMessage.ProtocolMessage)message).Item;

					if (protocolMessage is HostRegister hostRegister) {
						// A true result means the agent accepted the registration. The nested loop
						// then keeps receiving under the new session number, for example moving
						// from 3 to 7, and the bound outer pass for the old number is reached only
						// if that nested loop finishes.
						if (self.processHostRegister(sessionNumber, inbox, hostRegister)) {
							handled = RunSessionLoop(hostAgent, inbox, (long)hostRegister.SessionNumber);
						} else {
							// A rejected registration leaves the session unchanged, and the loop
							// continues with the old number.
							handled = ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
						}
					} else if (protocolMessage is HostGroupRegister groupRegister) {
						self.processGroupRegister(sessionNumber, groupRegister);
						handled = ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
					} else if (protocolMessage is HostStatusChange statusChange) {
						self.processStatusChange(sessionNumber, statusChange);
						handled = ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
					} else if (protocolMessage is DeviceTokenRegister deviceTokenRegister) {
						self.processDeviceTokenRegister(sessionNumber, deviceTokenRegister);
						handled = ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
					} else if (protocolMessage is UnregisterDevice unregisterDevice) {
						self.processUnregisterDevice(sessionNumber, unregisterDevice);
						handled = ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
					} else if (protocolMessage is CalleeAccept calleeAccept) {
						// Accept and cancel messages are handled without a session number, unlike
						// the other protocol messages.
						self.processCalleeAccept(calleeAccept);
						handled = ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
					} else if (protocolMessage is CancelIncomingSession cancelIncomingSession) {
						self.processCancelIncomingSession(cancelIncomingSession);
						handled = ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
					} else {
						// Protocol messages with no branch here are dropped, and the loop moves on
						// to the next message.
						handled = ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
					}
				}

				// Delay stops RunSessionLoop from recursing at once. Without it, building one pass
				// would build the next pass immediately, and so on without end.
				FSharpAsync<Unit> nextLoop = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Unit>(new SessionLoopDelay(hostAgent, inbox, sessionNumber));
				FSharpFunc<Unit, FSharpAsync<Unit>> continuation = new ReturnComputation(nextLoop);
				return AsyncPrimitives.MakeAsync<Unit>(new BindThenContinue(handled, continuation));
			}
		}

		/// <summary>
		/// Binds the awaited mailbox message to the dispatcher, so the dispatcher runs once per
		/// received message.
		/// </summary>
		internal sealed class ReceiveMessageBinder : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
		{
			public FSharpAsync<HostAgentMessage> computation;
			public FSharpFunc<HostAgentMessage, FSharpAsync<Unit>> binder;

			internal ReceiveMessageBinder(FSharpAsync<HostAgentMessage> computation, FSharpFunc<HostAgentMessage, FSharpAsync<Unit>> binder)
			{
				this.computation = computation;
				this.binder = binder;
			}

			public override AsyncReturn Invoke(AsyncActivation<Unit> context)
			{
				return AsyncPrimitives.Bind<Unit, HostAgentMessage>(context, computation, binder);
			}
		}

		internal sealed partial class ReceiveLoop : FSharpFunc<Unit, FSharpAsync<Unit>>
		{
			public HostAgent hostAgent;
			public FSharpMailboxProcessor<HostAgentMessage> inbox;
			public long sessionNumber;
			public HostAgent self;

			internal ReceiveLoop(HostAgent hostAgent, FSharpMailboxProcessor<HostAgentMessage> inbox, long sessionNumber, HostAgent self)
			{
				this.hostAgent = hostAgent;
				this.inbox = inbox;
				this.sessionNumber = sessionNumber;
				this.self = self;
			}

			public override FSharpAsync<Unit> Invoke(Unit unitVar)
			{
				// No timeout argument is passed, so the loop waits on the mailbox until a message
				// arrives.
				FSharpAsync<HostAgentMessage> received = inbox.Receive(null);
				FSharpFunc<HostAgentMessage, FSharpAsync<Unit>> dispatcher = new HostMessageDispatcher(hostAgent, inbox, sessionNumber, self);
				return AsyncPrimitives.MakeAsync<Unit>(new ReceiveMessageBinder(received, dispatcher));
			}
		}

		/// <summary>
		/// Adapts an AutoCancelAgent to a plain post function by writing to its underlying mailbox.
		/// </summary>
		internal sealed class PostToAutoCancelAgent : FSharpFunc<HostAgentMessage, Unit>
		{
			public Agent.AutoCancelAgent<HostAgentMessage> agent;

			internal PostToAutoCancelAgent(Agent.AutoCancelAgent<HostAgentMessage> agent)
			{
				this.agent = agent;
			}

			public override Unit Invoke(HostAgentMessage message)
			{
				agent.mbox.Post(message);
				return null;
			}
		}

		/// <summary>
		/// Releases the agent by calling IDisposable.Dispose through an explicit cast.
		/// </summary>
		internal sealed class DisposeAutoCancelAgent : FSharpFunc<Unit, Unit>
		{
			public Agent.AutoCancelAgent<HostAgentMessage> agent;

			internal DisposeAutoCancelAgent(Agent.AutoCancelAgent<HostAgentMessage> agent)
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
		/// Sends one fixed message to whatever channel it is given. Mapped over several channels,
		/// it broadcasts the same event to each of them.
		/// </summary>
		internal sealed class PublishToChannel : FSharpFunc<string, Unit>
		{
			public EventQueueBroadcaster<EventQueueMessage> publisher;
			public EventQueueMessage broadcastMessage;

			internal PublishToChannel(EventQueueBroadcaster<EventQueueMessage> publisher, EventQueueMessage broadcastMessage)
			{
				this.publisher = publisher;
				this.broadcastMessage = broadcastMessage;
			}

			public override Unit Invoke(string channel)
			{
				publisher.Publish(channel, broadcastMessage);
				return null;
			}
		}

		/// <summary>
		/// Maps a group id to its channel name. GroupChannelKeyFactory below computes the same
		/// mapping.
		/// </summary>
		internal sealed class GroupChannelSelector : FSharpFunc<Guid, string>
		{
			internal GroupChannelSelector()
			{
			}

			public override string Invoke(Guid group)
			{
				return ChannelBuilder.GroupChannel(group);
			}
		}

		/// <summary>
		/// Stamps LastSeen before calling the wrapped updater, so the updater sees the fresh
		/// timestamp and can still override it.
		/// </summary>
		internal sealed class HostUpdateWrapper : FSharpFunc<Host, Host>
		{
			public FSharpFunc<Host, Host> hostUpdater;

			internal HostUpdateWrapper(FSharpFunc<Host, Host> hostUpdater)
			{
				this.hostUpdater = hostUpdater;
			}

			public override Host Invoke(Host host)
			{
				return hostUpdater.Invoke(RefreshLastSeen(host));
			}
		}

		/// <summary>
		/// Turns a publish function into a call carrying a fixed message. This lets one event be
		/// pushed through a list of publishers.
		/// </summary>
		internal sealed class ApplyPublisher : FSharpFunc<FSharpFunc<EventQueueMessage, Unit>, Unit>
		{
			public EventQueueMessage msg;

			internal ApplyPublisher(EventQueueMessage msg)
			{
				this.msg = msg;
			}

			public override Unit Invoke(FSharpFunc<EventQueueMessage, Unit> publisher)
			{
				return publisher.Invoke(msg);
			}
		}

		/// <summary>
		/// Two-argument closure over the broadcaster, so publishing through F# code needs no
		/// intermediate partial application.
		/// </summary>
		internal sealed class PublishCurried : OptimizedClosures.FSharpFunc<string, EventQueueMessage, Unit>
		{
			public EventQueueBroadcaster<EventQueueMessage> eventPublisher;

			internal PublishCurried(EventQueueBroadcaster<EventQueueMessage> eventPublisher)
			{
				this.eventPublisher = eventPublisher;
			}

			public override Unit Invoke(string channel, EventQueueMessage message)
			{
				eventPublisher.Publish(channel, message);
				return null;
			}
		}

		internal sealed class GroupChannelKeyFactory : FSharpFunc<Guid, string>
		{
			internal GroupChannelKeyFactory()
			{
			}

			public override string Invoke(Guid group)
			{
				return ChannelBuilder.GroupChannel(group);
			}
		}

		/// <summary>
		/// Turns a queue event into an optional agent message. A None result means the event has no
		/// agent message.
		/// </summary>
		internal sealed class TranslateEventToAgentMessage : FSharpFunc<EventQueueMessage, FSharpOption<HostAgentMessage>>
		{
			internal TranslateEventToAgentMessage()
			{
			}

			public override FSharpOption<HostAgentMessage> Invoke(EventQueueMessage message)
			{
				return EventQueueMessageTranslation.TranslateHostEventToAgentMessage(message);
			}
		}

		internal sealed class PostToAgent : FSharpFunc<HostAgentMessage, Unit>
		{
			public FSharpMailboxProcessor<HostAgentMessage> agent;

			internal PostToAgent(FSharpMailboxProcessor<HostAgentMessage> agent)
			{
				this.agent = agent;
			}

			public override Unit Invoke(HostAgentMessage message)
			{
				agent.Post(message);
				return null;
			}
		}

		/// <summary>
		/// Subscription callback that forwards each channel event, together with the agent id, the
		/// translator and the post function, to the shared subscriber logic.
		/// </summary>
		internal sealed class AgentEventSubscriptionHandler : OptimizedClosures.FSharpFunc<string, EventQueueMessage, Unit>
		{
			public Guid agentId;
			public FSharpFunc<EventQueueMessage, FSharpOption<HostAgentMessage>> agentMessageCreator;
			public FSharpFunc<HostAgentMessage, Unit> agentPost;

			internal AgentEventSubscriptionHandler(Guid agentId, FSharpFunc<EventQueueMessage, FSharpOption<HostAgentMessage>> agentMessageCreator, FSharpFunc<HostAgentMessage, Unit> agentPost)
			{
				this.agentId = agentId;
				this.agentMessageCreator = agentMessageCreator;
				this.agentPost = agentPost;
			}

			public override Unit Invoke(string channel, EventQueueMessage message)
			{
				AgentEventQueueSubscriber.OnEventQueueMessage<HostAgentMessage>(agentId, agentMessageCreator, agentPost, channel, message);
				return null;
			}
		}

		/// <summary>
		/// Copies the host with the message's GroupId added to Groups. LastSeen and every other
		/// field are carried over unchanged.
		/// </summary>
		internal sealed class AddGroupToHost : FSharpFunc<Host, Host>
		{
			public HostGroupRegister registerMessage;

			internal AddGroupToHost(HostGroupRegister registerMessage)
			{
				this.registerMessage = registerMessage;
			}

			public override Host Invoke(Host host)
			{
				return new Host(host.Id, host.LastSeen, host.Groups.Add(registerMessage.GroupId), host.Status, host.DeviceOS, host.DeviceToken, host.Name, host.ApplicationId, host.ApplicationVersion, host.ProtocolToken);
			}
		}

		/// <summary>
		/// The event carries only the host id, so receivers get the changed fields some other way.
		/// </summary>
		internal sealed class HostUpdatedEventFactory : FSharpFunc<Host, EventQueueMessage>
		{
			internal HostUpdatedEventFactory()
			{
			}

			public override EventQueueMessage Invoke(Host host)
			{
				return EventQueueMessage.NewHostUpdated(new HostUpdated(host.Id));
			}
		}

		/// <summary>
		/// Matches ids equal to the captured one, for example to pick a single group out of a
		/// collection.
		/// </summary>
		internal sealed class GuidEqualityPredicate : FSharpFunc<Guid, bool>
		{
			public Guid expected;

			internal GuidEqualityPredicate(Guid expected)
			{
				this.expected = expected;
			}

			public override bool Invoke(Guid candidate)
			{
				return expected.Equals(candidate);
			}
		}

		/// <summary>
		/// Copies the host with Status replaced by the message's OnlineState. Other fields,
		/// LastSeen included, stay as they were.
		/// </summary>
		internal sealed class ApplyStatusChange : FSharpFunc<Host, Host>
		{
			public HostStatusChange statusChangeMessage;

			internal ApplyStatusChange(HostStatusChange statusChangeMessage)
			{
				this.statusChangeMessage = statusChangeMessage;
			}

			public override Host Invoke(Host host)
			{
				return new Host(host.Id, host.LastSeen, host.Groups, statusChangeMessage.OnlineState, host.DeviceOS, host.DeviceToken, host.Name, host.ApplicationId, host.ApplicationVersion, host.ProtocolToken);
			}
		}

		/// <summary>
		/// Builds the status event from the captured newStatus rather than host.Status. The event
		/// therefore reflects the requested state even if the host passed in still holds the old
		/// one.
		/// </summary>
		internal sealed class StatusChangeEventFactory : FSharpFunc<Host, EventQueueMessage>
		{
			public HostAgent hostAgent;
			public UdpKit.OnlineState newStatus;

			internal StatusChangeEventFactory(HostAgent hostAgent, UdpKit.OnlineState newStatus)
			{
				this.hostAgent = hostAgent;
				this.newStatus = newStatus;
			}

			public override EventQueueMessage Invoke(Host host)
			{
				return hostAgent.stateChangeMessage(newStatus, host);
			}
		}

		/// <summary>
		/// Accepts every group id, for uses where no group is filtered out.
		/// </summary>
		internal sealed class AlwaysTruePredicate : FSharpFunc<Guid, bool>
		{
			internal AlwaysTruePredicate()
			{
			}

			public override bool Invoke(Guid group)
			{
				return true;
			}
		}
	}
}
