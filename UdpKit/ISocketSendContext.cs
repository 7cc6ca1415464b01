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
        /// FakeReponseContext calls this with a length as p1 and Some(peerId) as p2, tagging the
        /// send with a peer.
        /// </summary>
        FSharpAsync<int> SendPacket(byte[] p0, int p1, FSharpOption<Guid> p2);

        void RemoveEncryptor(Guid p0);
    }
}
