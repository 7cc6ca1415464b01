/*
 * Connects the event queue between masters to the agents and to the client protocol. The
 * subscriber runs an F# translator on each queued event and posts any result to the agent. The
 * builders take a fresh message of the needed type from the ProtocolNetworkContext and copy fields
 * onto it. One method goes the other way and turns a client's cancel into an EndSession queue
 * event.
 */
using System;
using Microsoft.FSharp.Core;
using UdpKit.Protocol;
using UdpKit.PubSub;
using UdpKit.Master.Messages;

namespace UdpKit.Master
{
	/// <summary>
	/// Hands an event from an agent's channel to the agent when the translator gives a message for
	/// it; other events are only logged.
	/// </summary>
	public static class AgentEventQueueSubscriber
	{
		public static void OnEventQueueMessage<T>(Guid agentId, FSharpFunc<EventQueueMessage, FSharpOption<T>> agentMessageCreator, FSharpFunc<T, Unit> agentPost, string channel, EventQueueMessage message)
		{
			FSharpOption<T> agentMessage = agentMessageCreator.Invoke(message);
			// F# represents None of an option as null, so a null here means the translator has no
			// message for this event.
			if (agentMessage == null)
			{
				UdpLog.Debug("[AgentEventQueueSubscriber] agent {0} ignores event {1} on channel {2}", agentId, message.Tag, channel);
				return;
			}
			// Runs only when the translator produced a message; the agent gets the unwrapped
			// value.
			agentPost.Invoke(agentMessage.Value);
		}
	}

	/// <summary>
	/// Builds the protocol messages that carry agent events on to the client.
	/// </summary>
	public static class AgentMessageTranslation
	{
		public static Message BuildProtocolCalleeAccept(ProtocolNetworkContext context, ReceivedCalleeConnectionAccept message)
		{
			CalleeAccept calleeAccept = context.CreateMessage<CalleeAccept>();
			calleeAccept.CallSessionId = message.CallSessionId;
			// On the client's side, the remote peer is the peer that accepted the call.
			calleeAccept.RemotePeerId = message.PeerId;
			calleeAccept.SDP = new SDP(message.SDP);
			return calleeAccept;
		}

		public static Message BuildProtocolICECandidateReceived(ProtocolNetworkContext context, ICECandidateReceived message)
		{
			AddICECandidate addICECandidate = context.CreateMessage<AddICECandidate>();
			addICECandidate.CallSessionId = message.CallSessionId;
			// The remote peer is the one that sent the candidate, not the one receiving it.
			addICECandidate.RemotePeerId = message.SendingPeerId;
			addICECandidate.SDPMlineIndex = message.SDPMLineIndex;
			addICECandidate.SDPMid = message.SDPMid;
			addICECandidate.ICECandidate = message.ICECandidate;
			return addICECandidate;
		}

		public static Message BuildProtocolCallerInitiate(ProtocolNetworkContext context, CallerConnectionInitiation message)
		{
			CallerInitiate callerInitiate = context.CreateMessage<CallerInitiate>();
			callerInitiate.CallSessionId = message.CallSessionId;
			// For the callee, the remote peer is the caller; the token and application version
			// pass through unchanged.
			callerInitiate.RemotePeerId = message.CallerPeerId;
			callerInitiate.SDP = new SDP(message.SDP);
			callerInitiate.Token = message.ProtocolToken;
			callerInitiate.ApplicationVersion = message.ApplicationVersion;
			return callerInitiate;
		}
	}

	public static class ProtocolMessageTranslation
	{
		/// <summary>
		/// Answers a channel connect with this server's protocol version.
		/// </summary>
		public static Message BuildNetworkChannelConnectResult(ProtocolNetworkContext context, NetworkChannelConnect message)
		{
			// Created as the answer to this particular connect message rather than as a
			// free-standing message.
			NetworkChannelConnectResult result = context.CreateAckMessage<NetworkChannelConnectResult>(message);
			// Always reports this server's own build version, whatever the client sent.
			result.Version = UdpKit.Version.Current.ToString();
			return result;
		}

		public static EventQueueMessage BuildEventCancelSession(Guid peerId, CancelIncomingSession message)
		{
			// The peer id comes from the caller of this method, not from the message; the session
			// id and reason are copied across.
			return EventQueueMessage.NewEndSession(new UdpKit.PubSub.Messages.EndSession(message.CallSessionId, peerId, message.Reason));
		}
	}
}
