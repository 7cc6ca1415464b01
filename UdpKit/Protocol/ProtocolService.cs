/*
 * Creates messages through the messager, lets an optional setup callback fill them in, and sends
 * them either to a given response context or back to the sender of an earlier message.
 */
using System;

namespace UdpKit.Protocol
{
    class ProtocolService : IProtocolServiceMessageSender
    {
        public ProtocolService(IProtocolMessager messager)
        {
            Messager = messager ?? throw new ArgumentNullException("messager");
        }

        protected IProtocolMessageHandler MessageHandler => Messager;
        private IProtocolMessager Messager { get; }

        public void Send<T>(IResponseContext endpoint) where T : Message
        {
            var m = Messager.CreateMessage<T>();
            Messager.Send(m, endpoint);
        }

        public void Send<T>(IResponseContext endpoint, Action<T> setup) where T: Message
        {
            var m = Messager.CreateMessage<T>();
            // Setup runs before Send, so every field it sets is in place when the message is
            // queued.
            setup(m);
            Messager.Send(m, endpoint);
        }

        public void RespondTo<T>(Message originalMessage, Action<T> setup) where T : Message
        {
            var m = Messager.CreateMessage<T>();
            setup(m);
            // The reply goes to originalMessage.Sender, so that message must carry a sender
            // context.
            Messager.Send(m, originalMessage.Sender);
        }
    }
}
