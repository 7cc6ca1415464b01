/*
 * A set built on a Dictionary whose values stay null, with equality and hashing decided by the
 * comparer passed in.
 */
using System;
using System.Collections.Generic;

namespace UdpKit {
  class UdpSet<T> {
    private readonly Dictionary<T, Object> set;

    public int Count {
      get {
        return set.Count;
      }
    }

    public UdpSet(IEqualityComparer<T> comparer) {
      set = new Dictionary<T, Object>(comparer);
    }

    public bool Add(T value) {
      // A duplicate leaves the set unchanged and returns false instead of letting Dictionary.Add
      // throw.
      if (set.ContainsKey(value)) {
        return false;
      }
      set.Add(value, null);
      return true;
    }

    public bool Contains(T value) {
      return set.ContainsKey(value);
    }

    public bool Remove(T value) {
      return set.Remove(value);
    }

    public void Clear() {
      set.Clear();
    }
  }
}
