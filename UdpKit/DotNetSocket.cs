/*
 * Wraps a System.Net.Sockets.Socket as a non-blocking native socket whose address family, socket
 * type and protocol come from abstract properties that subclasses supply. Socket exceptions during
 * construction, binding, polling and disposal are caught and logged, and the Error string is set,
 * instead of the exception propagating. Callers therefore learn of failure through return values
 * and Error. Subclasses implement sending and receiving, and they report buffer-full, fatal and
 * no-route conditions through the protected helpers, which raise the public events.
 */
using System;
using System.Net;
using System.Net.Sockets;

namespace UdpKit {
  public abstract class DotNetSocket : UdpKit.Interfaces.Socket.INativeSocket {
    protected UdpEndPoint endpoint;
    protected Socket socket;
    public event Action OnSocketBufferFull;
    public event Action OnSocketFatalError;
    public event Action<UdpEndPoint> OnNoRouteToHost;

    /// <summary>
    /// These are read from the base constructor before any subclass constructor body runs, so
    /// overrides must not depend on subclass fields.
    /// </summary>
    protected abstract AddressFamily AddressFamily {get;}
    protected abstract SocketType SocketType {get;}
    protected abstract ProtocolType ProtocolType {get;}

    public UdpEndPoint LocalEndPoint {
      get {
        try {
          // An unbound socket, or a socket exception, yields UdpEndPoint.Any rather than null or a
          // thrown exception.
          if (socket.IsBound) {
            return UdpEndPoint.ConvertEndPoint(socket.LocalEndPoint);
          }
        } catch (SocketException exn) {
          HandleSocketException(exn);
        }
        return UdpEndPoint.Any;
      }
    }

    public DotNetSocket() {
      try {
        socket = new Socket(AddressFamily, SocketType, ProtocolType);
        // In non-blocking mode, calls that cannot complete at once raise a SocketException instead
        // of waiting.
        socket.Blocking = false;
      } catch (SocketException exn) {
        HandleSocketException(exn);
      }
    }

    public string Error { get; set; }

    public virtual void Dispose() {
      try {
        Error = null;
        socket.Close();
      } catch (SocketException exn) {
        HandleSocketException(exn);
      }
    }

    public virtual bool Poll(int timeout) {
      try {
        // timeout is in milliseconds, but Socket.Poll takes microseconds, so NetworkReader's poll
        // interval of 100 becomes 100000.
        return socket.Poll(timeout * 1000, SelectMode.SelectRead);
      } catch (SocketException exn) {
        HandleSocketException(exn);
        return false;
      }
    }

    public virtual bool Bind(UdpEndPoint ep) {
      try {
        Error = null;
        IPEndPoint ipEp = TransmissionEndpoint(ep);
        socket.Bind(ipEp);
        // Reads back the address that was actually bound, so binding to port 0 records the port
        // the system picked.
        endpoint = UdpEndPoint.ConvertEndPoint(socket.LocalEndPoint);
        UdpLog.Info("[{0}.{1}] Socket bound to endpoint={2} LocalEndPoint={3}", nameof(DotNetSocket), "Bind", endpoint, socket.LocalEndPoint.ToString());
      } catch (SocketException exn) {
        HandleSocketException(exn);
      }

      // Returns true only when the socket exists and is bound; after a failed Bind, Error holds
      // the cause.
      return socket != null && socket.IsBound == true;
    }

    public abstract int ReceiveData(byte[] buffer, int bufferSize, ref UdpEndPoint remoteEndpoint);
    public abstract int SendData(byte[] buffer, int bytesToSend, UdpEndPoint endpoint);

    protected virtual void HandleSocketException(SocketException exn) {
      // Error has the form "ErrorCode:SocketErrorCode". Bind and Dispose clear it again at their
      // start.
      Error = string.Format("{0}:{1}", exn.ErrorCode, exn.SocketErrorCode);
      UdpLog.Error(Error + " Error:" + exn.Message + "\n" + exn.StackTrace);
    }

    protected virtual IPEndPoint TransmissionEndpoint(UdpEndPoint ep) {
      return UdpEndPoint.ConvertEndPoint(ep, false);
    }

    /// <summary>
    /// The null-conditional invoke means raising with no subscribers does nothing.
    /// </summary>
    protected void SocketBufferFull() {
      OnSocketBufferFull?.Invoke();
    }

    protected void SocketFatalError() {
      OnSocketFatalError?.Invoke();
    }

    protected void NoRouteToHost(UdpEndPoint endPoint) {
      OnNoRouteToHost?.Invoke(endPoint);
    }
  }
}
