/*
 * Defines socket role contracts. ISocketBase gives the protocol name and the peer-to-peer and
 * peer-to-server flags, which every other interface here inherits. ISocketContext creates
 * IResponseContext objects that each send to a fixed EndPoint with a priority. ISocketSendHandler
 * instead takes the target endpoint on each SendData call.
 */
using System;

namespace UdpKit
{
    public interface ISocketBase
    {
        string Protocol { get; }
        bool PeerToPeer { get; }
        bool PeerToServer { get; }
    }
    

    public interface IResponseContext : ISocketBase
    {
        UdpEndPoint EndPoint { get; }
        int Send(byte[] data, int length);

        SocketPriority Priority { get; }
    }

    public interface ISocketContext : ISocketBase, System.IDisposable
    {
        IResponseContext CreateResponseContext(UdpEndPoint endPoint);
    }

    public interface ISocketSendHandler : ISocketBase, Interfaces.Socket.IMinimalSocket, Interfaces.Socket.ISocketEndpoint, IDisposable
    {
        int SendData(byte[] buffer, int dataLength, UdpEndPoint endPoint);
    }
}
