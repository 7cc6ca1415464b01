/*
 * Sends a protocol message to the destination a response context describes.
 */
using UdpKit.Protocol;

namespace UdpKit.Protocol {
    public interface IProtocolMessageSender {
        void Send(Message message, IResponseContext responseContext);
    }
}
