/*
 * Runs one host's connection on the master: an AutoCancelAgent mailbox started in the constructor
 * drives the process methods, which handle that host's protocol and agent messages. Replies to the
 * host, mostly Acks, go out through parentPost wrapped in
 * ClientAgentMessage.NewSendProtocolMessage. Host state lives in RedisHostPersistence under a
 * session number. Changes are relayed to other peers by publishing EventQueueMessage values on
 * group or peer channels. Events addressed to this host come in through an eventListener
 * subscription on its own peer channel, which processHostRegister sets up only after the session
 * lock is granted or already held by this session. processShutdown later removes the subscription,
 * moves the host to OnlineDisconnected or deletes it, tells its groups, and releases the lock.
 */
using System;
using System.Linq;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Collections;
using UdpKit.Protocol;
using UdpKit.PubSub;
using UdpKit.PubSub.Messages;
using UdpKit.Master.Models;
using UdpKit.Master.DataAccess;
using UdpKit.Master.Messages;
using UdpKit.Redis;
using static Agent;
using AgentWorkflows;

namespace UdpKit.Master
{
    [Serializable]
    public class HostAgent
    {
        internal long session;
        internal ProtocolNetworkContext protocolContext;
        internal Guid peerId;
        /// <summary>
        /// Callback into the owning client agent. Every message sent back to this host goes through
        /// it.
        /// </summary>
        internal FSharpFunc<ClientAgentMessage, Unit> parentPost;
        internal RedisHostPersistence hostPersistence;
        internal EventQueueBroadcaster<EventQueueMessage> eventPublisher;
        internal EventQueueListener<EventQueueMessage> eventListener;
        /// <summary>
        /// The agent's message loop. Post, PostAndTryAsyncReply, AddErrorHandler and Dispose all
        /// delegate to it.
        /// </summary>
        internal AutoCancelAgent<HostAgentMessage> mailbox;

        public HostAgent(Guid peerId, long session, ProtocolNetworkContext protocolContext, RedisHostPersistence hostPersistence, EventQueueListener<EventQueueMessage> eventListener, EventQueueBroadcaster<EventQueueMessage> eventPublisher, FSharpFunc<ClientAgentMessage, Unit> parentPost)
        {
            this.session = session;
            this.protocolContext = protocolContext;
            this.peerId = peerId;
            this.parentPost = parentPost;
            this.hostPersistence = hostPersistence;
            this.eventPublisher = eventPublisher;
            this.eventListener = eventListener;
            // Every field is assigned before the mailbox starts, because the loop starter is given
            // this and can begin handling messages straight away.
            this.mailbox = AutoCancelAgent<HostAgentMessage>.Start(new HostAgentLoops.HostAgentLoopStarter(this));
            // The error handler is built from this agent and attached to the mailbox that was just
            // started.
            this.mailbox.AddErrorHandler.Invoke(new HostAgentLoops.UnsubscribeOnErrorHandler(this));
        }

        public FSharpFunc<FSharpFunc<Exception, Unit>, Unit> AddErrorHandler
        {
            get
            {
                return this.mailbox.AddErrorHandler;
            }
        }

        /// <summary>
        /// Each read builds a new wrapper around the same mailbox, so callers can keep the returned
        /// function and post through it later.
        /// </summary>
        public FSharpFunc<HostAgentMessage, Unit> Post
        {
            get
            {
                return new HostAgentLoops.PostToAutoCancelAgent(this.mailbox);
            }
        }

        /// <summary>
        /// Passes straight through to the underlying mailbox. On timeout the result is None (null);
        /// when timeout is omitted, the mailbox's default timeout applies.
        /// </summary>
        public FSharpAsync<FSharpOption<Reply>> PostAndTryAsyncReply<Reply>(FSharpFunc<FSharpAsyncReplyChannel<Reply>, HostAgentMessage> msgf, [OptionalArgument] FSharpOption<int> timeout = null)
        {
            return this.mailbox.mbox.PostAndTryAsyncReply<Reply>(msgf, timeout);
        }

