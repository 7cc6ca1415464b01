/*
 * Recycles UdpPacket objects through a stack guarded by a lock. Release resets a packet and pushes
 * it. Acquire pops a packet or, when the stack is empty, allocates one bound to this pool. Free
 * drops every pooled packet.
 */
using System.Collections.Generic;

namespace UdpKit {
  public class UdpPacketPool {
    readonly int				packetHeaderSize;
    readonly Stack<UdpPacket>	pool = new Stack<UdpPacket>();

    public UdpPacketPool(int packetHeaderSize) {
      this.packetHeaderSize = packetHeaderSize;
    }

    public void Release(UdpPacket stream) {
      lock (pool) {
        stream.Size = 0;
        stream.Position = 0;
        stream.IsPooled = true;
        pool.Push(stream);
      }
    }

    public UdpPacket Acquire() {
      UdpPacket stream = null;

      lock (pool) {
        if (pool.Count > 0) {
          stream = pool.Pop();
        }
      }

      if (stream == null) {
        stream = new UdpPacket(new byte[Protocol.Constants.BufferSize]);
        stream.Pool = this;
      }

      stream.IsPooled = false;
      stream.Position = 0;
      // Size is counted in bits: with a hypothetical 1200-byte maximum datagram and a 4-byte
      // header, (1200 - 4) << 3 = 9568.
      stream.Size = (Protocol.Constants.MaximumDatagramSize - packetHeaderSize) << 3;
      return stream;
    }

    public void Free() {
      lock (pool) {
        while (pool.Count > 0) {
          pool.Pop();
        }
      }
    }
  }
}
