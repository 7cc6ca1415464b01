/*
 * Pairs a protocol message with the response context it is sent to. The constructor rejects null
 * for either one, so both properties are always set.
 */
using System;

namespace UdpKit.Protocol
{
    public class OutgoingProtocolMessage
    {
		public OutgoingProtocolMessage(Message message, IResponseContext responseContext)
        {
            Message = message ?? throw new ArgumentNullException("message");
            ResponseContext = responseContext ?? throw new ArgumentNullException("responseContext");
        }

        public Message Message { get; }
        public IResponseContext ResponseContext { get; }
    }
}