        /// <summary>
        /// Exposed as a Unit -&gt; Unit function rather than through IDisposable, so callers must
        /// invoke the returned function to dispose the mailbox.
        /// </summary>
        public FSharpFunc<Unit, Unit> Dispose
        {
            get
            {
                return new HostAgentLoops.DisposeAutoCancelAgent(this.mailbox);
            }
        }

        /// <summary>
        /// True only for Android, iOS or Windows hosts whose stored token passes
        /// Validation.IsValidDeviceToken. Any other OS, or one of these three with an invalid
        /// token, yields false.
        /// </summary>
        internal bool hostSupportsBackgroundNotifications(Host host)
        {
            switch (host.DeviceOS)
            {
                case DeviceToken.DeviceOS.Android:
                case DeviceToken.DeviceOS.iOS:
                case DeviceToken.DeviceOS.Windows:

                    if (Validation.IsValidDeviceToken(host.DeviceOS, host.DeviceToken))
                    {
                        return true;
                    }

                    return false;

                default:
                    return false;
            }
        }

        /// <summary>
        /// Chooses the event for a new state. OnlineDisconnected gives HostUpdated when the host
        /// can receive background notifications and HostDisconnect when it cannot. Offline always
        /// gives HostDisconnect. Every other state, Online for example, gives HostUpdated.
        /// </summary>
        internal EventQueueMessage stateChangeMessage(OnlineState newStatus, Host host)
        {
            switch (newStatus)
            {
                case OnlineState.OnlineDisconnected:

                    return this.hostSupportsBackgroundNotifications(host)
                        ? EventQueueMessage.NewHostUpdated(new HostUpdated(host.Id))
                        : EventQueueMessage.NewHostDisconnect(new UdpKit.PubSub.Messages.HostDisconnect(host.Id));

                default:

                    switch (newStatus)
                    {
                        case OnlineState.Offline:

                            return EventQueueMessage.NewHostDisconnect(new UdpKit.PubSub.Messages.HostDisconnect(host.Id));

                        default:

                            return EventQueueMessage.NewHostUpdated(new HostUpdated(host.Id));
                    }
            }
        }

        /// <summary>
        /// The message is built once and published to each of the host's group channels. A host in
        /// no groups publishes nothing.
        /// </summary>
        internal void publishStateChange(EventQueueBroadcaster<EventQueueMessage> publisher, Host host, OnlineState newStatus)
        {
            EventQueueMessage changeMessage = this.stateChangeMessage(newStatus, host);
            SeqModule.Iterate(new HostAgentLoops.PublishToChannel(publisher, changeMessage), SeqModule.Map(new HostAgentLoops.GroupChannelSelector(), host.Groups.Enumerable));
        }

        /// <summary>
        /// FindAndUpdateHost is curried: first the session, then this agent's peerId and the
        /// wrapped updater. Exceptions from persistence or publishing are not caught here and reach
        /// the calling process method.
        /// </summary>
        internal void updateHostAndLastSeen(long sessionNumber, RedisHostPersistence hostPersistence, EventQueueBroadcaster<EventQueueMessage> eventPublisher, FSharpFunc<Host, Host> hostUpdater, FSharpFunc<Host, EventQueueMessage> createPublishMessage, FSharpFunc<Guid, bool> publishGroupFilter)
        {
            var updateWithLastSeenUpdated = new HostAgentLoops.HostUpdateWrapper(hostUpdater);
            var updatedHostOption = FSharpFunc<Guid, FSharpFunc<Host, Host>>.InvokeFast<FSharpOption<Host>>(hostPersistence.FindAndUpdateHost(sessionNumber), peerId, updateWithLastSeenUpdated);

            // A null option is None, meaning no host record was found. The error is logged and
            // nothing is published.
            if (updatedHostOption == null)
            {
                UdpLog.Error("[HostAgent.updateHostAndLastSeen] host not found {0}", peerId);
                return;
            }

            var updatedHost = updatedHostOption.Value;

            // The message is built from the host as it is after the update, so it reflects the new
            // state.
            var publishMessage = createPublishMessage.Invoke(updatedHost);

            // Group ids that pass publishGroupFilter become channel keys, each key becomes a
            // publish function, and each function is applied to the same message. Groups come from
            // the updated host, so a group the updater just added can be selected.
            SeqModule.Iterate(new HostAgentLoops.ApplyPublisher(publishMessage), SeqModule.Map<string, FSharpFunc<EventQueueMessage, Unit>>(new HostAgentLoops.PublishCurried(eventPublisher), SeqModule.Map(new HostAgentLoops.GroupChannelKeyFactory(), SeqModule.Filter(publishGroupFilter, updatedHost.Groups.Enumerable))));
        }

