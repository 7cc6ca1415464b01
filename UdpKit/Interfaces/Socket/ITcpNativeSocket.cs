/*
 * Extends the native socket with the remote endpoint and a connection check.
 */
namespace UdpKit.Interfaces.Socket {
  public interface ITcpNativeSocket: INativeSocket {
    UdpEndPoint RemoteEndPoint { get; }

    bool Connected();
  }
}
