using UdpKit.Threads;

namespace UdpKit {
	/// <summary>
	/// Everything a socket needs from its platform; UdpPlatform is the base to derive from.
	/// </summary>
	public interface IUdpPlatform : ISocketFactory, ITimestampProvider, IPlatformThread, IPlatformEncryption, INetworkAddressProvider, IBroadcastToggler {
	}
}
