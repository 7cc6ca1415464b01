/*
 * Adds Poll to BlockingQueue. Under the queue lock, Poll returns true at once if items exist.
 * Otherwise Monitor.Wait releases the lock until a pulse or the timeout, then Poll recounts the
 * items.
 */
using System.Collections.Concurrent;
using System.Threading;

namespace UdpKit.Collections {
  public class PollableQueue<T>: BlockingQueue<T> {
    public bool Poll(int millisecondsTimeout) {
      lock (queue) {
        if(queue.Count > 0) {
          return true;
        }

        Monitor.Wait(queue, millisecondsTimeout);
        return queue.Count > 0;
      }
    }
  }
}
