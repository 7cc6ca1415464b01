using System;

namespace UdpKit.Interfaces.Socket
{
	/// <summary>
	/// A socket that can tell where it is bound and be closed.
	/// </summary>
	public interface IMinimalSocket : ISocketEndpoint, IDisposable
	{
	}
}
