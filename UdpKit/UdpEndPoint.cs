/*
 * Pairs an address with a port as a value type, converts it to and from System.Net endpoints, and
 * gives it equality, hashing, ordering and a text form. Equality needs the same port and addresses
 * that the address type's == operator judges equal. Ordering sorts by address through
 * UdpIPAddress.Comparer, then by port. The nested Comparer hands these same Equals and GetHashCode
 * results to hashed collections.
 */
using System;
using System.Collections.Generic;
using System.Net;

namespace UdpKit
{
	public partial struct UdpEndPoint : IEquatable<UdpEndPoint>, IComparable<UdpEndPoint>
	{
		/// <summary>
		/// Members are explicit interface implementations, so they are callable only through an
		/// IEqualityComparer&lt;UdpEndPoint&gt; reference, which is how hashed collections use it.
		/// </summary>
		public class Comparer : IEqualityComparer<UdpEndPoint>
		{
			public Comparer()
			{
			}

			bool IEqualityComparer<UdpEndPoint>.Equals(UdpEndPoint x, UdpEndPoint y)
			{
				return x.Equals(y);
			}

			int IEqualityComparer<UdpEndPoint>.GetHashCode(UdpEndPoint obj)
			{
				return obj.GetHashCode();
			}
		}

		public static readonly UdpEndPoint Any = new UdpEndPoint(UdpIPv4Address.Any, 0);

		public readonly UdpIPAddress Address;
		public readonly ushort Port;

		public UdpEndPoint(UdpIPAddress address, ushort port)
		{
			Address = address;
			Port = port;
		}

		public static UdpEndPoint ConvertEndPoint(EndPoint endPoint)
		{
			var ip = (IPEndPoint)endPoint;
			return new UdpEndPoint(UdpIPAddress.ConvertAddress(ip.Address), (ushort)ip.Port);
		}

		/// <summary>
		/// With toIPv6 an IPv4 address is given IPv4-mapped; otherwise the family is kept.
		/// </summary>
		public static IPEndPoint ConvertEndPoint(UdpEndPoint endPoint, bool toIPv6)
		{
			var address = toIPv6 ? endPoint.Address.MapToIPv6Address() : endPoint.Address;
			// The four IPv4 bytes are placed Byte3 first, down to Byte0, because the IPAddress
			// byte-array constructor reads its array in network order; an IPv6 address hands over
			// its byte array as it is.
			var bytes = address is UdpIPv4Address v4 ? new[] { v4.Byte3, v4.Byte2, v4.Byte1, v4.Byte0 } : ((UdpIPv6Address)address).Bytes;
			return new IPEndPoint(new IPAddress(bytes), endPoint.Port);
		}

		public static UdpEndPoint ReMapIPV4MappedIPV6Address(UdpEndPoint endPoint)
		{
			var v6 = endPoint.Address as UdpIPv6Address;
			// The cast to object makes the null test a reference check, so it does not go through
			// any == operator the address type defines.
			return (object)v6 != null && v6.IsIPv4Mapped ? new UdpEndPoint(v6.ToIPv4(), endPoint.Port) : endPoint;
		}

		public bool Equals(UdpEndPoint other) => Port == other.Port && Address == other.Address;
		public override bool Equals(object obj) => obj is UdpEndPoint other && Equals(other);
		/// <summary>
		/// A null address hashes as 0, so the hash is just the port: a null address with port 80
		/// hashes to 80.
		/// </summary>
		public override int GetHashCode() => ((object)Address == null ? 0 : Address.GetHashCode()) ^ Port;

		public int CompareTo(UdpEndPoint other)
		{
			// The comparer is reached through IComparer because its Compare may be callable only
			// through that interface.
			int c = ((IComparer<UdpIPAddress>)UdpIPAddress.Comparer.Instance).Compare(Address, other.Address);
			return c != 0 ? c : Port.CompareTo(other.Port);
		}

		public static bool operator ==(UdpEndPoint x, UdpEndPoint y) => x.Equals(y);
		public static bool operator !=(UdpEndPoint x, UdpEndPoint y) => !x.Equals(y);

		public override string ToString()
		{
			// IPv6 addresses are wrapped in brackets so the colon before the port is not read as
			// part of the address; a null address yields only ":" and the port.
			return (Address is UdpIPv6Address ? "[" + Address + "]" : ((object)Address == null ? "" : Address.ToString())) + ":" + Port;
		}
	}
}
