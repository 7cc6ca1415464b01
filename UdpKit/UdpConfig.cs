namespace UdpKit {
	/// <summary>
	/// Timing settings of a socket, in milliseconds. The socket keeps its own copy (Duplicate), so
	/// later changes to the caller's instance do not reach it. A host's keep-alive interval must stay
	/// well below the master server's peer timeout, or the server drops the host between beats.
	/// </summary>
	public class UdpConfig {
		public uint BroadcastInterval = 1000;
		public uint HostKeepAliveInterval = 5000;
		public uint HostTimeOut = 30000;

		public UdpConfig Duplicate() {
			return (UdpConfig)MemberwiseClone();
		}
	}
}
