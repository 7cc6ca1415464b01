using System;
using System.Runtime.CompilerServices;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Collections;
using Agent;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using AsyncSocket;
using System.Collections.Concurrent;
using UdpKit.Encryption;
using UdpKit.Interfaces.Socket;
using UdpKit.Redis;
using UdpKit.PubSub;
using UdpKit.Protocol;

namespace UdpKit.Master
{
  #region EncryptedUDPSocket
  /// <summary>
  /// UDP listener that decrypts datagrams before they are passed to the master agent.
  /// </summary>
  [Serializable]
  public class EncryptedUDPSocket : IDisposable, IMinimalSocket
  {
    internal MasterAgent masterAgent;
    internal ServerEncryption encryption;
    internal System.Net.Sockets.Socket socket;
    internal CancellationTokenSource cts;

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
      // Cancel comes before Dispose so the receive loop sees the cancellation and does not use a
      // disposed token source; the socket is closed last.
      this.cts.Cancel();
      this.cts.Dispose();
      this.socket.Dispose();
    }
    internal FSharpAsync<Unit> loop()
    {
      // Delayed, so no receive happens until the returned workflow is started.
      return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Unit>(new EqualityHelpers.SocketAsyncHelpers.EncryptedReceiveLoopStart(this));
    }
  }
  #endregion
  #region NativeUDPSocket
  /// <summary>
  /// Plain UDP listener that forwards datagrams to the master agent without encryption.
  /// </summary>
  [Serializable]
  public class NativeUDPSocket : IDisposable, IMinimalSocket
  {
    internal MasterAgent masterAgent;
    internal System.Net.Sockets.Socket socket;
    internal CancellationTokenSource cts;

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
    internal FSharpAsync<T> loop<T>()
    {
      return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<T>(new EqualityHelpers.SocketAsyncHelpers.NativeReceiveWorkflowGeneric<T>(this));
    }
  }
  #endregion
  #region EncryptedTCPSocket
  /// <summary>
  /// Decorator over another socket context: it encrypts on send and decrypts on receive, and passes
  /// endpoint and dispose through to the inner socket.
  /// </summary>
  [Serializable]
  public class EncryptedTCPSocket : IDisposable, IMinimalSocket, ISocketContext, ISocketProtocol
  {
    internal ISocketContext socket;
    internal ServerEncryption encryption;

    #region Implements ISocketProtocol
    String ISocketProtocol.Protocol
    {
      get
      {
        // For example, an inner "TCP" socket is reported as "Encrypted TCP".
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
      return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Tuple<Byte[], Int32, Guid>>(new EqualityHelpers.AsyncSocketWorkflows.ReceivePacketStart(this));
    }
    #endregion
    #region Implements ISocketSendContext
    FSharpAsync<Int32> ISocketSendContext.SendPacket(Byte[] buffer, Int32 size, FSharpOption<Guid> identier)
    {
      return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Int32>(new EqualityHelpers.AsyncSocketWorkflows.EncryptAndSend(this, buffer, size, identier));
    }
    void ISocketSendContext.RemoveEncryptor(Guid id)
    {
      ((BaseEncryption)this.encryption).RemoveEncryptor(id);
    }
    #endregion
    #region Implements IMinimalSocket
    UdpEndPoint ISocketEndpoint.LocalEndPoint
    {
      get
      {
        // Reports the peer's endpoint of the inner socket, not a local bound address.
        return ((ISocketSendContext)this.socket).EndPoint;
      }
    }
    #endregion
    void IDisposable.Dispose()
    {
      this.socket.Dispose();
    }
  }
  #endregion
  #region NativeTCPSocket
  /// <summary>
  /// Raw TCP connection that sends and receives length-prefixed frames; the two buffers hold the
  /// size prefix for reads and for writes.
  /// </summary>
  [Serializable]
  public class NativeTCPSocket : IDisposable, IMinimalSocket, ISocketContext, ISocketProtocol
  {
    internal System.Net.Sockets.Socket connectedTcpSocket;
    internal byte[] readFrameSize;
    internal byte[] writeFrameSize;

    /// <summary>
    /// Completes with whether the requested bytes were filled, reading in a loop because a single
    /// receive may return fewer bytes than asked for.
    /// </summary>
    internal FSharpAsync<bool> ReceiveExactly(Byte[] buffer, Int32 offset, Int32 size, Int32 count)
    {
      return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<bool>(new EqualityHelpers.AsyncSocketWorkflows.ReceiveExactlyWorkflow(this, buffer, offset, size, count));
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
        return UdpEndPoint.ConvertEndPoint(this.connectedTcpSocket.RemoteEndPoint);
      }
    }
    #endregion
    #region Implements ISocketReceiveContext
    FSharpAsync<Tuple<Byte[], Int32, Guid>> ISocketReceiveContext.ReceivePacket()
    {
      // Each packet is read as a size prefix followed by exactly that many bytes, which rebuilds
      // message boundaries on the TCP stream.
      return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Tuple<Byte[], Int32, Guid>>(new EqualityHelpers.AsyncSocketWorkflows.ReadFrameSizeWorkflow(this));
    }
    #endregion
    #region Implements ISocketSendContext
    FSharpAsync<Int32> ISocketSendContext.SendPacket(Byte[] buffer, Int32 size, FSharpOption<Guid> identifier)
    {
      // The send is checked against the buffer bounds before the frame is written.
      return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Int32>(new EqualityHelpers.AsyncSocketWorkflows.BufferOverrunCheck(this, buffer, size));
    }
    /// <summary>
    /// Nothing to do, because this socket keeps no per-peer encryption state.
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
      this.connectedTcpSocket.Close();
      this.connectedTcpSocket.Dispose();
    }
  }
  #endregion
  #region NativeTCPSocketListener
  /// <summary>
  /// Accepts TCP connections, passes each one through the wrapper (for example to add encryption),
  /// and hands its first packet to the master agent.
  /// </summary>
  [Serializable]
  public class NativeTCPSocketListener : IMinimalSocket
  {
    internal FSharpFunc<ISocketContext, ISocketContext> wrapper;
    internal MasterAgent masterAgent;
    internal System.Net.Sockets.Socket listenSocket;
    internal CancellationTokenSource cts;

    /// <summary>
    /// The attempts count limits how often reading the first packet is tried before the connection
    /// is given up.
    /// </summary>
    internal FSharpAsync<Unit> firstPacket(ISocketContext socket, Int32 attempts)
    {
      return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Unit>(new EqualityHelpers.AsyncSocketWorkflows.FirstPacketWorkflow(this, socket, attempts));
    }
    internal FSharpAsync<T> loop<T>()
    {
      return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<T>(new EqualityHelpers.AsyncSocketWorkflows.AcceptLoopWorkflow<T>(this));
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
      this.cts.Cancel();
      this.cts.Dispose();
      this.listenSocket.Dispose();
    }
  }
  #endregion
}