        /// <summary>
        /// Builds a fresh record: LastSeen is the current UTC ticks cast to ulong, groups start
        /// empty, the state is Online, and the register message's UserIdentifier fills the Name
        /// slot. The result is handed to AddHost under the given session number.
        /// </summary>
        internal void persistHostRecord(long sessionNumber, HostRegister registerMessage)
        {
            this.hostPersistence.AddHost(sessionNumber, new Host(registerMessage.PeerId, (ulong)DateTime.UtcNow.Ticks, new PeerGroups(), OnlineState.Online, registerMessage.DeviceToken.OS, registerMessage.DeviceToken.Bytes, registerMessage.Host.UserIdentifier, registerMessage.Host.ApplicationId, registerMessage.Host.ApplicationVersion, registerMessage.Host.ProtocolToken));
        }

        /// <summary>
        /// Subscribes on this host's peer channel. Each incoming event is translated into a
        /// HostAgentMessage and posted to the agent passed in, so events are handled inside the
        /// mailbox loop.
        /// </summary>
        internal void subscribeHostAgentEventListeners(FSharpMailboxProcessor<HostAgentMessage> agent)
        {
            UdpLog.Info("[HostRegister] Subscribing agent for events for host {0}", this.peerId);

            FSharpFunc<string, FSharpFunc<EventQueueMessage, Unit>> subscribeCallback = new HostAgentLoops.AgentEventSubscriptionHandler(this.peerId, new HostAgentLoops.TranslateEventToAgentMessage(), new HostAgentLoops.PostToAgent(agent));

            this.eventListener.Subscribe(ChannelBuilder.PeerChannel(this.peerId), subscribeCallback);
        }

        /// <summary>
        /// Treats the session value as DateTime ticks and requires it to fall within one day of
        /// now. One day is 864,000,000,000 ticks, so a value of 0 lies far below dayAgoTicks and is
        /// reported.
        /// </summary>
        internal void checkLockValueHeuristic(Guid hostId, long session)
        {
            var dayAheadTicks = DateTime.UtcNow.AddDays(1.0).Ticks;
            var dayAgoTicks = DateTime.UtcNow.AddDays(-1.0).Ticks;

            if (session > dayAheadTicks || session < dayAgoTicks)
            {
                // Send warning in case the time is too far off.
                SentryReporting.LogAndReportError("Session lock heuristic failed", "Locking session {0} with value differing with server time by more than {1} day(s) (server current time ticks = {2}; session value = {3})", hostId, 1.0, DateTime.UtcNow.Ticks, session);
            }
        }

