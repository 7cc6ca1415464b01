/*
 * Ranks socket priority from High = 1, so the default zero matches no member.
 */
namespace UdpKit
{
	public enum SocketPriority
	{
		High = 1,
		MEDIUM,
		LOW,
		Lowest,
	}
}
