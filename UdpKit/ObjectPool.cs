/*
 * Reuses objects of one type: GetObject hands back the most recently returned item or builds a new
 * one with the generator, and PutObject stores an item for later, all under one lock.
 */
using System;
using System.Collections.Generic;
using System.IO.Compression;

namespace UdpKit {
  public class ObjectPool<T> {
    private List<T> Objects;
    private Func<T> ObjectGenerator;
    private Object PoolLock = new Object();

    public ObjectPool(Func<T> objectGenerator, int prepopulateSize = 0) {
      if (objectGenerator == null) {
        throw new ArgumentNullException("objectGenerator");
      }
      this.Objects = new List<T>(prepopulateSize);
      this.ObjectGenerator = objectGenerator;

      PrepopulatePool(prepopulateSize);
    }

    public int Count {
      get {
        lock (this.PoolLock) {
          return this.Objects.Count;
        }
      }
    }

    public T GetObject() {
      lock (this.PoolLock) {
        if (this.Objects.Count > 0) {
          var item = this.Objects[this.Objects.Count - 1];
          this.Objects.RemoveAt(this.Objects.Count - 1);
          return item;
        } else {
          // The generator runs while the lock is held, so other callers wait for it to finish.
          return this.ObjectGenerator();
        }
      }
    }

    public bool PutObject(T item) {
      lock (this.PoolLock) {
        // There is no cap or duplicate check; every item is kept and the call always returns true.
        this.Objects.Add(item);
        return true;
      }
    }

    private void PrepopulatePool(int prepopulateSize) {
      if (prepopulateSize > 0) {
        // Pulling from the still-empty pool builds each object, then all are put back, leaving
        // Count equal to prepopulateSize.
        var items = new T[prepopulateSize];

        for (int i = 0;i < prepopulateSize;i++) {
          items[i] = GetObject();
        }

        for (int i = 0;i < prepopulateSize;i++) {
          PutObject(items[i]);
        }
      }
    }

  }
}