        /// <summary>
        /// Returns true only when LockSession reports Success, and false on any exception. The
        /// unsubscribe runs before the lock attempt, so on a refused lock the peer channel is left
        /// without a subscription.
        /// </summary>
        internal bool processHostRegister(long currentSession, FSharpMailboxProcessor<HostAgentMessage> agent, HostRegister registerMessage)
        {
            UdpLog.Info("[Protocol.HostRegister] Registering host {0}, session {1}", registerMessage.PeerId, registerMessage.SessionNumber);

            bool sessionLockAcquired;

            try
            {
                //we unsubscribe the channel prior to subscribing again.
                eventListener.Unsubscribe(ChannelBuilder.PeerChannel(this.peerId));

                // Checks the incoming SessionNumber, the value about to be locked, against the
                // server clock; a value more than one day either side of now is only reported and
                // does not stop the lock attempt.
                this.checkLockValueHeuristic(registerMessage.PeerId, (long) registerMessage.SessionNumber);
                //attempt to lock this host to this session

                var result = this.hostPersistence.LockSession((long) registerMessage.SessionNumber, registerMessage.PeerId);

                // The registration also goes ahead when the lock is refused but is already held by
                // this agent's session. For example, an existing session of 42 with currentSession
                // 42 proceeds, while 41 only logs an error and sends no Ack.
                if (result.Success || ((result.ExistingSession != null) && (result.ExistingSession.Value == currentSession)))
                {
                    // The record is written first, then events are subscribed, and the Ack is sent
                    // last. If either earlier step throws, the catch below runs and no Ack is
                    // sent.
                    persistHostRecord((long) registerMessage.SessionNumber, registerMessage);
                    subscribeHostAgentEventListeners(agent);
                    parentPost.Invoke(ClientAgentMessage.NewSendProtocolMessage(protocolContext.CreateAckMessage<Ack>(registerMessage)));
                }
                else
                {
                    UdpLog.Error("[HostAgent.processHostRegister] Failed to process HostRegister.");
                }

                // Only a fresh lock counts. A registration accepted because the session already
                // matched still persists, subscribes and acks, yet this returns false.
                sessionLockAcquired = result.Success;
            }
            catch (Exception exc1)
            {
                // The CLR wraps thrown objects that are not Exception in RuntimeWrappedException.
                // The inner object is unwrapped only for the type test; the general branch reports
                // the original exc1.
                var exc = exc1 is global::System.Runtime.CompilerServices.RuntimeWrappedException ? ((global::System.Runtime.CompilerServices.RuntimeWrappedException) exc1).WrappedException : exc1;

                // Persistence errors are reported with their Data0 payload and the full exception,
                // and all other exceptions with the exception alone. Either way nothing is
                // rethrown.
                if (exc is HostPersistenceError)
                {
                    var persistenceError = (HostPersistenceError) exc;
                    SentryReporting.LogAndReportException(persistenceError, "Unhandled persistence error in agent with key {0}: {1}\nStack:\n{2}", peerId, persistenceError.Data0, persistenceError);
                }
                else
                {
                    SentryReporting.LogAndReportException(exc1, "Unhandled exception in agent with key {0}: {1}", peerId, exc1);
                }

                sessionLockAcquired = false;
            }

            return sessionLockAcquired;
        }

        /// <summary>
        /// Persistence and publishing failures are reported and swallowed, so the caller never sees
        /// a failed group registration.
        /// </summary>
        internal void processGroupRegister(long sessionNumber, HostGroupRegister registerMessage)
        {
            UdpLog.Info("[Protocol.HostGroupRegister] Registering group {0} for host {1} session {2}", registerMessage.GroupId, this.peerId, sessionNumber);

            this.parentPost.Invoke(ClientAgentMessage.NewSendProtocolMessage(this.protocolContext.CreateAckMessage<Ack>(registerMessage)));

            try
            {
                // Acknowledged before persisting, so the peer gets its Ack even if the update
                // fails. The filter selects the group just registered, so its members hear about
                // the host.
                this.updateHostAndLastSeen(sessionNumber, this.hostPersistence, this.eventPublisher, new HostAgentLoops.AddGroupToHost(registerMessage), new HostAgentLoops.HostUpdatedEventFactory(), new HostAgentLoops.GuidEqualityPredicate(registerMessage.GroupId));
            }
            catch (Exception exc1)
            {
                var exc = exc1 is global::System.Runtime.CompilerServices.RuntimeWrappedException ? ((global::System.Runtime.CompilerServices.RuntimeWrappedException) exc1).WrappedException : exc1;

                if (exc is HostPersistenceError)
                {
                    var persistenceError = (HostPersistenceError) exc;
                    SentryReporting.LogAndReportException(persistenceError, "Unhandled persistence error in agent with key {0}: {1}\nStack:\n{2}", peerId, persistenceError.Data0, persistenceError);
                }
                else
                {
                    SentryReporting.LogAndReportException(exc1, "Unhandled exception in agent with key {0}: {1}", peerId, exc1);
                }
            }
        }

