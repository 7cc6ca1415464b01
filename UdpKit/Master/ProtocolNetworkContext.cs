/*
 * Declares what a protocol layer uses from its network: creating messages and acknowledgement
 * results for a query, sending or resending through a response context, and turning received bytes
 * into an optional message.
 */
using UdpKit;
using UdpKit.Master;
using UdpKit.Protocol;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Reflection;

namespace UdpKit.Master 
{
    [CompilationMapping(SourceConstructFlags.ObjectType)]
    public interface ProtocolNetworkContext
    {
        T CreateMessage<T>() where T : Message;
        T CreateAckMessage<T>(Query query) where T : Result;
        void Send(Message message, IResponseContext context);
        void RetrySend(Message message, IResponseContext context);
        FSharpOption<Message> TryHandleReceive(byte[] data, int length);
    }
}
