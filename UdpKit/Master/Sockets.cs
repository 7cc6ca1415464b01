/*
 * Socket front ends for the master server: UDP receivers for plain and encrypted traffic, a TCP
 * accept listener, and per-connection TCP contexts with an encrypting wrapper. The UDP classes and
 * the listener bind in their constructors, in dual mode for IPv6 endpoints. Each then starts its
 * loop alongside a CancellationTokenSource that Dispose cancels before closing the socket. Packet
 * receive and send are exposed through the AsyncSocket interfaces as delayed F# async values that
 * await tasks.
 */
using System;
using System.Runtime.CompilerServices;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Collections;
using static Agent;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using static AsyncSocket;
using System.Collections.Concurrent;
using UdpKit.Encryption;
using UdpKit.Interfaces.Socket;
using UdpKit.Redis;
using UdpKit.PubSub;
using UdpKit.Protocol;

namespace UdpKit.Master
{
  #region EncryptedUDPSocket
  [Serializable]
  public partial class EncryptedUDPSocket : IDisposable, IMinimalSocket
  {
    internal MasterAgent masterAgent;
    internal ServerEncryption encryption;
    internal System.Net.Sockets.Socket socket;
    internal CancellationTokenSource cts;

    public EncryptedUDPSocket(IPEndPoint endPoint, ServerEncryption encryption, MasterAgent masterAgent)
    {
      this.masterAgent = masterAgent;
      this.encryption = encryption;
      // Binding goes through NativeUDPSocket.Bind, so an IPv6 endpoint gets the same dual-mode
      // handling as the plain socket.
      this.socket = NativeUDPSocket.Bind(endPoint);
      this.cts = new CancellationTokenSource();
      // The loop starts last, once the socket, encryption and token exist, and runs under this
      // instance's token.
      FSharpAsync.Start(this.loop(), FSharpOption<CancellationToken>.Some(this.cts.Token));
    }

    #region Implements IMinimalSocket
    UdpEndPoint ISocketEndpoint.LocalEndPoint
    {
      get
      {
        return UdpEndPoint.ConvertEndPoint(this.socket.LocalEndPoint);
      }
    }
    #endregion
    void IDisposable.Dispose()
    {
      // The token is cancelled before the socket is disposed; the loop was started with that
      // token.
      this.cts.Cancel();
      this.cts.Dispose();
      this.socket.Dispose();
    }
  }
  #endregion
  #region NativeUDPSocket
  [Serializable]
  public partial class NativeUDPSocket : IDisposable, IMinimalSocket
  {
    internal MasterAgent masterAgent;
    internal System.Net.Sockets.Socket socket;
    internal CancellationTokenSource cts;

    public NativeUDPSocket(IPEndPoint endPoint, MasterAgent masterAgent)
    {
      this.masterAgent = masterAgent;
      this.socket = Bind(endPoint);
      this.cts = new CancellationTokenSource();
      // Same order as the encrypted variant: the socket is bound before the loop starts under the
      // new token.
      FSharpAsync.Start(this.loop(), FSharpOption<CancellationToken>.Some(this.cts.Token));
    }

    /// <summary>
    /// An IPv6 endpoint is bound in dual mode, so IPv4 clients reach it too; where that is not
    /// supported the exception lets the caller fall back to IPv4.
    /// </summary>
    internal static System.Net.Sockets.Socket Bind(IPEndPoint endPoint)
    {
      var socket = new System.Net.Sockets.Socket(endPoint.AddressFamily, SocketType.Dgram, ProtocolType.Udp);
      if (endPoint.AddressFamily == AddressFamily.InterNetworkV6)
        socket.DualMode = true;
      socket.Bind(endPoint);
      return socket;
    }

    #region Implements IMinimalSocket
    UdpEndPoint ISocketEndpoint.LocalEndPoint
    {
      get
      {
        return UdpEndPoint.ConvertEndPoint(this.socket.LocalEndPoint);
      }
    }
    #endregion
    void IDisposable.Dispose()
    {
      this.cts.Cancel();
      this.cts.Dispose();
      this.socket.Dispose();
    }
  }
  #endregion
  #region EncryptedTCPSocket
  [Serializable]
  public partial class EncryptedTCPSocket : IDisposable, IMinimalSocket, AsyncSocket.ISocketContext, ISocketProtocol
  {
    internal AsyncSocket.ISocketContext socket;
    internal ServerEncryption encryption;

    public EncryptedTCPSocket(ServerEncryption encryption, AsyncSocket.ISocketContext socket)
    {
      this.socket = socket;
      this.encryption = encryption;
    }