        /// <summary>
        /// The update applies to every group (AlwaysTruePredicate). The event factory is given this
        /// agent and the new state, and it builds the message from the updated host.
        /// </summary>
        internal void processStatusChange(long sessionNumber, HostStatusChange statusChangeMessage)
        {
            UdpLog.Info("[Protocol.HostStatusChange] Host {0} status updated to {1} session {2}", this.peerId, statusChangeMessage.OnlineState, sessionNumber);

            try
            {
                this.updateHostAndLastSeen(sessionNumber, this.hostPersistence, this.eventPublisher, new HostAgentLoops.ApplyStatusChange(statusChangeMessage), new HostAgentLoops.StatusChangeEventFactory(this, statusChangeMessage.OnlineState), new HostAgentLoops.AlwaysTruePredicate());
            }
            catch (Exception exc1)
            {
                var exc = exc1 is global::System.Runtime.CompilerServices.RuntimeWrappedException ? ((global::System.Runtime.CompilerServices.RuntimeWrappedException) exc1).WrappedException : exc1;

                if (exc is HostPersistenceError)
                {
                    var persistenceError = (HostPersistenceError) exc;
                    SentryReporting.LogAndReportException(persistenceError, "Unhandled persistence error in agent with key {0}: {1}\nStack:\n{2}", peerId, persistenceError.Data0, persistenceError);
                }
                else
                {
                    SentryReporting.LogAndReportException(exc1, "Unhandled exception in agent with key {0}: {1}", peerId, exc1);
                }
            }

            // The Ack is sent after the try, so it goes out whether or not the update succeeded,
            // and only after any publishing. Group registration does the reverse and acks before
            // persisting.
            this.parentPost.Invoke(ClientAgentMessage.NewSendProtocolMessage(this.protocolContext.CreateAckMessage<Ack>(statusChangeMessage)));
        }

        /// <summary>
        /// The Ack goes out before the token is stored, so a failed RegisterDevice is only
        /// reported. Nothing is published to other peers.
        /// </summary>
        internal void processDeviceTokenRegister(long sessionNumber, DeviceTokenRegister deviceRegisterMessage)
        {
            UdpLog.Info("[Protocol.DeviceTokenRegister] Registering device token on host {0} session {1}", this.peerId, sessionNumber);

            this.parentPost.Invoke(ClientAgentMessage.NewSendProtocolMessage(this.protocolContext.CreateAckMessage<Ack>(deviceRegisterMessage)));

            try
            {
                // RegisterDevice(sessionNumber) returns a curried function, which is applied to
                // this host's id and the new token.
                FSharpFunc<Guid, DeviceToken>.InvokeFast<Unit>(this.hostPersistence.RegisterDevice(sessionNumber), this.peerId, deviceRegisterMessage.DeviceToken);
            }
            catch (Exception exc1)
            {
                var exc = exc1 is global::System.Runtime.CompilerServices.RuntimeWrappedException ? ((global::System.Runtime.CompilerServices.RuntimeWrappedException) exc1).WrappedException : exc1;

                if (exc is HostPersistenceError)
                {
                    var persistenceError = (HostPersistenceError) exc;
                    SentryReporting.LogAndReportException(persistenceError, "Unhandled persistence error in agent with key {0}: {1}\nStack:\n{2}", peerId, persistenceError.Data0, persistenceError);
                }
                else
                {
                    SentryReporting.LogAndReportException(exc1, "Unhandled exception in agent with key {0}: {1}", peerId, exc1);
                }
            }
        }

