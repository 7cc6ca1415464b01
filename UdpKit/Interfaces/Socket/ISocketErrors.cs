/*
 * Reports a socket's error text and raises events for unreachable hosts, full buffers and fatal
 * failures.
 */
using System;
using UdpKit.Interfaces.Socket;

namespace UdpKit.Interfaces.Socket {
  public interface ISocketErrors {
    String Error { get; }

    event Action<UdpEndPoint> OnNoRouteToHost;
    event Action OnSocketBufferFull;
    event Action OnSocketFatalError;
  }
}
