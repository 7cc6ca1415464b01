/*
 * Implements an IPv4 UDP datagram socket on top of DotNetSocket. The constructor configures socket
 * options, and ReceiveData and SendData map socket errors to return codes and to the base class's
 * buffer-full, fatal-error and no-route events. ReceiveData returns the byte count, or -1 on an
 * empty read or a socket error, or 0 once the socket has been disposed.
 */
using System;
using System.Net;
using System.Net.Sockets;

namespace UdpKit
{
  public class IPv4UdpDotNetSocket : DotNetSocket, UdpKit.Interfaces.Socket.IUdpNativeSocket {
    protected override AddressFamily AddressFamily { get { return AddressFamily.InterNetwork; } }
    protected override SocketType SocketType { get { return SocketType.Dgram; } }
    protected override ProtocolType ProtocolType { get { return ProtocolType.Udp; } }

    /// <summary>
    /// Reused across receives: ReceiveFrom overwrites it with each datagram's sender, so it is
    /// converted to a UdpEndPoint straight after the read.
    /// </summary>
    protected EndPoint recvEndPoint;

    public IPv4UdpDotNetSocket() {
      // Starts as Any:0 because ReceiveFrom needs an IPv4 endpoint object to fill in.
      recvEndPoint = new IPEndPoint(IPAddress.Any, 0);
      try {
        socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.IpTimeToLive, true);
        SetConnReset();
        UdpLog.Info("[{0}] Socket constructor ProtocolType={1} SocketType={2}",
                    nameof(IPv4UdpDotNetSocket), socket.ProtocolType, socket.SocketType);
      } catch (SocketException exn) {
        HandleSocketException(exn);
      }
    }

    public override int ReceiveData(byte[] buffer, int bufferSize, ref UdpEndPoint remoteEndpoint) {
      try {
        // The read is limited by bufferSize and not by buffer.Length, and data is always written
        // from offset 0.
        int bytesReceived = socket.ReceiveFrom(buffer, 0, bufferSize, SocketFlags.None, ref recvEndPoint);
        if (bytesReceived <= 0) {
          return -1;
        }
        remoteEndpoint = UdpEndPoint.ConvertEndPoint(recvEndPoint);
        return bytesReceived;
      } catch (ObjectDisposedException) {
        // A disposed socket is reported as 0 and, unlike socket errors, is not logged.
        return 0;
      } catch (SocketException exn) {
        if (exn.SocketErrorCode == SocketError.NoBufferSpaceAvailable) {
          SocketBufferFull();
        } else if (exn.SocketErrorCode == SocketError.NotConnected || exn.SocketErrorCode == SocketError.NotInitialized) {
          SocketFatalError();
        }
        // Every socket error is logged and stored in Error, whatever its code, after any matching
        // event has been raised.
        HandleSocketException(exn);
        return -1;
      }
    }
    public override int SendData(byte[] buffer, int bytesToSend, UdpEndPoint endpoint) {
      try {
        IPEndPoint ipEp = TransmissionEndpoint(endpoint);
        return socket.SendTo(buffer, 0, bytesToSend, SocketFlags.None, ipEp);
      } catch (SocketException exn) {
        // Only NetworkUnreachable raises NoRouteToHost, passing the intended destination. Other
        // errors are logged and return -1.
        if (exn.SocketErrorCode == SocketError.NetworkUnreachable) {
          NoRouteToHost(endpoint);
        }
        HandleSocketException(exn);
        return -1;
      }
    }

    /// <summary>
    /// Throws InvalidOperationException when the socket is not bound.
    /// </summary>
    protected void VerifyIsBound() {
      if (socket.IsBound == false) {
        throw new InvalidOperationException();
      }
    }

    protected void SetConnReset() {
      try {
        // SIO_UDP_CONNRESET (IOC_IN | IOC_VENDOR | 12), disables WSAECONNRESET and WCECONNABORTED
        var IOC_IN = 0x80000000U;
        var IOC_VENDOR = 0x18000000U;
        var SIO_UDP_CONNRESET = IOC_IN | IOC_VENDOR | 12;
        // Any failure of this control call is swallowed, so construction continues without it.
        socket.IOControl((int) SIO_UDP_CONNRESET, new[] {Convert.ToByte(false)}, null);
      } catch {
      }
    }

    public void Close() {
      socket.Close();
    }
  }
}
