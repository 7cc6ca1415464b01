using System.Collections.Generic;

namespace UdpKit {
/// <summary>
    /// Allows querying for network information, most notably network interfaces and broadcast addresses
    /// </summary>
    public interface INetworkAddressProvider {
        /// <summary>
        /// A single broadcast address is returned, used for LAN discovery.
        /// </summary>
        UdpIPv4Address GetBroadcastAddress();

        /// <summary>
        /// Lists every platform interface so callers can choose which ones to bind or broadcast on.
        /// </summary>
        List<UdpPlatformInterface> GetNetworkInterfaces();
    }
}
