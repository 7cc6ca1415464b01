/*
 * Carries an endpoint as a port plus raw address bytes and converts implicitly between System.Net
 * EndPoint, UdpEndPoint and itself; a 4-byte array stands for IPv4 and a 16-byte array for IPv6.
 */
using System.Net;

namespace UdpKit {
  public class EndPointSurrogate {
    public int Port { get; set; }

    public byte[] Bytes;

    public EndPointSurrogate(EndPoint ep) {
      var ipEndPoint = ep as IPEndPoint;

      // Any EndPoint that is not an IPEndPoint leaves Port at 0 and Bytes null.
      if (ipEndPoint != null) {
        Port = ipEndPoint.Port;
        Bytes = ipEndPoint.Address.GetAddressBytes();
      }
    }

    public EndPointSurrogate(UdpEndPoint ep) {
      if (ep == default(UdpEndPoint)) {
        return;
      }

      byte[] bytes;
      if (ep.Address is UdpIPv4Address) {
        var ip = ((UdpIPv4Address)ep.Address);
        // Byte3 is written first, so the array holds the bytes in the reverse of Byte0..Byte3
        // order.
        bytes = new byte[] { ip.Byte3, ip.Byte2, ip.Byte1, ip.Byte0 };
      } else {
        bytes = ((UdpIPv6Address)ep.Address).Bytes;
      }

      Port = ep.Port;
      Bytes = bytes;
    }

    private EndPoint Deserialize() {
      return new IPEndPoint(new IPAddress(Bytes), Port);
    }

    public static implicit operator EndPoint(EndPointSurrogate surrogate) {
      return surrogate.Deserialize();
    }

    public static implicit operator EndPointSurrogate(EndPoint ep) {
      return new EndPointSurrogate(ep);
    }

    public static implicit operator EndPointSurrogate(UdpEndPoint ep) {
      return new EndPointSurrogate(ep);
    }

    public static implicit operator UdpEndPoint(EndPointSurrogate surrogate) {
      UdpIPAddress addr = UdpIPv4Address.Any;

      // Null bytes or any length other than 4 or 16 fall back to UdpIPv4Address.Any; the port is
      // cast to ushort, so 70000 becomes 4464.
      if (surrogate.Bytes != null) {
        if (surrogate.Bytes.Length == 4)
          addr = new UdpIPv4Address(surrogate.Bytes[0], surrogate.Bytes[1], surrogate.Bytes[2], surrogate.Bytes[3]);
        else if (surrogate.Bytes.Length == 16) {
          addr = new UdpIPv6Address(surrogate.Bytes);
        }
      }

      return new UdpEndPoint(addr, (ushort)surrogate.Port);
    }
  }
}
