/*
 * Declares a queue with a blocking dequeue, non-blocking dequeues (one filtered by a predicate on
 * the item), and Clear and Close.
 */
using System;

namespace UdpKit.Collections {
  public interface IBlockingQueue<T> {
    int Count { get; }

    void Clear();
    void Close();
    void Enqueue(T item);

    bool TryDequeue(out T value);
    bool TryNonBlockingDequeue(out T value);
    bool TryNonBlockingDequeue(out T value, Func<T, bool> condition);
  }
}
