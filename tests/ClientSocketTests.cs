/*
 * Tests a client socket on its own or against a bare UDP socket standing in for a master: startup,
 * startup on a busy port, storing a session, and resending an unanswered connect. WaitFor is also
 * used by LanTests.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using UdpKit;
using UdpKit.Protocol;
using udpkit.zeus.healthcheck;
using Xunit;

public class ClientSocketTests
{
	// The health check's own platform, as the program builds its sockets.
	static UdpSocket NewSocket(Guid peerId)
	{
		return new UdpSocket(new MinimalDotNetPlatform(false), new UserDetails("client test", peerId), HealthCheckVersion.Current);
	}

	internal static ApplicationEvent WaitFor(UdpSocket socket, ApplicationEventType type, int milliseconds = 5000)
	{
		var clock = Stopwatch.StartNew();
		while (clock.ElapsedMilliseconds < milliseconds)
		{
			// A busy loop with no sleep. Events of any other type are consumed and dropped.
			if (socket.Poll(out ApplicationEvent ev) && ev.Type == type)
			{
				return ev;
			}
		}
		throw new TimeoutException($"no {type} event");
	}

	[Fact]
	public void StartRaisesStartupDoneWithTheBoundPort()
	{
		var socket = NewSocket(Guid.NewGuid());
		socket.Start(new UdpEndPoint(UdpIPv4Address.Any, 0), null);
		var done = (StartDoneEvent)WaitFor(socket, ApplicationEventType.SocketStartupDone);
		// Binding port 0 lets the operating system choose, and the event reports the port actually
		// bound.
		Assert.NotEqual(0, done.EndPoint.Port);
		socket.Close();
		// Waits until the socket has finished shutting down, not just until Close returned.
		Assert.True(socket.shutdownEvent.WaitOne(5000));
	}

	[Fact]
	public void StartOnAPortInUseRaisesStartupFailed()
	{
		// The UdpClient keeps this port bound until the method ends, so the socket's bind fails.
		using var taken = new UdpClient(new IPEndPoint(IPAddress.Any, 0));
		var port = (ushort)((IPEndPoint)taken.Client.LocalEndPoint).Port;
		var socket = NewSocket(Guid.NewGuid());
		socket.Start(new UdpEndPoint(UdpIPv4Address.Any, port), null);
		WaitFor(socket, ApplicationEventType.SocketStartupFailed);
	}

	[Fact]
	public void ASessionWhoseVersionDoesNotParseIsNotStored()
	{
		var user = new UserSession("host", HealthCheckVersion.Current);
		// The session carries application version "1.0". The test expects it to be refused and
		// leaves DeviceCount at 0.
		user.UpdateDeviceSession(new UdpSession(Guid.NewGuid(), 0, new byte[0], "host", OnlineState.Online, "app", "1.0"));
		Assert.Equal(0, user.DeviceCount);
	}

	/// <summary>
	/// Blocks on the fake master until a packet arrives or the 5 s receive timeout throws. It then
	/// parses the packet with a fresh Context and requires it to be a connect.
	/// </summary>
	static NetworkChannelConnect ReceiveConnect(UdpClient master)
	{
		IPEndPoint from = null;
		var packet = master.Receive(ref from);
		return Assert.IsType<NetworkChannelConnect>(new Context(Guid.NewGuid()).ParseMessage(packet, packet.Length));
	}

	[Fact]
	public void AnUnansweredConnectIsResentAndTheClientKeepsWaiting()
	{
		using var master = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
		master.Client.ReceiveTimeout = 5000;
		var peerId = Guid.NewGuid();
		var socket = NewSocket(peerId);
		socket.Start(new UdpEndPoint(UdpIPv4Address.Any, 0), null);
		WaitFor(socket, ApplicationEventType.SocketStartupDone);
		var port = (ushort)((IPEndPoint)master.Client.LocalEndPoint).Port;
		socket.MasterServerConnect(new UdpEndPoint(UdpIPv4Address.Parse("127.0.0.1"), port), new[] { Guid.NewGuid() }, false);

		var first = ReceiveConnect(master);
		Assert.Equal(peerId, first.PeerId);
		Assert.Equal(UdpKit.Version.Current.ToString(), first.Version);
		// The second packet carries the same MessageId, so it is a resend of the first connect and
		// not a new one.
		Assert.Equal(first.MessageId, ReceiveConnect(master).MessageId);
		// Drains the queued events. None may be a disconnect, since the client must keep waiting
		// for an answer.
		while (socket.Poll(out ApplicationEvent ev))
		{
			Assert.NotEqual(ApplicationEventType.MasterServerDisconnected, ev.Type);
		}
		socket.Close();
	}
}
