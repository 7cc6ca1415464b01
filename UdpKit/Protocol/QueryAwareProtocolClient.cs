/*
 * Extends the protocol client so that each outgoing query is first recorded with the query
 * manager, stamped with the current precision time, before the message is handed to the base send.
 */
using System;

namespace UdpKit.Protocol
{
	class QueryAwareProtocolClient : ProtocolClient
	{
		private readonly ITimestampProvider TimestampProvider;
		private readonly QueryManager QueryManager;

		public QueryAwareProtocolClient(Guid peerId, SendQueue outgoingMessages, ITimestampProvider timestampProvider, QueryManager queryManager)
			: base(peerId, outgoingMessages)
		{
			TimestampProvider = timestampProvider ?? throw new ArgumentNullException("timestampProvider");
			QueryManager = queryManager ?? throw new ArgumentNullException("queryManager");
		}

		public override void Send(Message message, IResponseContext responseContext)
		{
			if (message is Query q)
			{
				QueryManager.ProcessSend(q, responseContext, TimestampProvider.GetPrecisionTime());
			}

			// With a null context the query has still been recorded above, but the message itself
			// is only logged with a warning and never queued.
			if (responseContext != null)
			{
				base.Send(message, responseContext);
				return;
			}

			UdpLog.Warn($"[QueryAwareProtocolClient] responseContext is null Id={message.MessageId} type={message.GetType()}");
		}
	}
}