        /// <summary>
        /// Acks first and then removes the device under this session, the same order as
        /// processDeviceTokenRegister. Failures are reported, not rethrown.
        /// </summary>
        internal void processUnregisterDevice(long sessionNumber, UnregisterDevice unregisterDeviceMessage)
        {
            UdpLog.Info("[Protocol.UnregisterDevice] Unregistering device from host {0} session {1}", this.peerId, sessionNumber);

            this.parentPost.Invoke(ClientAgentMessage.NewSendProtocolMessage(this.protocolContext.CreateAckMessage<Ack>(unregisterDeviceMessage)));

            try
            {
                this.hostPersistence.UnregisterDevice(sessionNumber).Invoke(this.peerId);
            }
            catch (Exception exc1)
            {
                var exc = exc1 is global::System.Runtime.CompilerServices.RuntimeWrappedException ? ((global::System.Runtime.CompilerServices.RuntimeWrappedException) exc1).WrappedException : exc1;

                if (exc is HostPersistenceError)
                {
                    var persistenceError = (HostPersistenceError) exc;
                    SentryReporting.LogAndReportException(persistenceError, "Unhandled persistence error in agent with key {0}: {1}\nStack:\n{2}", peerId, persistenceError.Data0, persistenceError);
                }
                else
                {
                    SentryReporting.LogAndReportException(exc1, "Unhandled exception in agent with key {0}: {1}", peerId, exc1);
                }
            }
        }

        /// <summary>
        /// The SDP travels on the remote caller's peer channel, with this host's id as the
        /// accepting side. The publish is not wrapped in a try, so its exceptions reach the mailbox
        /// loop.
        /// </summary>
        internal void processCalleeAccept(CalleeAccept calleeAcceptMessage)
        {
            UdpLog.Info("[Protocol.CalleeAccept] Call session {0}; forwarding host {1} SDP to caller {2}", calleeAcceptMessage.CallSessionId, this.peerId, calleeAcceptMessage.RemotePeerId);

            this.parentPost.Invoke(ClientAgentMessage.NewSendProtocolMessage(this.protocolContext.CreateAckMessage<Ack>(calleeAcceptMessage)));

            this.eventPublisher.Publish(ChannelBuilder.PeerChannel(calleeAcceptMessage.RemotePeerId), EventQueueMessage.NewCalleeConnectionAccept(new CalleeConnectionAccept(calleeAcceptMessage.CallSessionId, this.peerId, calleeAcceptMessage.SDP.String)));
        }

        /// <summary>
        /// Forwards a call initiation that arrived as an agent message to this host as a protocol
        /// message. Unlike the protocol handlers, it sends no Ack.
        /// </summary>
        internal void processCallerConnectionInitiation(FSharpMailboxProcessor<HostAgentMessage> agent, UdpKit.Master.Messages.CallerConnectionInitiation message)
        {
            UdpLog.Info("[AgentMessage.CallerConnectionInitiation] Call session {0}; caller {1}", message.SessionGuid, message.PeerGuid);

            this.parentPost.Invoke(ClientAgentMessage.NewSendProtocolMessage(AgentMessageTranslation.BuildProtocolCallerInitiate(this.protocolContext, message)));
        }

        /// <summary>
        /// The cancel is published to the remote peer before the Ack, the reverse of
        /// processCalleeAccept, and exceptions are not caught here.
        /// </summary>
        internal void processCancelIncomingSession(CancelIncomingSession cancelSessionMessage)
        {
            UdpLog.Info("[Protocol.CancelIncomingSession] Host {0} sending cancel session {1} to {2}", this.peerId, cancelSessionMessage.CallSessionId, cancelSessionMessage.RemotePeerId);

            this.eventPublisher.Publish(ChannelBuilder.PeerChannel(cancelSessionMessage.RemotePeerId), ProtocolMessageTranslation.BuildEventCancelSession(this.peerId, cancelSessionMessage));

            this.parentPost.Invoke(ClientAgentMessage.NewSendProtocolMessage(this.protocolContext.CreateAckMessage<Ack>(cancelSessionMessage)));
        }

