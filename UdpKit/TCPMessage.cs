/*
 * Pairs a byte array with a Size; struct copies share the same array.
 */
using System;

namespace UdpKit
{
	public struct TCPMessage
	{
		public byte[] Buffer;
		public int Size;
	}
}
