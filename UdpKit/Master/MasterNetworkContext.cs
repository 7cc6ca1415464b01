/*
 * Network context the master agent uses to build, send and parse protocol messages. Outgoing
 * messages are written into a buffer by the protocol context and sent through the response
 * context. Over non-TCP transports each outgoing query is first registered with the query manager,
 * and each incoming Result is passed to it. That manager is built with a retry handler bound to
 * this context.
 */
using System;
using UdpKit.Encryption;
using UdpKit.Interfaces.Socket;
using UdpKit.Protocol;

namespace UdpKit.Master
{
	[Serializable]
	public class MasterNetworkContext : ProtocolNetworkContext
	{
		internal Context protocolContext;
		internal QueryManagerWrapper queryHandler;

		public MasterNetworkContext(Context protocolContext)
		{
			this.protocolContext = protocolContext;
			// The query manager re-sends through this context, so it is built here with it.
			this.queryHandler = new QueryManagerWrapper(
				new QueryManager(new global::AgentWorkflows.QueryManagerHelpers.RetrySendHandler(this).Invoke, global::AgentWorkflows.QueryManagerHelpers.QueryFailureLogger.Invoke),
				DateTime.UtcNow.Ticks / TimeSpan.TicksPerMillisecond, new System.Threading.CancellationTokenSource());
		}

		public void Stop()
		{
			// Cancels the query handler's token source; the handler itself is started by
			// MasterServiceStartup.
			queryHandler.cancellationSource.Cancel();
		}

		internal int SendData(byte[] data, int size, IResponseContext responseContext)
		{
			return responseContext.Send(data, size);
		}

		internal Tuple<byte[],int>  PrepareProtocolMessageSocketData(Message message)
		{
			//Write the message to a byte array that we used to send it on the network...
			var socketData = new byte[Constants.BufferSize];
			// WriteMessage returns the number of bytes it wrote, and only that prefix of the
			// fixed-size buffer is sent.
			var size = protocolContext.WriteMessage(message, socketData);
			return new Tuple<byte[], int>(socketData, size);
		}

		internal void SerializeAndSendMessage(Message message, IResponseContext responseContext)
		{
			var socketInfo = PrepareProtocolMessageSocketData(message);
			var size = socketInfo.Item2;
			var data = socketInfo.Item1;
			UdpLog.Debug("Sending: {0} to {1} with Message Id: {2} bytes: {3} ",
				message.GetType().Name, responseContext.EndPoint, message.MessageId, size);
			SendData(data, size, responseContext);
		}

		T ProtocolNetworkContext.CreateMessage<T>()
		{
			return protocolContext.CreateMessage<T>();
		}

		T ProtocolNetworkContext.CreateAckMessage<T>(Query query)
		{
			return protocolContext.CreateMessage<T>(query);
		}

		void ProtocolNetworkContext.Send(Message msg, IResponseContext endpoint)
		{
			// TCP endpoints skip query tracking and are sent at once; the check is a substring
			// match on the protocol name.
			if (endpoint.Protocol.Contains("TCP"))
			{
				this.SerializeAndSendMessage(msg,endpoint);
				return;
			}
			if (msg is Query query)
			{
				queryHandler.queryManager.ProcessSend(query, endpoint, queryHandler.getTimeStamp());
			}
			this.SerializeAndSendMessage(msg, endpoint);
		}

		void ProtocolNetworkContext.RetrySend(Message message, IResponseContext responseContext)
		{
			UdpLog.Debug("Re-sending: {0} to {1} with Message Id: {2}", message.GetType().Name, responseContext.EndPoint, message.MessageId);
			// ObjectDisposedException is logged as a warning and swallowed; any other exception
			// propagates to the caller.
			try
			{
				SerializeAndSendMessage(message, responseContext);
			}
			catch (ObjectDisposedException)
			{
				UdpLog.Warn("[MasterNetworkContext.RetrySend] failed to re-send; required resource has been disposed");
			}
		}

		Microsoft.FSharp.Core.FSharpOption<Message> ProtocolNetworkContext.TryHandleReceive(byte[] data, int size)
		{
			try
			{
				Message m = protocolContext.ParseMessage(data, size);
				if (m is Result r)
				{

					queryHandler.queryManager.ProcessResult(r);
					return Microsoft.FSharp.Core.FSharpOption<Message>.Some(m);
				}
				return Microsoft.FSharp.Core.FSharpOption<Message>.Some(m);
			}
			catch (Exception)
			{
				// Any parse failure yields null, which is F#'s None, so malformed data is dropped
				// instead of thrown.
				return null;
			}
		}
	}

}
