/*
 * Wraps a 16-byte IPv6 address in network order. It classifies the address by its leading bytes,
 * as unspecified, unique-local, link-local or multicast. It compares, hashes and orders by byte
 * content rather than by array reference.
 */
using System;
using System.Linq;

namespace UdpKit
{
	/// <summary>
	/// IPv6 address of 16 bytes in network order.
	/// </summary>
	public class UdpIPv6Address : UdpIPAddress
	{
		public static readonly UdpIPv6Address Any = new UdpIPv6Address(new byte[16]);

		readonly byte[] bytes;

		public UdpIPv6Address(byte[] bytes)
		{
			this.bytes = bytes;
		}

		public byte[] Bytes => bytes;

		/// <summary>
		/// The ::ffff:a.b.c.d form: ten zero bytes, then 0xFF 0xFF, then the IPv4 address that
		/// ToIPv4 extracts.
		/// </summary>
		public bool IsIPv4Mapped => bytes.Take(10).All(b => b == 0) && bytes[10] == 0xFF && bytes[11] == 0xFF;

		/// <summary>
		/// The last four bytes as an IPv4 address.
		/// </summary>
		public UdpIPv4Address ToIPv4() => new UdpIPv4Address(bytes[12], bytes[13], bytes[14], bytes[15]);

		public static UdpIPv6Address operator &(UdpIPv6Address a, UdpIPv6Address b)
		{
			// Masks byte by byte; both arrays are indexed 0 to 15 together.
			return new UdpIPv6Address(a.bytes.Select((x, i) => (byte)(x & b.bytes[i])).ToArray());
		}

		public override bool IsAny => bytes.All(b => b == 0);
		public override bool IsBroadcast => false;
		/// <summary>
		/// fc00::/7, the unique-local range: first byte 0xFC or 0xFD.
		/// </summary>
		public override bool IsPrivate => (bytes[0] & 0xFE) == 0xFC;
		/// <summary>
		/// fe80::/10: first byte 0xFE and the top two bits of the second byte set to 10.
		/// </summary>
		public override bool IsLinkLocal => bytes[0] == 0xFE && (bytes[1] & 0xC0) == 0x80;
		/// <summary>
		/// Excludes :: and the multicast range ff00::/8.
		/// </summary>
		public override bool IsUnicastAddressable => !IsAny && bytes[0] != 0xFF;

		public override bool Equals(UdpIPAddress other) => other is UdpIPv6Address o && o.bytes.SequenceEqual(bytes);
		public override bool Equals(object obj) => Equals(obj as UdpIPAddress);
		/// <summary>
		/// Hashes by content, so equal addresses in separate arrays hash alike, as Equals requires.
		/// </summary>
		public override int GetHashCode() => bytes.Aggregate(17, (h, b) => unchecked(h * 31 + b));

		public override int CompareTo(UdpIPAddress other)
		{
			var o = other as UdpIPv6Address;
			// A null or IPv4 address sorts before any IPv6 address.
			if ((object)o == null)
				return 1;
			for (int i = 0; i < 16; ++i)
				if (bytes[i] != o.bytes[i])
					return bytes[i].CompareTo(o.bytes[i]);
			return 0;
		}

		public override string ToString() => new System.Net.IPAddress(bytes).ToString();
	}
}
