using System;
using System.Collections.Generic;
using System.Threading;

namespace UdpKit.Collections {
  /// <summary>
  /// Queue whose TryDequeue waits for an item until the queue is closed. Enqueue pulses the
  /// queue object, which PollableQueue waits on.
  /// </summary>
  public class BlockingQueue<T> : IBlockingQueue<T> {
    protected readonly Queue<T> queue;
    bool closing;

    public BlockingQueue() : this(16) { }

    public BlockingQueue(int capacity) {
      queue = new Queue<T>(capacity);
    }

    public int Count {
      get { lock (queue) { return queue.Count; } }
    }

    public void Clear() {
      lock (queue) { queue.Clear(); }
    }

    public void Close() {
      lock (queue) {
        closing = true;
        Monitor.PulseAll(queue);
      }
    }

    public void Enqueue(T item) {
      lock (queue) {
        queue.Enqueue(item);
        Monitor.PulseAll(queue);
      }
    }

    public bool TryDequeue(out T value) {
      lock (queue) {
        while (queue.Count == 0) {
          if (closing) {
            value = default(T);
            return false;
          }
          Monitor.Wait(queue);
        }
        value = queue.Dequeue();
        return true;
      }
    }

    public bool TryNonBlockingDequeue(out T value) {
      return TryNonBlockingDequeue(out value, e => true);
    }

    /// <summary>
    /// Takes the head only when the condition holds for it.
    /// </summary>
    public bool TryNonBlockingDequeue(out T value, Func<T, bool> condition) {
      lock (queue) {
        if (queue.Count > 0 && condition(queue.Peek())) {
          value = queue.Dequeue();
          return true;
        }
        value = default(T);
        return false;
      }
    }
  }
}
