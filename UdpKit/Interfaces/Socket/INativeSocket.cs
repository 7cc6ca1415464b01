/*
 * Combines error reporting, minimal socket and local endpoint contracts with Poll, SendData and
 * ReceiveData. ReceiveData writes the sender into remoteEndpoint by ref.
 */
using System;
using UdpKit.Interfaces.Socket;

namespace UdpKit.Interfaces.Socket {
  public interface INativeSocket: ISocketErrors, IMinimalSocket, ISocketEndpoint, IDisposable {
  

    bool Poll(int timeout);
    int SendData(byte[] buffer, int bytesToSend, UdpEndPoint endpoint);
    int ReceiveData(byte[] buffer, int bufferSize, ref UdpEndPoint remoteEndpoint);
  }
}
