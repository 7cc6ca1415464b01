/*
 * Returns a session's remote peer Guids for a given session source.
 */
using System;

namespace UdpKit.Interfaces
{
	public interface IOnlineConnectableUserSession
	{
		Guid[] RemotePeerIds(UdpSessionSource source);
	}
}
