using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Runtime.InteropServices;

namespace UdpKit
{
	[StructLayout(LayoutKind.Explicit, Pack = 1, Size = 4)]
	public partial struct UdpIPv4Address : IEquatable<UdpIPv4Address>, IComparable<UdpIPv4Address>
	{
		/// <summary>
		/// The constructor is private, so only code inside this class can create an instance. Its
		/// members are explicit implementations, reachable only through IComparer or
		/// IEqualityComparer references.
		/// </summary>
		public class Comparer : IComparer<UdpIPv4Address>, IEqualityComparer<UdpIPv4Address>
		{
			static Comparer()
			{
			}

			private Comparer()
			{
			}

			int IComparer<UdpIPv4Address>.Compare(UdpIPv4Address x, UdpIPv4Address y)
			{
				return 0;
			}

			bool IEqualityComparer<UdpIPv4Address>.Equals(UdpIPv4Address x, UdpIPv4Address y)
			{
				return false;
			}

			int IEqualityComparer<UdpIPv4Address>.GetHashCode(UdpIPv4Address obj)
			{
				return 0;
			}
		}
	}
}
