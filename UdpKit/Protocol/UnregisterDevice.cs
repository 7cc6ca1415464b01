using System;
using System.Net.Sockets;

namespace UdpKit.Protocol
{
    /// <summary>
    /// Adds no fields of its own and uses the usual 15 s timeout and 500 ms resend start.
    /// </summary>
    public class UnregisterDevice : Query
    {
        internal static UnregisterDevice Create(Guid peerId, byte typeId) => new UnregisterDevice(peerId, typeId);

        protected UnregisterDevice(Guid peerId, byte typeId) : 
            base(peerId, typeId, 15000, 500) // time it out after 15 seconds, start at 500 ms resends
        {
        }
    }
}
