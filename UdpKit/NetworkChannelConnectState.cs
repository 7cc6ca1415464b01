/*
 * Mutable record of a channel's connect status, response context and connect send time.
 */
namespace UdpKit {
  class NetworkChannelConnectState {
    public NetworkChannelConnectionStatus State { get; set; }
    public IResponseContext ResponseContext { get; set; }
    public uint ConnectSentTime { get; set; }
  }
}
