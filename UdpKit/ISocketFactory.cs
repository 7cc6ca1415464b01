/*
 * Creates native sockets: a plain UDP socket, a broadcast socket bound to a local endpoint, and a
 * TCP socket aimed at a remote endpoint.
 */
using UdpKit.Interfaces.Socket;

namespace UdpKit {
    public interface ISocketFactory {
        IUdpNativeSocket CreateNativeUdpSocket();
        IUdpNativeSocket CreateNativeBroadcastSocket(UdpEndPoint localEndpoint);
        ITcpNativeSocket CreateNativeTcpSocket(UdpEndPoint remoteEndpoint);
    }
}
