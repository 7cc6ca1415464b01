/*
 * Declares small carriers, an SDP string wrapper and an incoming-data record of response context,
 * buffer and size, plus the abstract IP address base that IPv4 and IPv6 subclasses implement. The
 * base supplies null-aware equality operators, a comparer for ordered and hashed collections,
 * bitwise AND across address families, IPv4-to-IPv6 mapping and conversion from System.Net
 * addresses.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Collections.Generic;

using UdpKit.Protocol;

namespace UdpKit {

  public class SDP {
    public string String { get; private set; }

    public SDP(string value) {
      String = value;
    }

    public override string ToString() {
      return String;
    }
  }

  public class IncomingData {

    public IncomingData(IResponseContext responseContext, byte[] buffer, int dataSize)  {
      ResponseContext = responseContext;
      DataBuffer = buffer;
      DataSize = dataSize;
    }

    public IResponseContext ResponseContext { get; }

    public byte[] DataBuffer { get; }

    public int DataSize { get; }
  }

  public abstract class UdpIPAddress : IEquatable<UdpIPAddress>, IComparable<UdpIPAddress> {

    /// <summary>
    /// Lets addresses serve as keys in ordered and hashed collections; equality is Compare
    /// returning 0, and hashing defers to the address's own GetHashCode.
    /// </summary>
    public class Comparer : IComparer<UdpIPAddress>, IEqualityComparer<UdpIPAddress> {
      public static readonly Comparer Instance = new Comparer();

      private Comparer() { }

      int IComparer<UdpIPAddress>.Compare(UdpIPAddress x, UdpIPAddress y) {
        return UdpIPAddress.Compare(x, y);
      }

      bool IEqualityComparer<UdpIPAddress>.Equals(UdpIPAddress x, UdpIPAddress y) {
        return UdpIPAddress.Compare(x, y) == 0;
      }

      int IEqualityComparer<UdpIPAddress>.GetHashCode(UdpIPAddress obj) {
        return obj.GetHashCode();
      }
    }

    public abstract bool Equals(UdpIPAddress other);

    public abstract int CompareTo(UdpIPAddress other);

    public abstract override int GetHashCode();

    public abstract override bool Equals(object obj);

    public abstract override string ToString();

    public abstract bool IsAny { get; }

    public abstract bool IsBroadcast { get; }

    public abstract bool IsPrivate { get; }

    public abstract bool IsLinkLocal { get; }

    public abstract bool IsUnicastAddressable { get; }

    /// <summary>
    /// Both operands are cast to object so null tests go by reference rather than back into this
    /// operator.
    /// </summary>
    public static bool operator ==(UdpIPAddress x, UdpIPAddress y) {
      if ((object)x == null && (object)y == null) {
        return true;
      } else if ((object)x == null && (object)y != null) {
        return false;
      } else if ((object)x != null && (object)y == null) {
        return false;
      } else {
        return x.Equals(y);
      }
    }

    public static bool operator !=(UdpIPAddress x, UdpIPAddress y) {
      if ((object)x == null && (object)y == null) {
        return false;
      } else if ((object)x == null && (object)y != null) {
        return true;
      } else if ((object)x != null && (object)y == null) {
        return true;
      } else {
        return x.Equals(y) == false;
      }
    }

    /// <summary>
    /// Same-family operands AND directly; mixed operands turn the IPv6 side into IPv4 with ToIPv4,
    /// so the result is IPv4. Nulls or other subclasses reach the ArgumentException.
    /// </summary>
    public static UdpIPAddress operator &(UdpIPAddress a, UdpIPAddress b) {
      // most specific to least specific
      if (a is UdpIPv4Address && b is UdpIPv4Address) {
        return (UdpIPv4Address)a & (UdpIPv4Address)b;
      }
      if (a is UdpIPv6Address && b is UdpIPv6Address) {
        return (UdpIPv6Address)a & (UdpIPv6Address)b;
      }

      if (a is UdpIPv4Address && b is UdpIPv6Address) {
        return (UdpIPv4Address)a & ((UdpIPv6Address)b).ToIPv4();
      }
      if (a is UdpIPv6Address && b is UdpIPv4Address) {
        return ((UdpIPv6Address)a).ToIPv4() & (UdpIPv4Address)b;
      }

      throw new ArgumentException("& not valid");
    }

    public UdpIPv6Address MapToIPv6Address() {
      if (this is UdpIPv6Address) {
        return (UdpIPv6Address)this;
      }

      var bytes = new byte[16];
      Array.Clear(bytes, 0, 16);

      var ip = (UdpIPv4Address)this;

      // Builds the IPv4-mapped IPv6 form ::ffff:a.b.c.d: ten zero bytes, two 0xFF bytes, then the
      // four IPv4 bytes with Byte3 first.
      bytes[10] = bytes[11] = 0xFF;
      bytes[12] = ip.Byte3;
      bytes[13] = ip.Byte2;
      bytes[14] = ip.Byte1;
      bytes[15] = ip.Byte0;

      return new UdpIPv6Address(bytes);
    }

    /// <summary>
    /// Returns+ if x is greater than y
    /// Returns 0 if they are the same
    /// Returns- if y is greater than x
    /// </summary>
    static int Compare(UdpIPAddress x, UdpIPAddress y) {
      // A null sorts after any address (x null gives 1, y null gives -1), two nulls or the same
      // instance give 0, and otherwise the subclass CompareTo decides.
      if ((object)x == null && (object)y != null)
        return 1;
      if ((object)y == null && (object)x != null)
        return -1;
      if ((object)y == (object)x)
        return 0;

      return x.CompareTo(y);
    }

    public static UdpIPAddress ConvertAddress(IPAddress address) {
      // GetAddressBytes yields 4 bytes for IPv4 and 16 for IPv6; any other family throws an
      // ArgumentException naming it.
      byte[] b = address.GetAddressBytes();

      switch (address.AddressFamily) {
      case AddressFamily.InterNetwork:
        return new UdpIPv4Address(b[0], b[1], b[2], b[3]);
      case AddressFamily.InterNetworkV6:
        return new UdpIPv6Address(b);
      default:
        throw new ArgumentException(string.Format("Invalid address family: {0}", address.AddressFamily), "address");
      }
    }
  }
}
