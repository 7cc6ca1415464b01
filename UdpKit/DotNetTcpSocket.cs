/*
 * Carries datagram-style messages over one TCP connection by prefixing each with a two-byte
 * length. The constructor starts an asynchronous connect. Once it succeeds, a send task drains the
 * outgoing queue onto the stream, and a read task splits the stream back into frames and queues
 * them for Poll and ReceiveData. Payloads travel in byte arrays from two pools, one per direction,
 * which are returned after use. A stream error in either task ends the connection and raises
 * OnSocketFatalError.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using UdpKit.Collections;
using UdpKit.Interfaces.Socket;

namespace UdpKit {
  public class DotNetTcpSocket : ITcpNativeSocket {
    private readonly PollableQueue<TCPMessage> incomingPackets = new PollableQueue<TCPMessage>();
    private readonly BlockingQueue<TCPMessage> outgoingPackets = new BlockingQueue<TCPMessage>();
    private readonly ObjectPool<byte[]> inPacketPool = new ObjectPool<byte[]>(() => new byte[Protocol.Constants.BufferSize], 10);
    private readonly ObjectPool<byte[]> outPacketPool = new ObjectPool<byte[]>(() => new byte[Protocol.Constants.BufferSize], 10);
    private readonly CancellationTokenSource cts = new CancellationTokenSource();

    public event Action OnSocketBufferFull;
    public event Action OnSocketFatalError;
    public event Action<UdpEndPoint> OnNoRouteToHost;

    /// <summary>
    /// The background tasks and Dispose write this flag, and the caller's thread reads it through
    /// Connected, so it is volatile.
    /// </summary>
    private volatile bool connected = false;
    private TcpClient tcpClient;
    private NetworkStream netStream;

    public string Error { get; set; }
    public UdpEndPoint RemoteEndPoint { get; private set; }
    public UdpEndPoint LocalEndPoint {
      get {
        if (tcpClient.Connected) {
          return UdpEndPoint.ConvertEndPoint(tcpClient.Client.LocalEndPoint);
        }

        return UdpEndPoint.Any;
      }
    }

    /// <summary>
    /// Returns before any connection exists, because InitializeAsync runs without being awaited.
    /// Connected stays false until the connect completes, and a failed connect is only logged.
    /// </summary>
    public DotNetTcpSocket(UdpEndPoint remoteEndpoint) {
      InitializeAsync(remoteEndpoint);
    }

    private async Task InitializeAsync(UdpEndPoint remoteEndpoint) {
      try {
        RemoteEndPoint = remoteEndpoint;
        var endpoint = UdpEndPoint.ConvertEndPoint(remoteEndpoint, true);
        UdpLog.Info($"[{nameof(DotNetTcpSocket)}]:Connect to {endpoint}");

        // An IPv6 client, so an IPv4 remote address is converted to its IPv4-mapped form before connecting.
        tcpClient = new TcpClient(AddressFamily.InterNetworkV6);
        // Dual mode lets this IPv6 socket reach IPv4 peers through mapped addresses.
        tcpClient.Client.DualMode = true;
        await tcpClient.ConnectAsync(endpoint.Address, endpoint.Port);
        netStream = tcpClient.GetStream();
        connected = true;

        // Both loops start only once the connect has completed and connected is true, since each
        // loop exits as soon as it reads false.
        Task.Run(SendTask, cts.Token);
        Task.Run(ReadTask, cts.Token);
      } catch (Exception e) {
        UdpLog.Error(Error + " Error:" + e.Message + "\n" + e.StackTrace);
      }
    }

    public bool Poll(Int32 timeout) {
      return incomingPackets.Poll(timeout);
    }

    /// <summary>
    /// Never waits. It returns 0 when no frame is queued; otherwise it copies one whole frame into
    /// buffer, returns the array to inPacketPool and reports the frame size. buffer must hold
    /// message.Size bytes, and remoteEndpoint is always set to the connected peer.
    /// </summary>
    public int ReceiveData(Byte[] buffer, Int32 bufferSize, ref UdpEndPoint remoteEndpoint) {
      remoteEndpoint = RemoteEndPoint;

      if (incomingPackets.TryNonBlockingDequeue(out TCPMessage message)) {
        Buffer.BlockCopy(message.Buffer, 0, buffer, 0, message.Size);
        inPacketPool.PutObject(message.Buffer);
        return message.Size;
      }

      return 0;
    }

    public int SendData(Byte[] buffer, Int32 bytesToSend, UdpEndPoint endpoint) {
      // Any endpoint that compares unequal to RemoteEndPoint throws, because this socket talks to
      // a single peer.
      if (endpoint != RemoteEndPoint) {
        throw new InvalidOperationException();
      }

      var message = new TCPMessage() {
        Size = bytesToSend,
        Buffer = outPacketPool.GetObject()
      };
      // The caller's bytes are copied so the caller can reuse its buffer at once, and bytesToSend
      // must fit in a BufferSize array. The returned count means queued, not yet written.
      Buffer.BlockCopy(buffer, 0, message.Buffer, 0, bytesToSend);
      outgoingPackets.Enqueue(message);
      return bytesToSend;
    }

    public bool Connected() {
      return connected;
    }

    public void Dispose() {
      // Cleared first so the read and send loops stop at their next check of the flag.
      connected = false;
      cts.Dispose();

      netStream?.Dispose();

      tcpClient?.Dispose();

      incomingPackets.Close();
      outgoingPackets.Close();
    }

    private async Task ReadTask() {
      try {
        using (var inputStream = tcpClient.GetStream()) {
          var frameSize = new byte[2];

          while (connected) {
            var index = 0;
            // ReadAsync may return fewer bytes than requested, so reading repeats until both
            // length bytes arrive. A zero-byte read means the peer closed the stream.
            while (index != frameSize.Length && connected) {
              var readSize = await inputStream.ReadAsync(frameSize, index, frameSize.Length - index, cts.Token);
              if (readSize == 0) {
                throw new EndOfStreamException("Connection closed by remote host");
              }
              index += readSize;
            }

            var size = UdpMath.ShortFromBytes(frameSize);
            var buffer = inPacketPool.GetObject();
            // A length the pooled array cannot hold gives the array back to the pool, and the
            // thrown error then ends the connection.
            if (size < 0 || size > buffer.Length) {
              inPacketPool.PutObject(buffer);
              throw new InvalidDataException("Invalid frame size " + size);
            }
            index = 0;
            while (index != size && connected) {
              var readSize = await inputStream.ReadAsync(buffer, index, size - index, cts.Token);
              if (readSize == 0) {
                throw new EndOfStreamException("Connection closed by remote host");
              }
              index += readSize;
            }

            // The queue now owns the array until ReceiveData copies the frame out and returns the
            // array to inPacketPool.
            incomingPackets.Enqueue(new TCPMessage() {
              Buffer = buffer,
              Size = size,
            });
          }
        }
      } catch (Exception e) {
        // A failure here, such as the peer closing, clears connected so the send loop also stops
        // before its next message.
        connected = false;
        HandleException(e);
      }
    }

    private async Task SendTask() {
      try {
        var frameSize = new byte[2];
        using (var outputStream = tcpClient.GetStream()) {
          while (outgoingPackets.TryDequeue(out TCPMessage packet)) {
            if (!connected) {
              break;
            }
            // The length prefix goes low byte first: a 300-byte payload (0x012C) is sent as 0x2C
            // then 0x01, followed by the payload and a flush.
            frameSize[0] = (byte)(packet.Size);
            frameSize[1] = (byte)(packet.Size >> 8);
            await outputStream.WriteAsync(frameSize, 0, frameSize.Length, cts.Token);
            await outputStream.WriteAsync(packet.Buffer, 0, packet.Size, cts.Token);
            await outputStream.FlushAsync(cts.Token);

            // The array goes back to the pool only after its frame is written; if a write fails,
            // the array is not returned.
            outPacketPool.PutObject(packet.Buffer);
          }
        }
      } catch (Exception e) {
        connected = false;
        HandleException(e);
      }
    }

    protected void HandleException(Exception e) {
      // The fatal-error event fires before Error is updated, so handlers that read Error see its
      // previous value.
      SocketFatalError();
      Error = $"[(DotNetTcpSocket]:{e.Message}";
      UdpLog.Error(Error);
      UdpLog.Error(e.StackTrace);
    }

    protected void SocketFatalError() {
      OnSocketFatalError?.Invoke();
    }
  }
}
