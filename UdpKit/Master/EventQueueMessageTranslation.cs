/*
 * Converts pub/sub event-queue messages into agent messages, returning F# options in which null
 * stands for None. Each translator checks the message's Tag, downcasts to the matching union case,
 * reads its Item payload and copies fields into a new peer or host agent message. Unhandled tags
 * give None, and so do group events whose host id the supplied filter rejects. The methods share
 * no state and can be called in any order.
 */
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using System;
using UdpKit.PubSub;
using UdpKit.Master.Messages;

namespace UdpKit.Master
{
    public static class EventQueueMessageTranslation
    {
        public static FSharpOption<PeerAgentMessage> TranslatePeerEventToAgentMessage(EventQueueMessage message)
        {
            // Only four tags produce a peer message; every other tag falls to the default branch.
            switch (message.Tag)
            {
                case EventQueueMessage.Tags.EndSession:
                    // The downcast relies on the Tag matching the case type; pairing a tag with
                    // the wrong case would throw InvalidCastException.
                    EventQueueMessage.EndSession typedEndSessionMessage = (EventQueueMessage.EndSession)message;
                    UdpKit.PubSub.Messages.EndSession endSessionMessage = typedEndSessionMessage.Item;
                    // Fields are passed positionally, so their order must follow the EndSession
                    // constructor: session id, remote peer id, then reason.
                    return FSharpOption<PeerAgentMessage>.Some(PeerAgentMessage.NewEndSession(new EndSession(endSessionMessage.CallSessionId,endSessionMessage.RemotePeerId,endSessionMessage.Reason)));
                case EventQueueMessage.Tags.CalleeConnectionAccept:
                    EventQueueMessage.CalleeConnectionAccept typedCalleeConnectionAcceptMessage = (EventQueueMessage.CalleeConnectionAccept)message;
                    UdpKit.PubSub.Messages.CalleeConnectionAccept calleeConnectionAccept = typedCalleeConnectionAcceptMessage.Item;
                    return FSharpOption<PeerAgentMessage>.Some(PeerAgentMessage.NewReceivedCalleeConnectionAccept(new ReceivedCalleeConnectionAccept(calleeConnectionAccept.CallSessionId,calleeConnectionAccept.PeerId,calleeConnectionAccept.PeerSDP)));
                case EventQueueMessage.Tags.RelayClientError:
                    EventQueueMessage.RelayClientError typedRelayClientErrorMessage = (EventQueueMessage.RelayClientError)message;
                    UdpKit.PubSub.Messages.RelayClientError relayClientError = typedRelayClientErrorMessage.Item;
                    // The relay error becomes an error trigger carrying only the triggering peer
                    // id and the error id, with no call session id.
                    return FSharpOption<PeerAgentMessage>.Some(PeerAgentMessage.NewReceivedErrorTrigger(new ReceivedErrorTrigger(relayClientError.TriggeringPeerId,relayClientError.ErrorId)));
                case EventQueueMessage.Tags.ICECandidateSend:
                    EventQueueMessage.ICECandidateSend typedIceCandidateMessage = (EventQueueMessage.ICECandidateSend)message;
                    UdpKit.PubSub.Messages.ICECandidateSend iceCandidateSendMessage = typedIceCandidateMessage.Item;
                    // The candidate's SDPMLineIndex and SDPMid are passed through unchanged
                    // alongside the session and sending peer ids.
                    return FSharpOption<PeerAgentMessage>.Some(PeerAgentMessage.NewICECandidateReceived(new ICECandidateReceived(iceCandidateSendMessage.CallSessionId, iceCandidateSendMessage.SendingPeerId, iceCandidateSendMessage.SDPMLineIndex, iceCandidateSendMessage.SDPMid, iceCandidateSendMessage.ICECandidate)));
                default:
                    // Returning null is how an F# None option is represented, so F# callers
                    // matching on the result see None.
                    return null;
            }
        }
        /// <summary>
        /// A caller's initiation is the one queue event a host agent takes; other tags give None.
        /// </summary>
        public static FSharpOption<HostAgentMessage> TranslateHostEventToAgentMessage(EventQueueMessage message)
        {
            if (EventQueueMessage.Tags.CallerConnectionInitiation == message.Tag)
            {
                UdpKit.PubSub.Messages.CallerConnectionInitiation initiation = ((EventQueueMessage.CallerConnectionInitiation)message).Item;
                return FSharpOption<HostAgentMessage>.Some(HostAgentMessage.NewCallerConnectionInitiation(new CallerConnectionInitiation(initiation.CallSessionId, initiation.CallerPeerId, initiation.PeerSDP, initiation.ProtocolToken, initiation.ApplicationVersion)));
            }
            return null;
        }
        /// <summary>
        /// The filter is given the host id and decides whether this agent should see the update or
        /// disconnect; a false result gives None.
        /// </summary>
        public static FSharpOption<PeerAgentMessage> TranslateGroupEventToAgentMessage(FSharpFunc<Guid, bool> filter, EventQueueMessage message)
        {
            if (EventQueueMessage.Tags.HostUpdated == message.Tag)
            {
                EventQueueMessage.HostUpdated typedHostUpdatedMessage = (EventQueueMessage.HostUpdated)message;
                UdpKit.PubSub.Messages.HostUpdated hostUpdated = typedHostUpdatedMessage.Item;
                if(filter.Invoke(hostUpdated.HostId)){
                    return FSharpOption<PeerAgentMessage>.Some(PeerAgentMessage.NewHostUpdate(new HostUpdate(hostUpdated.HostId)));
                }
            }
            // This is a plain if rather than else-if, but a message has one tag, so at most one
            // block can return. For example, a rejected HostUpdated skips its inner return, fails
            // this tag test and reaches the null below.
            if(EventQueueMessage.Tags.HostDisconnect == message.Tag)
            {
                EventQueueMessage.HostDisconnect typedHostDisconnectMessage = (EventQueueMessage.HostDisconnect)message;
                UdpKit.PubSub.Messages.HostDisconnect hostDisconnect = typedHostDisconnectMessage.Item;
                if (filter.Invoke(hostDisconnect.HostId))
                {
                    return FSharpOption<PeerAgentMessage>.Some(PeerAgentMessage.NewHostDisconnect(new HostDisconnect(hostDisconnect.HostId)));
                }
            }
            return null;
        }
    }
}
