/// <summary>
/// One connection for sending and polling packets. Poll returns false with a null packet when none
/// is waiting.
/// </summary>
public interface IConnection
{
    bool IsClient { get; }
    bool IsServer { get; }
    uint ConnectionId { get; }

    /// <summary>
    /// Poll this connection for a packet
    /// </summary>
    /// <param name="packet"> The packet will be set if there was a packet, otherwise null</param>
    /// <returns> Whether there was a packet</returns>
    bool Poll(out UdpKit.UdpPacket packet);

	/// <summary>
	/// Sends a packet over the connection.
	/// </summary>
	/// <param name="packet">The packet to send</param>
	void Send(UdpKit.UdpPacket packet);

	/// <summary>
	/// Disconnects from the remote peer
	/// </summary>
	void Disconnect();

    /// <summary>
    /// Converts this connection to a readable string
    /// </summary>
    string ToString();

    UdpKit.UdpPacket AllocateUdpPacket();
}
