/*
 * Small value type that pairs a time and a sequence number with an untyped object.
 */
using System;
using UdpKit.Protocol;

namespace UdpKit {
    internal struct UdpPipeHandle {
        public uint Time;
        public uint Sequence;
        public Object Object;
    }
}
