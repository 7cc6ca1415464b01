/*
 * Holds outgoing protocol messages for sending, in four internal FIFOs guarded by one lock: acks,
 * host status changes, general messages and keep-alives. Enqueue sorts each message by its exact
 * runtime type and may fold it into the head of its queue instead of adding it, marking the
 * incoming message as dropped. The dequeue methods check acks, then status changes, then general
 * messages, then keep-alives. TryDequeue waits on the lock's monitor until something is queued or
 * Close has been called, and Enqueue and Close pulse that monitor to wake it.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using UdpKit.Protocol;

namespace UdpKit {
    /// <summary>
    /// This is basically a BlockingQueue, except that we can reprioritize
    /// certain message types.
    /// </summary>
    public class SendQueue : UdpKit.Collections.IBlockingQueue<OutgoingProtocolMessage> {
        /// <summary>
        /// A new MultiAck is only compared with the head of this queue, so it holds more than one
        /// entry only when CombineAcks refuses a merge.
        /// </summary>
        readonly Queue<OutgoingProtocolMessage> AckQueue;
        readonly Queue<OutgoingProtocolMessage> StatusQueue;
        readonly Queue<OutgoingProtocolMessage> MainQueue;
        readonly Queue<OutgoingProtocolMessage> KeepAliveQueue;
        /// <summary>
        /// Set by Close and never reset; blocking dequeues still drain queued items first and
        /// return false only once everything is empty.
        /// </summary>
        private bool closing;
        public string Name { get; set; } = "";
        public bool DebugLogging { get; set; }

        /// <summary>
        /// The single monitor for all four queues, used both for mutual exclusion and for
        /// Wait/PulseAll signalling.
        /// </summary>
        object _lock = new object();

        public SendQueue() {
            AckQueue = new Queue<OutgoingProtocolMessage>(1);
            KeepAliveQueue = new Queue<OutgoingProtocolMessage>(1);
            StatusQueue = new Queue<OutgoingProtocolMessage>(1);
            MainQueue = new Queue<OutgoingProtocolMessage>();
        }

        public int Count {
            get {
                lock (_lock) {
                    return MainQueue.Count + StatusQueue.Count + KeepAliveQueue.Count + AckQueue.Count;
                }
            }
        }

        /// <summary>
        /// Clears all four queues but leaves the closing flag as it is and wakes no waiter.
        /// </summary>
        public void Clear() {
            lock (_lock) {
                AckQueue.Clear();
                KeepAliveQueue.Clear();
                StatusQueue.Clear();
                MainQueue.Clear();
            }
        }

        public void Close() {
            lock (_lock) {
                closing = true;
                // Wakes every thread blocked in TryDequeue so it re-checks the flag and returns
                // false if nothing is left.
                Monitor.PulseAll(_lock);
            }
        }

        public void Enqueue(OutgoingProtocolMessage item) {
            lock (_lock) {                
                // Exact type comparison, so subclasses of MultiAck are not routed here and fall
                // through to the later checks.
                if (item.Message.GetType() == typeof(MultiAck)) {
                    if (AckQueue.Count > 0) {
                        var peekItem = AckQueue.Peek();
                        var ackMsg = (MultiAck)item.Message;
                        // When the queued ack absorbs the new one, the new message is only flagged
                        // Dropped, and the queue count stays the same.
                        if (((MultiAck)peekItem.Message).CombineAcks(ackMsg)) {
                            // drop the ack (since we add it to the existing ack)
                            item.Message.Dropped = true;
                            LogEnqueue(item, true);
                            // Count is unchanged here, so this pulses only when the ack being
                            // merged into is the sole queued item.
                            PulseOnAddFirst();
                            return;
                        }
                    }

                    AckQueue.Enqueue(item);
                    LogEnqueue(item);
                    PulseOnAddFirst();
                    return;
                }

                if (item.Message.GetType() == typeof(PeerKeepAlive)) {
                    if (KeepAliveQueue.Count > 0) {
                        var peekItem = KeepAliveQueue.Peek();
                        var peekKeepAliveMsg = (PeerKeepAlive)peekItem.Message;
                        var keepAliveMsg = (PeerKeepAlive)item.Message;
                        // Only the head's peer is compared; a keep-alive for a different peer is
                        // queued behind it, even if that peer already has one further back.
                        if (peekKeepAliveMsg.PeerId == keepAliveMsg.PeerId) {
                            // drop the current keep-alive (one for this peer is already queued)
                            item.Message.Dropped = true;
                            LogEnqueue(item, true);
                            PulseOnAddFirst();
                            return;
                        }
                    }

                    KeepAliveQueue.Enqueue(item);
                    LogEnqueue(item);
                    PulseOnAddFirst();
                    return;
                }
                
                if (item.Message.GetType() == typeof(HostStatusChange)) {
                    if (StatusQueue.Count > 0) {
                        var peekItem = StatusQueue.Peek();
                        var statusChangeMsg = (HostStatusChange)item.Message;
                        var peekStatusChange = (HostStatusChange)peekItem.Message;
                        if (peekStatusChange.PeerId == statusChangeMsg.PeerId) {
                            // overwrite data with most recent state
                            peekStatusChange.OnlineState = statusChangeMsg.OnlineState;

                            // drop the current status change (the queued one now holds its state)
                            item.Message.Dropped = true;
                            LogEnqueue(item, true);
                            PulseOnAddFirst();
                            return;
                        }
                    }
                    StatusQueue.Enqueue(item);
                    LogEnqueue(item);
                    PulseOnAddFirst();
                    return;
                }

                // Every other message type, including subclasses of the three special types, goes
                // here in plain FIFO order.
                MainQueue.Enqueue(item);

                LogEnqueue(item);
                PulseOnAddFirst();
            }
        }

        public bool TryDequeue(out OutgoingProtocolMessage value) {
            lock (_lock) {
                // The loop re-checks after each wake, because another consumer may have taken the
                // item first; Monitor.Wait releases the lock while blocked.
                while (Count == 0) {
                    if (closing) {
                        value = null;
                        return false;
                    }
                    Monitor.Wait(_lock);
                }

                if (AckQueue.Count > 0) {
                    value = AckQueue.Dequeue();
                } else if (StatusQueue.Count > 0) {
                    value = StatusQueue.Dequeue();
                } else if (MainQueue.Count > 0) {
                    value = MainQueue.Dequeue();
                } else {
                    // Reaching this branch with Count above zero means only the keep-alive queue
                    // can hold items.
                    value = KeepAliveQueue.Dequeue();
                }

                LogDequeue(value);
                return true;
            }
        }

        void LogDequeue(OutgoingProtocolMessage current) {
            if (DebugLogging == false) {
                return;
            }
            // The caller already holds this lock, and Monitor locks are reentrant, so taking it
            // again does not block.
            lock (_lock) {
                UdpLog.Info(string.Format("[{0}] '{1}' - Dequeued message {2} to {3}.  Remaining count = {4}",
                    "SendQueue", Name, current?.Message?.ToLogString(), current?.ResponseContext?.EndPoint,
                    Count));
            }
        }

        void LogEnqueue(OutgoingProtocolMessage msg, bool wasDropped = false) {
            if (DebugLogging == false) {
                return;
            }
            lock (_lock) {
                if (!wasDropped) {
                    // Count is read after the enqueue or merge, so it includes the new item unless
                    // it was dropped.
                    UdpLog.Info(string.Format("[{0}] '{1}' - Enqueued message {2} to {3}.  Remaining count = {4}",
                            "SendQueue", Name, msg?.Message?.ToLogString(), msg?.ResponseContext?.EndPoint, Count));
                    return;
                }
                UdpLog.Info(string.Format("[{0}] '{1}' - Dropping enqueued message {2} to {3} because it is a dupe.  Remaining count = {4}",
                    "SendQueue", Name, msg?.Message?.ToLogString(), msg?.ResponseContext?.EndPoint, Count));
            }
        }

        public bool TryNonBlockingDequeue(out OutgoingProtocolMessage value) {
            lock (_lock) {
                if (AckQueue.Count > 0) {
                    value = AckQueue.Dequeue();
                } else if (StatusQueue.Count > 0) {
                    value = StatusQueue.Dequeue();
                } else if (MainQueue.Count > 0) {
                    value = MainQueue.Dequeue();
                } else if (KeepAliveQueue.Count > 0) {
                    value = KeepAliveQueue.Dequeue();
                } else {
                    value = null;
                    return false;
                }
                LogDequeue(value);
                return true;
            }
        }

        /// <summary>
        /// The condition sees only the head of each queue. If the ack head fails it but the main
        /// head passes, the main message is returned while the ack stays queued.
        /// </summary>
        public bool TryNonBlockingDequeue(out OutgoingProtocolMessage value, Func<OutgoingProtocolMessage, bool> condition) {
            lock (_lock) {
                if (AckQueue.Count > 0 && condition(AckQueue.Peek())) {
                    value = AckQueue.Dequeue();
                } else if (StatusQueue.Count > 0 && condition(StatusQueue.Peek())) {
                    value = StatusQueue.Dequeue();
                } else if (MainQueue.Count > 0 && condition(MainQueue.Peek())) {
                    value = MainQueue.Dequeue();
                } else if (KeepAliveQueue.Count > 0 && condition(KeepAliveQueue.Peek())) {
                    value = KeepAliveQueue.Dequeue();
                } else {
                    value = null;
                    return false;
                }
                LogDequeue(value);
                return true;
            }
        }

        void PulseOnAddFirst() {
            // Consumers only wait while Count is 0, so the pulse is sent when an enqueue leaves
            // exactly one item, which includes the 0 to 1 step that releases them.
            if (Count == 1) {
                Monitor.PulseAll(_lock);
            }
        }
    }
}
