using System;

namespace UdpKit
{
	/// <summary>
	/// Where a session was learnt: from the master server or from a LAN broadcast.
	/// </summary>
	public enum UdpSessionSource
	{
		Master,
		Lan
	}

	/// <summary>
	/// One host as the session list knows it. Source and the LAN endpoint are set by the receiver
	/// and are not sent.
	/// </summary>
	public class UdpSession
	{
		internal Guid _id;
		internal string _userIdentifier;
		internal byte[] _protocolToken;
		internal string _applicationId;
		internal string _applicationVersion;
		internal OnlineState _onlineState;
		internal UdpSessionSource _source;
		internal UdpEndPoint _lanEndPoint;
		internal ulong _lastSeen;

		public UdpSession()
		{
		}

		public UdpSession(Guid id, ulong lastSeen, byte[] protocolToken, string name, OnlineState onlineState, string applicationId, string applicationVersion)
		{
			_id = id;
			_lastSeen = lastSeen;
			_protocolToken = protocolToken;
			_userIdentifier = name;
			_onlineState = onlineState;
			_applicationId = applicationId;
			_applicationVersion = applicationVersion;
		}

		public Guid Id => _id;
		public string UserIdentifier => _userIdentifier;
		public byte[] ProtocolToken => _protocolToken;
		public string ApplicationId => _applicationId;
		public string ApplicationVersion => _applicationVersion;
		public OnlineState OnlineState => _onlineState;
		public UdpSessionSource Source => _source;
		public ulong LastSeen => _lastSeen;

		public UdpSession Clone()
		{
			return (UdpSession)MemberwiseClone();
		}

		public override string ToString()
		{
			return $"Id={_id} User={_userIdentifier} App={_applicationId} Version={_applicationVersion} State={_onlineState} Source={_source} LastSeen={_lastSeen}";
		}
	}
}
