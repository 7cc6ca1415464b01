/*
 * Exposes the local endpoint of a socket through a getter only.
 */
namespace UdpKit.Interfaces.Socket {
  public interface ISocketEndpoint {
    UdpEndPoint LocalEndPoint { get; }
  }
}
