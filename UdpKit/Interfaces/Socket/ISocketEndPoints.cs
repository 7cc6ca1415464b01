/*
 * Exposes a socket's LAN endpoints through a getter-only array property.
 */
namespace UdpKit.Interfaces.Socket
{
  public interface ISocketEndPoints
  {
    UdpEndPoint[] LanEndPoints {get; }
  }
}
