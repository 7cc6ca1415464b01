namespace UdpKit.Interfaces
{
	/// <summary>
	/// Interface which all output and input packets must satisfy
	/// </summary>
	public interface IPacket
	{
		/// <summary>
		/// A byte array that contains the packet data
		/// </summary>
		byte[] Data { get; set; }
		/// <summary>
		/// The current position of the data packet. Instead of returning a packet value
		/// at `Data[Position]`, derived classes should increment the counter and return
		/// `Data[Position++]`
		/// This is done so that you can write helper methods to automatically
		/// serialize data types
		/// </summary>
		int Position { get; }
	}
}
