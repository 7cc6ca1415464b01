/*
 * Describes a socket that is polled for application events and exposes its shutdown signal and
 * packet pool.
 */
using System.Threading;

namespace UdpKit
{
    public interface IBoltSocket
    {
        ManualResetEvent shutdownEvent { get; }
        UdpPacketPool PacketPool { get; }

        bool Poll(out ApplicationEvent ev);
    }
}
