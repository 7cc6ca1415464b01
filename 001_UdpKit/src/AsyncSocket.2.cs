using System;
using System.Net;
using UdpKit;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Reflection;


public static partial class AsyncSocket
{
    /// <summary>
    /// Replies to one peer through an existing send context. Every send is tagged with peerId.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.ObjectType)]
    public class FakeReponseContext : IResponseContext
    {        
        internal ISocketSendContext sendContext;
        internal Guid peerId;

        /// <summary>
        /// Both PeerToPeer and PeerToServer report true.
        /// </summary>
        bool ISocketBase.PeerToPeer
        {
            get
            {
                return true;
            }
        }

        bool ISocketBase.PeerToServer
        {
            get
            {
                return true;
            }
        }

        string ISocketBase.Protocol
        {
            get
            {
                return this.sendContext.Protocol;
            }
        }

        UdpEndPoint IResponseContext.EndPoint
        {
            get
            {
                return this.sendContext.EndPoint;
            }
        }

        /// <summary>
        /// Blocks the calling thread until the async send finishes, then returns its result.
        /// </summary>
        int IResponseContext.Send(byte[] data, int length)
        {
            FSharpAsync<int> a = this.sendContext.SendPacket(data, length, FSharpOption<Guid>.Some(this.peerId));
            return FSharpAsync.RunSynchronously<int>(a, null, null);
        }

        SocketPriority IResponseContext.Priority
        {
            get
            {
                // Always reports High priority.
                return UdpKit.SocketPriority.High;
            }
        }
    }
}
