/*
 * Lets a caller switch broadcasting on or off.
 */
namespace UdpKit
{
	public interface IBroadcastToggler
	{
		void EnableBroadcast();
		void DisableBroadcast();
	}
}
