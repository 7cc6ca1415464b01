using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace UdpKit
{
	[StructLayout(LayoutKind.Explicit, Pack = 1, Size = 8)]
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
				return false;
			}

			int IEqualityComparer<UdpEndPoint>.GetHashCode(UdpEndPoint obj)
			{
				return 0;
			}
		}
	}
}
