/*
 * Acknowledges the incoming queries that PacketParser queued. Each ProcessAcks call takes one
 * query and drops it if it does not concern the connected master server. Otherwise it builds one
 * MultiAck, folds in further queued queries from the same sender, and sends the result back to
 * that sender. After Stop closes the queue, ProcessAcks returns false, which ends the caller's
 * loop.
 */
using System;
using UdpKit.Collections;
using UdpKit.Protocol;

namespace UdpKit {
  using System.Linq;
  class QueryAcker {
    private readonly BlockingQueue<Query> QueriesToAck;
    private readonly IProtocolMessageFactory ProtocolMessageFactory;
    private readonly IProtocolMessageSender ProtocolMessageSender;
    private readonly IMasterClientProvider MasterClientProvider;

    public QueryAcker(BlockingQueue<Query> toAck, IProtocolMessageFactory protocolMessageFactory, IProtocolMessageSender protocolMessageSender, IMasterClientProvider masterClientProvider) {
      this.QueriesToAck = toAck ?? throw new ArgumentNullException(nameof(toAck));
      this.ProtocolMessageFactory = protocolMessageFactory ?? throw new ArgumentNullException(nameof(protocolMessageFactory));
      this.ProtocolMessageSender = protocolMessageSender ?? throw new ArgumentNullException(nameof(protocolMessageSender));
      this.MasterClientProvider = masterClientProvider ?? throw new ArgumentNullException(nameof(masterClientProvider));
    }

    public bool ProcessAcks() {
      Query query;
      bool msgReady = QueriesToAck.TryDequeue(out query);
      if (!msgReady) {
        UdpLog.Info("[{0}] process loop shutting down", GetType().Name);
      } else {
        TryProcessAck(query);
      }

      return msgReady;
    }

    private void TryProcessAck(Query query) {
      try {
        ProcessAck(query);
      } catch ( Exception e ) {
        UdpLog.Warn("[{0}] error acking query {1}: {2}", GetType().Name, query.MessageId, e);
      }
    }

    private void ProcessAck(Query query) {
      if ( ShouldIgnore(query) ) {
        return;
      }

      IResponseContext sender = query.Sender;
      MultiAck message = ProtocolMessageFactory.CreateMessage<MultiAck>();
      message.AddAck(query);

      // Immediately respond. Dequeue any additional queries from the same sender.
      // NOTE: The built-in predicate dequeue is non-blocking, so no need to worry about waiting or timeouts.
      Func<Query, bool> sameSender = e => e.Sender.Equals(sender) && message.AddAck(e);
      Query unused = default(Query);
      // Each successful dequeue removes one batched query; the loop stops at the first call that
      // removes nothing.
      while ( QueriesToAck.TryNonBlockingDequeue(out unused, sameSender) ) {}

      // A single send covers the first query and every query batched above.
      ProtocolMessageSender.Send(message, sender);
      UdpLog.Debug("[{0}] Sent MultiAck {1} with {2} Acks: {3}", GetType().Name, message.MessageId, message.Acks.Count(), string.Join(",", message.Acks.Select(g => g.ToString()).ToArray()) );
    }

    private bool ShouldIgnore(Query query) {
      // Null and LAN session queries are never ignored, so LAN queries are acked even without a
      // master server connection.
      if (query == null || query is LanCalleeAccept || query is LanCallerInitiate || query is LanEndSession) {
        return false;
      }

      var masterClient = MasterClientProvider.MasterClient;

      // Without a connected master client, every other query is ignored.
      if (masterClient?.ConnectedContext == null) {
        UdpLog.Debug("[{0}] Ignoring {1} query {2}; not connected to master server", GetType().Name, query.GetType(), query.MessageId);
        return true;
      }

      // A query that names a target or a sender is acked only if that endpoint is the master
      // server's; a query with neither is acked.
      if (query.Target != null &&  !query.Target.EndPoint.Equals(masterClient.ConnectedContext.EndPoint)) {
        UdpLog.Debug("[{0}] Ignoring {1} query {2}; not connected to master server [{3}]", GetType().Name, query.GetType(), query.MessageId, query.Target.EndPoint);
        return true;
      }

      if (query.Sender != null && !query.Sender.EndPoint.Equals(masterClient.ConnectedContext.EndPoint)) {
        UdpLog.Debug("[{0}] Ignoring {1} query {2}; not connected to master server [{3}]", GetType().Name, query.GetType(), query.MessageId, query.Sender.EndPoint);
        return true;
      }

      return false;
    }

    public void Stop() {
      QueriesToAck.Close();
    }
  }
}
