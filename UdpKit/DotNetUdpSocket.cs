/*
 * Two UDP socket variants built on the IPv4 base class: a dual-stack IPv6 socket and an IPv4
 * socket with broadcast enabled. If setting a socket option fails in either constructor, the error
 * goes to HandleSocketException and does not escape the constructor.
 */
using System.Net;
using System.Net.Sockets;

namespace UdpKit {
  public class IPv6UdpDotNetSocket : IPv4UdpDotNetSocket {
    protected override AddressFamily AddressFamily {
      get { return AddressFamily.InterNetworkV6; }
    }

    public IPv6UdpDotNetSocket() {
      recvEndPoint = new IPEndPoint(IPAddress.IPv6Any, 0);
      try {
        // Turning off IPv6Only lets this one socket also exchange datagrams with IPv4 peers.
        socket.SetSocketOption(SocketOptionLevel.IPv6, SocketOptionName.IPv6Only, false);
        UdpLog.Info("[{0}] Socket constructor ProtocolType={1} SocketType={2}", nameof(IPv6UdpDotNetSocket),
          socket.ProtocolType, socket.SocketType);
      } catch (SocketException ex) {
        HandleSocketException(ex);
      }
    }

    protected override IPEndPoint TransmissionEndpoint(UdpEndPoint ep) {
      return UdpEndPoint.ConvertEndPoint(ep, true);
    }
  }

  public class BroadcastUdpDotNetSocket : IPv4UdpDotNetSocket {
    public BroadcastUdpDotNetSocket() {
      try {
        socket.EnableBroadcast = true;
      } catch (SocketException ex) {
        HandleSocketException(ex);
      }
    }

  }
}
