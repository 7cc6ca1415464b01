/*
 * Enumerates ways a call session ends, with None standing for no result.
 */
namespace UdpKit
{
	public enum CallSessionTermination
	{
		Accepted,
		Rejected,
		Busy,
		Disconnected,
		ConnectionError,
		ConnectionTimeout,
		FailedToConnect,
		Cancelled,
		Incompatible,
		None
	}
}
