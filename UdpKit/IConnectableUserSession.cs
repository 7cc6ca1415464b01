using UdpKit.Interfaces;

namespace UdpKit {
	/// <summary>
	/// A remote user that can be called through the master server or over the LAN.
	/// </summary>
	public interface IConnectableUserSession : IUserSession, IOnlineConnectableUserSession, IOfflineConnectableUserSession {
	}
}
