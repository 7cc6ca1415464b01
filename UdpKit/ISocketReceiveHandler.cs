/*
 * Combines socket contracts with ReceiveSync, which fills a caller buffer and outputs a response
 * context, and with Poll.
 */
using System;
using UdpKit.Interfaces.Socket;

namespace UdpKit
{
	public interface ISocketReceiveHandler : ISocketContext, ISocketBase, IDisposable, ISocketEndpoint
	{
		int ReceiveSync(byte[] outputBuffer, int bufferLength, out IResponseContext responseContext);

		bool Poll(int timeout);
	}
}