    #region Implements ISocketProtocol
    String ISocketProtocol.Protocol
    {
      get
      {
        // The wrapped context's name gets a prefix, so wrapping a NativeTCPSocket reports
        // "Encrypted TCP".
        return "Encrypted " + ((ISocketProtocol)this.socket).Protocol;
      }
    }
    #endregion
    #region Implements ISocketSendContext
    UdpEndPoint ISocketSendContext.EndPoint
    {
      get
      {
        return ((ISocketSendContext)this.socket).EndPoint;
      }
    }
    #endregion
    #region Implements ISocketReceiveContext
    FSharpAsync<Tuple<Byte[], Int32, Guid>> ISocketReceiveContext.ReceivePacket()
    {
      // Delay defers the call, so each run of the returned async starts a fresh ReceivePacketAsync
      // task.
      return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Tuple<Byte[], Int32, Guid>>(FSharpFunc<Unit, FSharpAsync<Tuple<Byte[], Int32, Guid>>>.FromConverter(_ => FSharpAsync.AwaitTask(this.ReceivePacketAsync())));
    }
    #endregion
    #region Implements ISocketSendContext
    FSharpAsync<Int32> ISocketSendContext.SendPacket(Byte[] buffer, Int32 size, FSharpOption<Guid> identifier)
    {
      // As with receive, the send task starts only when the async runs, once per run.
      return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Int32>(FSharpFunc<Unit, FSharpAsync<Int32>>.FromConverter(_ => FSharpAsync.AwaitTask(this.SendPacketAsync(buffer, size, identifier))));
    }
    void ISocketSendContext.RemoveEncryptor(Guid id)
    {
      // Encryptor removal is keyed by peer id on the ServerEncryption instance, not on the wrapped
      // socket.
      this.encryption.RemoveEncryptor(id);
    }
    #endregion
    #region Implements IMinimalSocket
    UdpEndPoint ISocketEndpoint.LocalEndPoint
    {
      get
      {
        // This returns the wrapped context's EndPoint; for a wrapped NativeTCPSocket that is the
        // connected remote address.
        return ((ISocketSendContext)this.socket).EndPoint;
      }
    }
    #endregion
    void IDisposable.Dispose()
    {
      // Only the wrapped socket is disposed; the encryption object is left untouched.
      this.socket.Dispose();
    }
  }
  #endregion
  #region NativeTCPSocket
  [Serializable]
  public partial class NativeTCPSocket : IDisposable, IMinimalSocket, AsyncSocket.ISocketContext, ISocketProtocol
  {
    internal System.Net.Sockets.Socket connectedTcpSocket;
    /// <summary>
    /// Two-byte buffers allocated once per connection; a frame length held in two bytes is at most
    /// 65535.
    /// </summary>
    internal byte[] readFrameSize;
    internal byte[] writeFrameSize;

    public NativeTCPSocket(System.Net.Sockets.Socket connectedTcpSocket)
    {
      this.connectedTcpSocket = connectedTcpSocket;
      this.readFrameSize = new byte[2];
      this.writeFrameSize = new byte[2];
    }

    #region Implements ISocketProtocol
    String ISocketProtocol.Protocol
    {
      get
      {
        return "TCP";
      }
    }
    #endregion
    #region Implements ISocketSendContext
    UdpEndPoint ISocketSendContext.EndPoint
    {
      get
      {
        // For an accepted connection, EndPoint is the remote peer's address, while LocalEndPoint
        // below is this server's side.
        return UdpEndPoint.ConvertEndPoint(this.connectedTcpSocket.RemoteEndPoint);
      }
    }
    #endregion
    #region Implements ISocketReceiveContext
    FSharpAsync<Tuple<Byte[], Int32, Guid>> ISocketReceiveContext.ReceivePacket()
    {
      return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Tuple<Byte[], Int32, Guid>>(FSharpFunc<Unit, FSharpAsync<Tuple<Byte[], Int32, Guid>>>.FromConverter(_ => FSharpAsync.AwaitTask(this.ReceiveUnsafeAsync())));
    }
    #endregion
    #region Implements ISocketSendContext
    FSharpAsync<Int32> ISocketSendContext.SendPacket(Byte[] buffer, Int32 size, FSharpOption<Guid> identifier)
    {
      return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Int32>(FSharpFunc<Unit, FSharpAsync<Int32>>.FromConverter(_ => FSharpAsync.AwaitTask(this.SendPacketAsync(buffer, size, identifier))));
    }
    /// <summary>
    /// This class holds no encryption state, so the call does nothing.
    /// </summary>
    void ISocketSendContext.RemoveEncryptor(Guid id)
    {
    }
    #endregion
    #region Implements IMinimalSocket
    UdpEndPoint ISocketEndpoint.LocalEndPoint
    {
      get
      {
        return UdpEndPoint.ConvertEndPoint(this.connectedTcpSocket.LocalEndPoint);
      }
    }
    #endregion
    void IDisposable.Dispose()
    {
      // Close and then Dispose are both called on the connected socket.
      this.connectedTcpSocket.Close();
      this.connectedTcpSocket.Dispose();
    }
  }
  #endregion
  #region NativeTCPSocketListener
  [Serializable]
  public partial class NativeTCPSocketListener : IMinimalSocket
  {
    /// <summary>
    /// Function from one socket context to another, stored with the master agent for use by loop.
    /// </summary>
    internal FSharpFunc<AsyncSocket.ISocketContext, AsyncSocket.ISocketContext> wrapper;
    internal MasterAgent masterAgent;
    internal System.Net.Sockets.Socket listenSocket;
    internal CancellationTokenSource cts;

    public NativeTCPSocketListener(MasterAgent masterAgent, IPEndPoint endPoint, FSharpFunc<AsyncSocket.ISocketContext, AsyncSocket.ISocketContext> wrapper)
    {
      this.wrapper = wrapper;
      this.masterAgent = masterAgent;
      this.listenSocket = new System.Net.Sockets.Socket(endPoint.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
      if (endPoint.AddressFamily == AddressFamily.InterNetworkV6)
        this.listenSocket.DualMode = true;
      this.listenSocket.Bind(endPoint);
      // Up to 100 pending connections can queue before they are accepted.
      this.listenSocket.Listen(100);
      this.cts = new CancellationTokenSource();
      // loop is invoked only after the socket is bound and listening and the token source exists.
      this.loop<Unit>();
    }

    #region Implements IMinimalSocket
    UdpEndPoint ISocketEndpoint.LocalEndPoint
    {
      get
      {
        return UdpEndPoint.ConvertEndPoint(this.listenSocket.LocalEndPoint);
      }
    }
    #endregion
    void IDisposable.Dispose()
    {
      // Cancellation comes before the listening socket is disposed, matching the UDP classes.
      this.cts.Cancel();
      this.cts.Dispose();
      this.listenSocket.Dispose();
    }
  }
  #endregion
}
