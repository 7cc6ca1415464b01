/*
 * Serializes queued outgoing protocol messages and sends each one through its response context.
 * Callers drive it by calling ProcessMessages repeatedly, and each call sends at most one message.
 * ProcessMessages returns false once the queue yields nothing, and Stop relies on this by closing
 * the queue to end the loop.
 */
using UdpKit.Protocol;

namespace UdpKit {
  using System;

  class ProtocolSender {
    private readonly SendQueue ToSend;
    private readonly Context ProtocolContext;
    private readonly byte[] SendBuffer;

    public ProtocolSender(SendQueue toSend, Context protocolContext, UdpConfig udpConfig) {
      this.ToSend = toSend ?? throw new ArgumentNullException(nameof(toSend));
      this.ProtocolContext = protocolContext ?? throw new ArgumentNullException(nameof(protocolContext));
      if (udpConfig == null) throw new ArgumentNullException(nameof(udpConfig));

      // A single buffer is reused for every message, so ProcessMessages must not run concurrently
      // on the same instance.
      SendBuffer = new byte[Constants.BufferSize];
      UdpLog.Info(string.Format("[{0}] - Initialized with context type {1}", GetType().Name, protocolContext.GetType()));
    }

    /// <summary>
    /// Process a single pending message
    /// </summary>
    public bool ProcessMessages() {
      OutgoingProtocolMessage outgoing;
      bool msgReady = ToSend.TryDequeue(out outgoing);
      if (!msgReady) {
        UdpLog.Info("[{0}] process loop shutting down", GetType().Name);
      } else {
        TryProcessMessage(outgoing);
      }

      return msgReady;
    }

    private void TryProcessMessage(OutgoingProtocolMessage outgoing) {
      try {
        // Serialization or send exceptions are logged as warnings and do not end the caller's
        // loop, because ProcessMessages still returns true.
        ProcessMessage(outgoing);
      }
      catch ( Exception e ) {
        UdpLog.Warn("[{0}] error sending message {1} to {2}: {3}", GetType().Name, outgoing.Message.MessageId, outgoing.ResponseContext.EndPoint, e);
      }
    }

    private void ProcessMessage(OutgoingProtocolMessage outgoing) {
      // WriteMessage fills SendBuffer from offset 0 and returns the number of bytes written, which
      // becomes the send length.
      int dataLength = ProtocolContext.WriteMessage(outgoing.Message, SendBuffer);
      UdpLog.Info(string.Format("[{0}] - {1} - Sending message '{2}' ({3} bytes) to '{4}'", GetType().Name, "ProcessMessage", outgoing.Message.ToLogString(), dataLength, outgoing.ResponseContext.EndPoint));

      // The socket layers return -1 on error, so a negative result from Send marks a failed send.
      if (outgoing.ResponseContext.Send(SendBuffer, dataLength) < 0) {
        UdpLog.Error("[{0}] error on message {1} to {2}", GetType().Name, outgoing.Message.MessageId, outgoing.ResponseContext.EndPoint);
      }
    }

    public void Stop() {
      ToSend.Close();
    }
  }
}
