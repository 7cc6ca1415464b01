/*
 * Holds shared sizes; the maximum datagram size is half the buffer size.
 */
namespace UdpKit.Protocol {
	public static class Constants {
		public const int MaximumDatagramSize = 1024;
		public const int BufferSize = 2048;
		public const int EncryptorFlagLength = 7;
	}
}
