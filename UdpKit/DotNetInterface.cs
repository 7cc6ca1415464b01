/*
 * Exposes the unicast addresses passed to the constructor as this platform interface's address
 * list.
 */
namespace UdpKit {
  public class DotNetInterface : UdpPlatformInterface {
    private UdpIPAddress[] unicastAddresses;
    public DotNetInterface(UdpIPAddress[] uni) {
      unicastAddresses = uni;
    }

    public override UdpIPAddress[] UnicastAddresses {
      get { return unicastAddresses; }
    }
  }
}
