namespace UdpKit {
	/// <summary>
	/// A socket that both reads and sends, as a NetworkReader drives it.
	/// </summary>
	public interface ISocketHandler : ISocketReceiveHandler, ISocketSendHandler {
	}
}
