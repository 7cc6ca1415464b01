using System;
using System.Collections.Generic;
using System.Net.Sockets;

namespace UdpKit
{
	/// <summary>
	/// IPv4 address; Byte3 is the first octet, so (a, b, c, d) reads "a.b.c.d".
	/// </summary>
	public class UdpIPv4Address : UdpIPAddress
	{
		/// <summary>
		/// Shared comparer for sorted and hashed collections; ordering defers to CompareTo and
		/// hashing to GetHashCode, with a null x placed before a non-null y and two nulls equal.
		/// </summary>
		public class Comparer : IComparer<UdpIPv4Address>, IEqualityComparer<UdpIPv4Address>
		{
			public static readonly Comparer Instance;

			static Comparer()
			{
				Instance = new Comparer();
			}

			private Comparer()
			{
			}

			int IComparer<UdpIPv4Address>.Compare(UdpIPv4Address x, UdpIPv4Address y)
			{
				return ((object)x == null) ? ((object)y == null ? 0 : -1) : x.CompareTo(y);
			}

			bool IEqualityComparer<UdpIPv4Address>.Equals(UdpIPv4Address x, UdpIPv4Address y)
			{
				return x == y;
			}

			int IEqualityComparer<UdpIPv4Address>.GetHashCode(UdpIPv4Address obj)
			{
				return obj.GetHashCode();
			}
		}

		public static readonly UdpIPv4Address Any = new UdpIPv4Address(0, 0, 0, 0);

		public readonly byte Byte0;
		public readonly byte Byte1;
		public readonly byte Byte2;
		public readonly byte Byte3;

		public UdpIPv4Address(byte a, byte b, byte c, byte d)
		{
			Byte3 = a;
			Byte2 = b;
			Byte1 = c;
			Byte0 = d;
		}

		uint Packed => (uint)(Byte3 << 24 | Byte2 << 16 | Byte1 << 8 | Byte0);

		public static UdpIPv4Address Parse(string address)
		{
			// IPAddress.Parse also accepts IPv6 text, so the family check turns that into a
			// FormatException.
			var ip = System.Net.IPAddress.Parse(address);
			if (ip.AddressFamily != AddressFamily.InterNetwork)
				throw new FormatException("Not an IPv4 address: " + address);
			return (UdpIPv4Address)ConvertAddress(ip);
		}

		public static UdpIPv4Address operator &(UdpIPv4Address a, UdpIPv4Address b)
		{
			return new UdpIPv4Address((byte)(a.Byte3 & b.Byte3), (byte)(a.Byte2 & b.Byte2), (byte)(a.Byte1 & b.Byte1), (byte)(a.Byte0 & b.Byte0));
		}

		public override bool IsAny => Packed == 0;
		public override bool IsBroadcast => Packed == uint.MaxValue;
		public override bool IsPrivate => Byte3 == 10 || (Byte3 == 172 && (Byte2 & 0xF0) == 16) || (Byte3 == 192 && Byte2 == 168);
		public override bool IsLinkLocal => Byte3 == 169 && Byte2 == 254;
		public override bool IsUnicastAddressable => !IsAny && !IsBroadcast && Byte3 < 224;

		public override bool Equals(UdpIPAddress other) => other is UdpIPv4Address o && o.Packed == Packed;
		public override bool Equals(object obj) => Equals(obj as UdpIPAddress);
		/// <summary>
		/// Hashing the packed value keeps equal addresses in the same bucket, as Equals compares
		/// that same value.
		/// </summary>
		public override int GetHashCode() => (int)Packed;

		/// <summary>
		/// IPv4 sorts before IPv6.
		/// </summary>
		public override int CompareTo(UdpIPAddress other)
		{
			if (other is UdpIPv4Address o)
				return Packed.CompareTo(o.Packed);
			return -1;
		}

		public override string ToString() => string.Format("{0}.{1}.{2}.{3}", Byte3, Byte2, Byte1, Byte0);
	}
}
