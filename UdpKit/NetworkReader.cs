/*
 * Runs a dedicated thread that polls an ISocketHandler and reads each ready datagram into a fresh
 * buffer. It hands the data to the supplied Process callback, together with the reader's id and
 * the sender's response context. Stop ends the loop after the current poll, and Close also
 * disposes the handler once the loop exits. AwaitStopped blocks until the thread signals that it
 * has finished.
 */
using System;
using System.Threading;
using UdpKit.Threads;
using UdpKit.Interfaces.Socket;

namespace UdpKit {
  class NetworkReader {
    /// <summary>
    /// Milliseconds per poll; the loop rechecks the stop flag at least this often while idle.
    /// </summary>
    public const int POLL_INTERVAL = 100;

    public ISocketHandler SocketHandler {
      get;
      private set;
    }

    private int ReceiveBufferSize;

    Guid id = Guid.NewGuid();
    public Guid ID { get { return id; } }

    private IPlatformThread PlatformThread;

    private volatile bool close;
    private volatile bool stop;

    private readonly Action<Guid, IResponseContext, int, byte[]> Process;

    private IUdpThread networkReadingThread;
    private ManualResetEvent stopEvent;

    public NetworkReader(IPlatformThread platformThread, ISocketHandler receiveHandler, Action<Guid, IResponseContext, int, byte[]> process, int bufferSize) {
      SocketHandler = receiveHandler ?? throw new ArgumentNullException(nameof(receiveHandler));
      PlatformThread = platformThread ?? throw new ArgumentNullException(nameof(platformThread));
      ReceiveBufferSize = bufferSize;
      stopEvent = new ManualResetEvent(false);

      Process = process;
      // The thread starts inside the constructor, so Process can be called before the constructor
      // has returned.
      Start();
    }

    private void ReadLoop() {
      stopEvent.Reset();

      while(!this.stop) {
        if (SocketHandler.Poll(POLL_INTERVAL)) {
          // A new buffer is allocated for each packet, so Process can keep the array without the
          // next read overwriting it.
          byte[] buffer = new byte[ReceiveBufferSize];
          IResponseContext rc;
          int bytesReceived = SocketHandler.ReceiveSync(buffer, buffer.Length, out rc);

          // The byte count is passed on unchanged, including 0 or negative values from the
          // handler.
          Process(ID, rc, bytesReceived, buffer);
        }
      }
      // Dispose runs on the reader thread after the last read, so the handler is not closed during
      // an active receive.
      if (close) {
        SocketHandler.Dispose();
      }
      if (stop) {
        UdpLog.Info("UdpKit network read thread shutdown with id {0}", networkReadingThread.ID);
        stopEvent.Set();
      }
    }

    public void Start()
    {
      stop = false;
      networkReadingThread = PlatformThread.CreateThread("Network Read Thread " + SocketHandler.Protocol, ReadLoop);
      networkReadingThread.Start();
      UdpLog.Info("UdpKit network read thread started with id {0}", networkReadingThread.ID);
    }

    public void Stop() {
      stop = true;
    }

    public void Close() {
      this.close = true;
      this.Stop();
    }

    public bool AwaitStopped(int millisecondTimeout) {
      // A timeout of -1 waits indefinitely.
      return stopEvent.WaitOne(millisecondTimeout);
    }

    public bool AwaitStopped() {
      return AwaitStopped(-1);
    }
  }
}
