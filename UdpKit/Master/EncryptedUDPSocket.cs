/*
 * Receives datagrams, decrypts each one and posts the plaintext to the master agent with a send
 * context that encrypts replies to the same sender. loop runs loopAsync as an F# async. It ends
 * when the socket is closed or disposed. Other receive errors, empty datagrams and packets that
 * fail to decrypt are skipped. Every EncryptedSendContext holds the owning socket and the sender
 * of one datagram, so replies share that socket and its encryption state.
 */
namespace UdpKit.Master {
  using System;
  using System.Net;
  using System.Threading.Tasks;

  using Microsoft.FSharp.Control;
  using Microsoft.FSharp.Core;

  using UdpKit.Encryption;

  /// <summary>
  /// Handles UDP communication with sockets for encrypted communication
  /// </summary>
  partial class EncryptedUDPSocket {

    /// <summary>
    /// Delay defers the call, so loopAsync starts only when the returned async is run, and starts
    /// again on each run.
    /// </summary>
    public FSharpAsync<Unit> loop() {
      return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(
        FSharpFunc<Unit, FSharpAsync<Unit>>.FromConverter(_ => FSharpAsync.AwaitTask(loopAsync())));
    }

    async Task loopAsync() {
      while (true) {
        // A new buffer and endpoint ref are made for each datagram because the ref is captured by
        // the posted send context. Reusing one ref would point earlier replies at a later sender.
        var buffer = new byte[UdpKit.Protocol.Constants.BufferSize];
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

        // There are three outcomes. A positive count is processed. A value of -1, from a closed or
        // disposed socket, ends the loop. A value of 0, from a logged error or an empty datagram,
        // just receives again.
        if (bytesReceived > 0) {
          var eid = Guid.Empty;
          byte[] data;

          try {
            // Decrypt fills eid; data may differ in length from bytesReceived, so data.Length is posted.
            data = encryption.Decrypt(buffer, bytesReceived, out eid);
          }
          catch (Exception ex) {
            // A packet that fails to decrypt is dropped without stopping the loop.
            UdpLog.Warn("[EncryptedUDPSocket] Failed to decrypt packet from {0}: {1}", remoteEndpoint.contents, ex.Message);
            continue;
          }

          // The 7-byte marker that Decrypt returns for an installed key is only logged, never
          // posted.
          if (data.Length == UdpKit.Protocol.Constants.EncryptorFlagLength) {
            UdpLog.Info("[EncryptedUDPSocket] Processed encryptor from {0}", remoteEndpoint.contents);
            continue;
          }

          masterAgent.Post.Invoke(MasterAgentMessage.NewSocketPacket(data, data.Length, new EncryptedSendContext(this, remoteEndpoint)));
        }
        else if (bytesReceived < 0) {
          return;
        }
      }
    }

    sealed class EncryptedSendContext : AsyncSocket.ISocketSendContext {
      readonly EncryptedUDPSocket owner;
      readonly FSharpRef<EndPoint> remoteEndpoint;

      public EncryptedSendContext(EncryptedUDPSocket owner, FSharpRef<EndPoint> remoteEndpoint) {
        this.owner = owner;
        this.remoteEndpoint = remoteEndpoint;
      }

      string AsyncSocket.ISocketProtocol.Protocol {
        get { return "Encrypted UDP"; }
      }

      UdpEndPoint AsyncSocket.ISocketSendContext.EndPoint {
        get { return UdpEndPoint.ConvertEndPoint(remoteEndpoint.contents); }
      }

      FSharpAsync<int> AsyncSocket.ISocketSendContext.SendPacket(byte[] buffer, int size, FSharpOption<Guid> id) {
        return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(
          FSharpFunc<Unit, FSharpAsync<int>>.FromConverter(_ => FSharpAsync.AwaitTask(sendPacket(buffer, size, id))));
      }

      /// <summary>
      /// Drops the encryptor from the owning socket's encryption state, which every context of that
      /// socket shares.
      /// </summary>
      void AsyncSocket.ISocketSendContext.RemoveEncryptor(Guid id) {
        owner.encryption.RemoveEncryptor(id);
      }

      async Task<int> sendPacket(byte[] buffer, int size, FSharpOption<Guid> id) {
        // An F# None option arrives as null, so a reply with no encryptor id is dropped and
        // reports 0 bytes sent.
        if (id == null) {
          UdpLog.Warn("[EncryptedUDPSocket.Post] Failed to encrypt: No encryptor identifier supplied from {0}", remoteEndpoint.contents);
          return 0;
        }

        try {
          var eid = id.Value;
          // The encryptor is looked up by id at send time, and a MissingEncryptorException from
          // this step is logged as expired. The whole encrypted array is then sent from offset 0.
          var encrypted = BaseEncryption.Encrypt(owner.encryption.GetEncryptor(eid), eid, buffer, size);

          return await FSharpAsync.StartAsTask(
            AsyncSocket.SendToAsync(owner.socket, encrypted, remoteEndpoint.contents, FSharpOption<int>.Some(0), FSharpOption<int>.Some(encrypted.Length)),
            null, null);
        }
        catch (MissingEncryptorException) {
          UdpLog.Warn("[EncryptedUDPSocket.Post] Failed to encrypt: Expired encryptor from {0}", remoteEndpoint.contents);
          return 0;
        }
        catch (Exception) {
          // Any other failure also reports 0 bytes sent, so no exception reaches the caller's
          // async.
          return 0;
        }
      }
    }
  }
}
