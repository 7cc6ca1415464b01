/*
 * Turns the callback-style events of one UdpSocket into tasks for a single health-check
 * participant. Each async method starts an action on the socket and then waits on a pool thread
 * for one event type, discarding any other events it reads first. Callers start the socket, then
 * connect to the master server, and only then register a host or wait for a host update. Dispose
 * disconnects from the master, closes the socket, waits briefly for shutdown and then disposes the
 * platform.
 */
using System;
using System.Threading.Tasks;
using UdpKit;

namespace udpkit.zeus.healthcheck {
	using NLog;

	/// <summary>
	/// Client providing very limited support for asynchronous interaction with the Zeus server
	/// </summary>
	internal class HealthCheckClient : IDisposable {

		private UdpPlatform platform;
		private UdpSocket socket;
		private NLog.Logger logger;
		private Guid peerId;

		private readonly bool AllowIPv6;

		public HealthCheckClient(UserDetails userDetails, bool allowIPv6) {
			AllowIPv6 = allowIPv6;
			// The IPv6 flag reaches the platform, which decides whether native sockets are IPv4 or
			// IPv6.
			platform = new MinimalDotNetPlatform(AllowIPv6);
			socket = new UdpSocket(platform, userDetails, HealthCheckVersion.Current);
			peerId = userDetails.PeerId;
			logger = LogManager.GetCurrentClassLogger();
		}

		#region IDisposable

		public void Dispose() {
			logger.Trace("Disposing {0}", peerId);
			socket.MasterServerDisconnect();
			logger.Trace("Peer {0} disconnect from master raised", peerId);
			socket.Close();
			logger.Trace("Peer {0} socket closed", peerId);
			// Waits at most 1000 ms and goes on to dispose the platform even if shutdown was not
			// signalled.
			socket.shutdownEvent.WaitOne(1000);
			logger.Trace("Peer {0} socket close event wait complete", peerId);
			((IDisposable)platform).Dispose();
			logger.Trace("Peer {0} platform disposed", peerId);
		}

		#endregion

		#region async wrappers to the socket's event model

		public async Task StartSocketAsync() {
			// Port 0 lets the operating system pick a free local port.
			UdpEndPoint ep = AllowIPv6 ? new UdpEndPoint(UdpIPv6Address.Any, 0) : new UdpEndPoint(UdpIPv4Address.Any, 0);
			socket.Start(ep, null);
			await WaitForEventAsync(ApplicationEventType.SocketStartupDone);
		}

		public async Task ConnectToMasterAsync(UdpEndPoint masterEndPoint, Guid[] groups, string publicKey) {
			socket.MasterServerConnect(masterEndPoint, groups, false, publicKey);
			await WaitForEventAsync(ApplicationEventType.MasterServerPeerConnected);
		}

		public void RegisterHost(string hostName) {
			socket.SetHostInfo($"healthcheck ({UdpKit.Version.Current})", hostName, new byte[0], UdpKit.Version.Current.ToString(), new UdpKit.DeviceToken());
		}

		public async Task WaitForHostUpdateAsync(Guid hostId) {
			bool foundChildSession = false;
			do {
				logger.Trace("Peer {0} waiting for host {1} update", peerId, hostId);
				// Each new-host event is read once. Events for other hosts are skipped, and the
				// loop keeps waiting until one session holds a device session for hostId.
				var evt = (SessionListNewHostEvent)await WaitForEventAsync(ApplicationEventType.SessionListNewHost);
				logger.Trace("Peer {0} received new host: {1}", peerId, evt.Session.UserIdentifier);
				var userSession = evt.Session as UserSession;
				foundChildSession = userSession.HasDeviceSession(hostId);
			} while (!foundChildSession);
			logger.Trace("Peer {0} found host {1} session", peerId, hostId);
		}

		#endregion

		#region event handling

		private Task<ApplicationEvent> WaitForEventAsync(ApplicationEventType eventType) {
			// The blocking wait runs on a pool thread so callers can race it against a timeout.
			// Events that are read and skipped are lost, so two overlapping waits on one client
			// would take events from each other.
			return Task.Run(() => { return WaitForEventSynchronous(eventType); });
		}

		private ApplicationEvent WaitForEventSynchronous(ApplicationEventType eventType) {
			logger.Trace("Peer {0} waiting for event of type {1}", peerId, eventType);
			ApplicationEvent result = default;
			// The loop ends only when the socket stops delivering events, and the wait then fails.
			while (socket.TryWaitForEvent(out result)) {
				if (result.Type == eventType) {
					logger.Trace("Peer {0} received event of type {1}; done waiting", peerId, eventType);
					return result;
				}
				logger.Trace("Peer {0} received event of type {1}; still waiting for event of type {2}", peerId, result.Type, eventType);
			}
			logger.Trace("Peer {0} unexpectedly exiting wait for event of type {1}", peerId, eventType);
			// Reached when TryWaitForEvent reports false, so the awaiting task faults instead of
			// waiting forever.
			throw new InvalidOperationException($"Socket stopped before an event of type {eventType}");
		}

		#endregion
	}
}
