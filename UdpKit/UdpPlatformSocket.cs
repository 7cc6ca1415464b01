/*
 * Wraps an INativeSocket as the ISocketHandler for UDP traffic. Each receive normalises the sender
 * endpoint and wraps it in a PlatformSocketTransceiver, which holds this socket and the peer so
 * replies go straight back; contexts for the same peer and socket compare equal. The protected On
 * handlers turn socket conditions into events. A closed socket raises SocketFatalError on the
 * public raiser, and a full buffer raises SocketBufferFull. An unreachable host raises
 * SocketNoRouteToHost on the internal raiser.
 */
using UdpKit.Interfaces.Socket;

namespace UdpKit {
  using System;

  class UdpPlatformSocket : ISocketHandler {
    public const SocketPriority UDPPriority = SocketPriority.LOW;

    public IEventRaiser<UdpKitEvent> internalEventRaiser;
    public IEventRaiser<ApplicationEvent> publicEventRaiser;

    private INativeSocket socket;
    /// <summary>
    /// Set by the caller and shared by every context from this socket; NetworkReader also uses it
    /// to name its thread.
    /// </summary>
    public string Protocol { get; }

    public UdpEndPoint LocalEndPoint {
      // Throws InvalidCastException if the native socket does not also implement ISocketEndpoint.
      get { return ((ISocketEndpoint)socket).LocalEndPoint; }
    }

    public bool PeerToPeer {
      get { return true; }
    }

    public bool PeerToServer {
      get { return true; }
    }

    public bool Poll(int timeout) {
      return socket.Poll(timeout);
    }

    public event Action SocketBufferFull;

    public UdpPlatformSocket(INativeSocket socket, string protocol, IEventRaiser<UdpKitEvent> internalEventRaiser, IEventRaiser<ApplicationEvent> publicEventRaiser) {
      this.socket = socket ?? throw new ArgumentNullException(nameof(socket));
      this.internalEventRaiser = internalEventRaiser ?? throw new ArgumentNullException(nameof(internalEventRaiser));
      this.publicEventRaiser = publicEventRaiser ?? throw new ArgumentNullException(nameof(publicEventRaiser));
      Protocol = protocol;
    }

    protected virtual void OnSocketClosed() {
      UdpLog.Error("[UdpPlatformSocket]:OnSocketClosed");
      publicEventRaiser.Raise(new SocketFatalError());
    }

    protected virtual void OnSocketBufferFull() {
      UdpLog.Error("[UdpPlatformSocket]:OnSocketBufferFull");
      SocketBufferFull?.Invoke();
    }

    protected virtual void OnNoRouteToHost(UdpEndPoint endpoint) {
      // The endpoint argument is not passed on in the raised event.
      internalEventRaiser.Raise(new SocketNoRouteToHost());
    }

    public int ReceiveSync(byte[] outputBuffer, int bufferLength, out IResponseContext responseContext) {
      UdpEndPoint ep = default(UdpEndPoint);

      int bytesReceived = socket.ReceiveData(outputBuffer, outputBuffer.Length, ref ep);
      // The endpoint is normalised before the context is built, so replies and context equality
      // use the remapped address.
      ep = UdpEndPoint.ReMapIPV4MappedIPV6Address(ep);
      responseContext = CreateResponseContext(ep);
      return bytesReceived;
    }

    public IResponseContext CreateResponseContext(UdpEndPoint endPoint) {
      return new PlatformSocketTransceiver(this, endPoint);
    }

    public virtual void Dispose() {
    }

    public int SendData(byte[] buffer, int bytesToSend, UdpEndPoint endpoint) {
      return socket.SendData(buffer, bytesToSend, endpoint);
    }

    class PlatformSocketTransceiver : IResponseContext {
      UdpPlatformSocket Socket;
      public PlatformSocketTransceiver(UdpPlatformSocket socket, UdpEndPoint endpoint) {
        Socket = socket;
        EndPoint = endpoint;
      }
      public UdpEndPoint EndPoint { get; private set; }

      public string Protocol { get { return Socket.Protocol; } }

      public SocketPriority Priority { get { return UDPPriority; } }

      public bool PeerToPeer {
        get {
          return Socket.PeerToPeer;
        }
      }

      public bool PeerToServer {
        get {
          return Socket.PeerToServer;
        }
      }

      public int Send(byte[] data, int length) {
        return Socket.SendData(data, length, EndPoint);
      }

      public override bool Equals(object obj) {
        if (ReferenceEquals(null, obj)) return false;
        if (ReferenceEquals(this, obj)) return true;
        if (obj.GetType() != GetType()) return false;
        PlatformSocketTransceiver other = obj as PlatformSocketTransceiver;
        // Two contexts are equal only when both the endpoint and the owning socket match. Each
        // receive creates a new context, and QueryAcker relies on this equality to batch queries
        // from one sender.
        return EndPoint.Equals(other.EndPoint) && Socket.Equals(other.Socket);
      }

      public override int GetHashCode() {
        unchecked {
          // unchecked lets the multiplication wrap on overflow instead of throwing. Equal contexts
          // hash equally because both parts come from the fields that Equals compares.
          return (EndPoint.GetHashCode() * 397) ^ (Socket.GetHashCode());
        }
      }

      public override string ToString() {
        // Renders as the endpoint followed by the protocol name.
        return string.Format("{0} {1}", EndPoint, Protocol);
      }
    }
  }
}
