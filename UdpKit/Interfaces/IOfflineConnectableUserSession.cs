/*
 * Gives a session's LAN endpoints, with an overload that excludes by Guid.
 */
using System;

namespace UdpKit.Interfaces
{
	public interface IOfflineConnectableUserSession
	{
		UdpEndPoint [] LanEndPoints();
		UdpEndPoint [] LanEndPoints(Guid exclude);
	}
}
