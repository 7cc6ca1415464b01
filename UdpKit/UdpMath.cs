namespace UdpKit
{
	/// <summary>
	/// The 2-byte little-endian length that frames TCP packets.
	/// </summary>
	public static class UdpMath
	{
		public static short ShortFromBytes(byte[] bytes)
		{
			return (short)(bytes[0] | bytes[1] << 8);
		}

		public static void CopyShortTo(ushort value, byte[] bytes)
		{
			bytes[0] = (byte)value;
			bytes[1] = (byte)(value >> 8);
		}
	}
}
