/*
 * Receives plain UDP datagrams and posts each one, unchanged, to the master agent with a send
 * context that replies to its sender over the same socket. loop wraps loopAsync as a deferred F#
 * async. The loop ends when the socket is closed or disposed. Other receive errors are logged and
 * receiving goes on, and zero-byte datagrams are skipped. NativeSendContext has no encryption, so
 * replies go out exactly as given.
 */
namespace UdpKit.Master {
  using System;
  using System.Net;
  using System.Threading.Tasks;

  using Microsoft.FSharp.Control;
  using Microsoft.FSharp.Core;

  /// <summary>
  ///   Handles UDP communication with sockets for native communication.
  /// </summary>
  partial class NativeUDPSocket {

    public FSharpAsync<Unit> loop() {
      return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(
        FSharpFunc<Unit, FSharpAsync<Unit>>.FromConverter(_ => FSharpAsync.AwaitTask(loopAsync())));
    }

    async Task loopAsync() {
      while (true) {
        // A fresh buffer is needed for each datagram because the buffer itself is posted. Reusing
        // it would overwrite data the agent has not read yet.
        var buffer = new byte[UdpKit.Protocol.Constants.BufferSize];
        // Each datagram gets its own endpoint ref because NativeSendContext keeps it for replies.
        var remoteEndpoint = new FSharpRef<EndPoint>(new IPEndPoint(IPAddress.Any, 0));

        int bytesReceived;

        try {
          bytesReceived = await FSharpAsync.StartAsTask(AsyncSocket.ReceiveFromAsync(socket, buffer, remoteEndpoint, null, null), null, null);
        }
        catch (System.Net.Sockets.SocketException ex) when (ex.SocketErrorCode == System.Net.Sockets.SocketError.OperationAborted) {
          // A receive pending when the socket is closed ends this way.
          bytesReceived = -1;
        }
        catch (ObjectDisposedException) {
          bytesReceived = -1;
        }
        catch (Exception ex) {
          UdpLog.Error("[NativeUDPSocket] Socket Error {0}", ex);
          bytesReceived = 0;
        }

        if (bytesReceived > 0) {
          // The buffer is posted with bytesReceived as its length, not trimmed to it.
          masterAgent.Post.Invoke(MasterAgentMessage.NewSocketPacket(buffer, bytesReceived, new NativeSendContext(this, remoteEndpoint)));
        }
        else if (bytesReceived < 0) {
          return;
        }
      }
    }

    sealed class NativeSendContext : AsyncSocket.ISocketSendContext {
      readonly NativeUDPSocket owner;
      readonly FSharpRef<EndPoint> remoteEndpoint;

      public NativeSendContext(NativeUDPSocket owner, FSharpRef<EndPoint> remoteEndpoint) {
        this.owner = owner;
        this.remoteEndpoint = remoteEndpoint;
      }

      string AsyncSocket.ISocketProtocol.Protocol {
        get { return "UDP"; }
      }

      UdpEndPoint AsyncSocket.ISocketSendContext.EndPoint {
        get { return UdpEndPoint.ConvertEndPoint(remoteEndpoint.contents); }
      }

      /// <summary>
      /// The id is ignored, and the first size bytes of buffer are sent starting at offset 0.
      /// </summary>
      FSharpAsync<int> AsyncSocket.ISocketSendContext.SendPacket(byte[] buffer, int size, FSharpOption<Guid> _) {
        return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(
          FSharpFunc<Unit, FSharpAsync<int>>.FromConverter(__ =>
            AsyncSocket.SendToAsync(owner.socket, buffer, remoteEndpoint.contents, FSharpOption<int>.Some(0), FSharpOption<int>.Some(size))));
      }

      /// <summary>
      /// This socket has no encryptors, so there is nothing to remove.
      /// </summary>
      void AsyncSocket.ISocketSendContext.RemoveEncryptor(Guid id) {
      }
    }
  }
}