        internal void unsubscribeEvents()
        {
            eventListener.Unsubscribe(ChannelBuilder.PeerChannel(this.peerId));
        }

        /// <summary>
        /// The reply channel is answered exactly once on every path inside the try: false when the
        /// host is missing or an exception occurs, true after the session lock is deleted.
        /// </summary>
        internal void processShutdown(long sessionNumber, FSharpAsyncReplyChannel<bool> replyOn)
        {
            UdpLog.Info("[OnHostAgentShutdown] Shutting down host agent {0} session {1}", this.peerId, sessionNumber);

            // Unsubscribing first stops new peer-channel events from being posted to this agent
            // while its record is being changed.
            unsubscribeEvents();

            try
            {
                //get the host info
                var hostOption = this.hostPersistence.FindHost(this.peerId);

                // A missing host is answered with false. Nothing is published and the session lock
                // is left in place.
                if (hostOption == null)
                {
                    replyOn.Reply(false);

                    UdpLog.Error("[HostAgent.processShutdown] host not found {0}", this.peerId);

                    return;
                }

                var host = hostOption.Value;

                OnlineState newState;
                // For example, an iOS host with a valid token keeps its record as
                // OnlineDisconnected, while an Android host with an invalid token is deleted and
                // becomes Offline.
                if (this.hostSupportsBackgroundNotifications(host))
                {
                    //update to background
                    UdpLog.Info("[OnHostAgentShutdown] Setting host {0} status to background", this.peerId);

                    // A copy of the record in which only the online state changes; LastSeen and
                    // groups are copied from the stored host as they are.
                    this.hostPersistence.UpdateHost(sessionNumber).Invoke(new Host(host.Id, host.LastSeen, host.Groups, OnlineState.OnlineDisconnected, host.DeviceOS, host.DeviceToken, host.Name, host.ApplicationId, host.ApplicationVersion, host.ProtocolToken));

                    newState = OnlineState.OnlineDisconnected;
                }
                else
                {
                    //set host to offline and delete all its records
                    UdpLog.Info("[OnHostAgentShutdown] Setting host {0} offline", this.peerId);
                    this.hostPersistence.DeleteHost(sessionNumber).Invoke(this.peerId);
                    newState = OnlineState.Offline;
                }

                // Publishes using the host as read before the update, so its groups are those
                // stored before shutdown. The message comes from newState: OnlineDisconnected on a
                // background-capable host gives HostUpdated, and Offline gives HostDisconnect.
                this.publishStateChange(this.eventPublisher, host, newState);

                // The lock is released only after the update and publish succeed. If any earlier
                // step throws, the lock stays and the catch replies false.
                hostPersistence.DeleteSessionLock(sessionNumber, this.peerId);
                replyOn.Reply(true);
            }
            catch (Exception exc1)
            {
                // Same unwrapping as in the other handlers. After reporting, false is sent so the
                // waiting caller is not left without an answer.
                var exc = exc1 is global::System.Runtime.CompilerServices.RuntimeWrappedException ? ((global::System.Runtime.CompilerServices.RuntimeWrappedException) exc1).WrappedException : exc1;

                if (exc is HostPersistenceError)
                {
                    var persistenceError = (HostPersistenceError) exc;
                    SentryReporting.LogAndReportException(persistenceError, "Unhandled persistence error in agent with key {0}: {1}\nStack:\n{2}", peerId, persistenceError.Data0, persistenceError);
                }
                else
                {
                    SentryReporting.LogAndReportException(exc1, "Unhandled exception in agent with key {0}: {1}", peerId, exc1);
                }

                replyOn.Reply(false);
            }
        }
    }

}
