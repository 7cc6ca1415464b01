/*
 * Supplies a precision time as an unsigned 32-bit value.
 */
namespace UdpKit {

	public interface ITimestampProvider {
		uint GetPrecisionTime();
	}
}
