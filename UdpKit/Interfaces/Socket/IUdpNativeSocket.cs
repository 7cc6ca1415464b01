/*
 * Extends the native socket with Bind to an endpoint, returning a success flag.
 */
namespace UdpKit.Interfaces.Socket 
{
	public interface IUdpNativeSocket: INativeSocket 
	{
		bool Bind(UdpEndPoint ep);
	}
}
