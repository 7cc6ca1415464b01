/*
 * Tests LAN discovery and calls with no master involved. Each socket uses a platform that
 * broadcasts on the loopback network. A host announces itself on a free port until a peer finds
 * it, and calls then pass directly between the two sockets. WaitFor comes from ClientSocketTests
 * and drops events of other types.
 */
using System;
using System.Net;
using System.Net.Sockets;
using UdpKit;
using UdpKit.Interfaces;
using UdpKit.Interfaces.Socket;
using udpkit.zeus.healthcheck;
using Xunit;
using static ClientSocketTests;

public class LanTests
{
	// The health check's platform with a broadcast socket; the loopback network's broadcast address
	// reaches every socket on this machine.
	class LoopbackBroadcastPlatform : MinimalDotNetPlatform
	{
		public LoopbackBroadcastPlatform() : base(false) { }

		public override UdpIPv4Address GetBroadcastAddress() => UdpIPv4Address.Parse("127.255.255.255");

		public override IUdpNativeSocket CreateNativeBroadcastSocket(UdpEndPoint endpoint)
		{
			// The broadcast socket is bound before it is returned.
			var socket = new BroadcastUdpDotNetSocket();
			socket.Bind(endpoint);
			return socket;
		}
	}

	static UdpSocket Started(string name)
	{
		// A BroadcastInterval of 100, well below the default, lets the host's announcements reach
		// the peer within WaitFor's 5 s.
		var socket = new UdpSocket(new LoopbackBroadcastPlatform(), new UdpConfig { BroadcastInterval = 100 },
			new UserDetails(name, Guid.NewGuid()), HealthCheckVersion.Current);
		socket.Start(new UdpEndPoint(UdpIPv4Address.Any, 0), null);
		WaitFor(socket, ApplicationEventType.SocketStartupDone);
		return socket;
	}

	/// <summary>
	/// Binds port 0 to learn a free port, then releases it when the probe is disposed. Another
	/// program may take the port before it is used.
	/// </summary>
	static ushort FreeUdpPort()
	{
		using var probe = new UdpClient(new IPEndPoint(IPAddress.Any, 0));
		return (ushort)((IPEndPoint)probe.Client.LocalEndPoint).Port;
	}

	// A host announcing itself on a free broadcast port, and a peer that has found it.
	static (UdpSocket host, UdpSocket peer, IUserSession session) HostFoundByPeer(ushort broadcastPort)
	{
		var host = Started("lan host");
		// The host announces HealthCheckVersion.Current as its version, the same version the peer
		// was built with.
		host.SetHostInfo("lan.test", "lan host", new byte[] { 1 }, HealthCheckVersion.Current.ToString(), new DeviceToken());
		host.LanBroadcastHostEnable(broadcastPort);
		var peer = Started("lan peer");
		// The peer takes port 0 for its own socket and listens for the host on broadcastPort.
		peer.LanBroadcastPeerEnable(0, broadcastPort);
		var found = (SessionListNewHostEvent)WaitFor(peer, ApplicationEventType.SessionListNewHost);
		return (host, peer, found.Session);
	}

	[Fact]
	public void PeerFindsTheHostByBroadcastUntilTheHostDisablesIt()
	{
		var port = FreeUdpPort();
		var (host, peer, session) = HostFoundByPeer(port);
		Assert.Equal("lan host", session.UserIdentifier);
		// The found session holds the host's device and is marked as learnt over the LAN.
		Assert.True(((UserSession)session).HasDeviceSession(host.PeerId));
		Assert.True(((UserSession)session).HasSource(UdpSessionSource.Lan));

		host.LanBroadcastDisable();
		peer.LanBroadcastDisable();
		WaitFor(peer, ApplicationEventType.SessionListHostUpdated); // the peer forgets its LAN hosts
		peer.LanBroadcastPeerEnable(0, port);
		// After re-enabling only the peer, nothing arrives within 1 s, since the host no longer
		// broadcasts.
		Assert.Throws<TimeoutException>(() => WaitFor(peer, ApplicationEventType.SessionListHostUpdated, 1000));
		host.Close();
		peer.Close();
	}

	[Fact]
	public void LanCallIsAcceptedAndEndedByTheHost()
	{
		var (host, peer, session) = HostFoundByPeer(FreeUdpPort());
		var callId = Guid.NewGuid();
		peer.Connect(session, callId, new byte[] { 7 }, "offer");

		var request = (SessionConnectRequestEvent)WaitFor(host, ApplicationEventType.ConnectRequest);
		// The whole request is compared at once as a tuple: call id, caller id and SDP.
		Assert.Equal((callId, peer.PeerId, "offer"), (request.CallSessionId, request.RemotePeerId, request.RemoteSDP));
		host.Accept(callId, request.RemotePeerId, "answer");

		var accepted = (AcceptedEvent)WaitFor(peer, ApplicationEventType.Accepted);
		Assert.Equal((callId, host.PeerId, "answer"), (accepted.CallSessionId, accepted.RemotePeerId, accepted.SDP));
		host.End(callId, peer.PeerId);

		var ended = (SessionEndedEvent)WaitFor(peer, ApplicationEventType.SessionEnded);
		Assert.Equal((callId, host.PeerId), (ended.CallSessionId, ended.RemotePeerId));
		host.Close();
		peer.Close();
	}

	[Fact]
	public void CallerCancelsAnUnansweredLanCall()
	{
		var (host, peer, session) = HostFoundByPeer(FreeUdpPort());
		var callId = Guid.NewGuid();
		// A null token is accepted for a LAN offer, unlike the {7} sent in the test above.
		peer.Connect(session, callId, null, "offer");
		WaitFor(host, ApplicationEventType.ConnectRequest);
		peer.Cancel(callId, host.PeerId);

		var ended = (SessionEndedEvent)WaitFor(host, ApplicationEventType.SessionEnded);
		Assert.Equal((callId, peer.PeerId), (ended.CallSessionId, ended.RemotePeerId));
		host.Close();
		peer.Close();
	}
}
