/*
 * Takes received packets from a blocking queue and routes protocol messages to the output queues.
 * A packet whose first byte is the protocol header is parsed by the protocol Context and stamped
 * with its sender. Query results go through the QueryManager, and every message it returns is
 * queued as processed. Incoming queries go to both the ack queue and the processed queue, and any
 * other message goes to the processed queue. Packets with another first byte are logged and
 * dropped.
 */
using UdpKit.Collections;
using UdpKit.Protocol;

namespace UdpKit {
  using System;

  class PacketParser {
    private BlockingQueue<IncomingData> DataToProcess;
    private BlockingQueue<Message> ProcessedProtocolMessages;
    private BlockingQueue<Query> QueriesToAck;
    Context ProtocolContext;
    QueryManager QueryManager;

    bool running = true;

    public PacketParser(BlockingQueue<IncomingData> toProcess, BlockingQueue<Message> processedProtocolMessages, BlockingQueue<Query> queriesToAck, Context protocolContext, QueryManager queryManager) {
      this.DataToProcess = toProcess ?? throw new ArgumentNullException(nameof(toProcess));
      this.ProcessedProtocolMessages = processedProtocolMessages ?? throw new ArgumentNullException(nameof(processedProtocolMessages));
      this.QueriesToAck = queriesToAck ?? throw new ArgumentNullException(nameof(queriesToAck));
      this.ProtocolContext = protocolContext ?? throw new ArgumentNullException(nameof(protocolContext));
      this.QueryManager = queryManager ?? throw new ArgumentNullException(nameof(queryManager));
    }

    public int Count {
      get { return DataToProcess.Count; }
    }

    public void ProcessLoop() {
      // running is checked only between packets, so Stop takes effect after the current dequeue
      // returns.
      while (running) {
        IncomingData data;
        if (DataToProcess.TryDequeue(out data)) {
          SafeProcess(data);
        } else {
          UdpLog.Info("{0} process loop shutting down", GetType().Name);
          // A failed dequeue ends the loop even while running is still true.
          break;
        }
      }
    }

    private void SafeProcess(IncomingData data) {
      try {
        Process(data);
      }
      catch ( Exception e ) {
        UdpLog.Info("Processing incoming data packet failed with error: {0}", e.ToString());
      }
    }

    private void Process(IncomingData data) {
      //this is a protocol packet
      if (data.DataBuffer[0] == Message.MESSAGE_HEADER) {
        Message message = ProtocolContext.ParseMessage(data.DataBuffer, data.DataSize);
        // The sender is attached before dispatch, since QueryAcker replies to and batches by
        // query.Sender.
        message.Sender = data.ResponseContext;

        // The checks run in this order because the last one accepts any message; the first check
        // that returns true handles the message.
        if (!TryProcessAsQueryResult(message) && 
              !TryProcessAsIncomingQuery(message) && 
              !TryProcessAsMessage(message)) {
          UdpLog.Error("[{0}] failed to process protocol message {1}", GetType().Name, message.MessageId);
        }
      } else {
        UdpLog.Info("Received unknown packet type {0} on channel {1} from {2} ({3} bytes)",
          data.DataBuffer[0], data.ResponseContext.Protocol, data.ResponseContext.EndPoint, data.DataSize);
      }
    }

    public void Stop() {
      running = false;
    }

    private bool TryProcessAsQueryResult(Message message) {
      Result result = message as Result;
      if ( result == null ) {
        return false;
      }
      foreach ( Message msg in QueryManager.ProcessResult(result) ) {
        ProcessedProtocolMessages.Enqueue(msg);
      }
      return true;
    }

    private bool TryProcessAsIncomingQuery(Message message) {
      Query query = message as Query;
      if ( query == null ) {
        return false;
      }

      // A query is both queued for acknowledgement and passed on, so it is acked and also
      // delivered.
      QueriesToAck.Enqueue(query);
      ProcessedProtocolMessages.Enqueue(message);
      return true;
    }

    private bool TryProcessAsMessage(Message message) {
      ProcessedProtocolMessages.Enqueue(message);
      return true;
    }

  }
}
