/*
 * Turns a byte array into uppercase hex with no separators, or "null".
 */
using System;

namespace UdpKit
{
	public static class Util
	{
		public static string BytesToHex(byte[] bytes)
		{
			return bytes == null ? "null" : BitConverter.ToString(bytes).Replace("-", "");
		}
	}
}
