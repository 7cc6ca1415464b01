/*
 * Adapts an ITcpNativeSocket to the ISocketHandler interface used by NetworkReader and the
 * protocol classes. It reports itself as TCP and as peer-to-server only. Every receive produces a
 * TcpResponseContext whose Send routes back through this adapter to the native socket.
 */
using UdpKit.Interfaces.Socket;

namespace UdpKit {
  using System;
  class TcpPlatformSocket : ISocketHandler {
    /// <summary>
    /// TCP contexts report MEDIUM priority, while UDP contexts report LOW.
    /// </summary>
    public const SocketPriority TCPPriority = SocketPriority.MEDIUM;

    private ITcpNativeSocket socket;

    public TcpPlatformSocket(ITcpNativeSocket socket) {
      this.socket = socket ?? throw new ArgumentNullException(nameof(socket));
    }

    public UdpEndPoint LocalEndPoint {
      get { return socket.LocalEndPoint; }
    }

    public string Protocol {
      get {
        return "TCP";
      }
    }

    public bool PeerToPeer {
      get {
        return false;
      }
    }

    public bool PeerToServer {
      get {
        return true;
      }
    }

    public IResponseContext CreateResponseContext(UdpEndPoint endPoint) {
      return new TcpResponseContext(this, endPoint);
    }

    /// <summary>
    /// Does nothing, so NetworkReader.Close leaves the native TCP socket open.
    /// </summary>
    public void Dispose() {

    }

    public bool Poll(int timeout) {
      return socket.Poll(timeout);
    }

    public int ReceiveSync(byte[] outputBuffer, int bufferLength, out IResponseContext responseContext) {
      UdpEndPoint ep = default(UdpEndPoint);
      int bytesReceived = socket.ReceiveData(outputBuffer, bufferLength, ref ep);
      // The context is built even when the receive fails, so callers must check the returned
      // count.
      responseContext = CreateResponseContext(ep);
      return bytesReceived;
    }

    public int SendData(byte[] buffer, int dataLength, UdpEndPoint endPoint) {
      // A mismatched endpoint is only logged; the data is still passed to the native socket.
      if (!endPoint.Equals(socket.RemoteEndPoint)) {
        UdpLog.Warn("TcpPlatformSocket:SendData Ignoring TCP going to wrong endpoint.");
      }

      return socket.SendData(buffer, dataLength, endPoint);
    }

    class TcpResponseContext : IResponseContext {
      TcpPlatformSocket socket;
      public UdpEndPoint EndPoint { get; }

      public SocketPriority Priority => TCPPriority;

      public string Protocol => socket.Protocol;

      public bool PeerToPeer => socket.PeerToPeer;

      public bool PeerToServer => socket.PeerToServer;

      public TcpResponseContext(TcpPlatformSocket socket, UdpEndPoint endPoint) {
        this.socket = socket;
        EndPoint = endPoint;
      }

      public int Send(byte[] data, int length) {
        return socket.SendData(data, length, EndPoint);
      }
    }
  }
}
