using System;
using UdpKit;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Reflection;

public static partial class AsyncSocket
{
    [CompilationMapping(SourceConstructFlags.ObjectType)]
    public interface ISocketSendContext : ISocketProtocol
    {
        UdpEndPoint EndPoint { get; }

        /// <summary>
        /// FakeResponseContext calls this with Some(peerId) as peerId, tagging the send with a
        /// peer.
        /// </summary>
        FSharpAsync<int> SendPacket(byte[] buffer, int length, FSharpOption<Guid> peerId);

        void RemoveEncryptor(Guid peerId);
    }
}
