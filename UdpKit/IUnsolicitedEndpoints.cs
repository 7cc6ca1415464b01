using System;

namespace UdpKit {
    /// <summary>
    /// Polling the endpoints is necessary since due to NAT we can't just
    /// respond to anything that knocks.
    /// </summary>
    public interface IUnsolicitedEndpoints {
        /// <summary>
        /// Each call returns every context that may answer for that endpoint and identifier, kept
        /// apart for peer and server traffic.
        /// </summary>
        IResponseContext[] UnsolicitedEndPointsForPeerToPeer(UdpEndPoint endPoint, Guid identifier);
        IResponseContext[] UnsolicitedEndPointsForPeerToServer(UdpEndPoint endPoint, Guid identifier);
    }
}
