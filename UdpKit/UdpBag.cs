/*
 * Keeps a list of items where every operation locks the list itself, and the delegates passed to
 * Map, Filter and Update run inside that lock.
 */
using System.Collections.Generic;

namespace UdpKit {
  class UdpBag<T> {
    public delegate T Modifier(T item);
    public delegate bool Predicate(T item);

    List<T> list = new List<T>();

    public void Add(T item) {
      lock (list) {
        list.Add(item);
      }
    }

    public void Remove(T item) {
      lock (list) {
        list.Remove(item);
      }
    }

    public T[] ToArray() {
      lock (list) {
        return list.ToArray();
      }
    }

    public void Map(Modifier func) {
      lock (list) {
        for (int c = 0; c < list.Count; ++c) {
          list [c] = func(list [c]);
        }
      }
    }

    public void Filter(Predicate func) {
      lock (list) {
        for (int c = 0; c < list.Count; ++c) {
          if (func(list [c]) == false) {
            list.RemoveAt(c);
            // Stepping back after RemoveAt keeps the item that slid into slot c from being
            // skipped; removing both items of [a,b] needs c to revisit 0.
            c--;
          }
        }
      }
    }

    public bool Update(Predicate predicate, Modifier modifier) {
      lock (list) {
        for (int c = 0; c < list.Count; ++c) {
          if (predicate(list [c]) == true) {
            list [c] = modifier(list [c]);
            return true;
          }
        }
      }
      return false;
    }
  }
}
