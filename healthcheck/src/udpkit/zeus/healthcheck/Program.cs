/*
 * Checks a Zeus server from the outside by acting like two ordinary clients. Main sets up logging,
 * parses arguments and calls RunTestAsync, which registers a peer and a host with the master
 * server in a shared random group. The host then publishes host info, and the peer must be told
 * about the host's session. One timeout covers the whole test. The process ends with a distinct
 * exit code for success, timeout, exception or argument error.
 */
using NLog;
using NLog.Config;
using NLog.Layouts;
using System;
using System.Threading.Tasks;
using UdpKit;

namespace udpkit.zeus.healthcheck {

	/// <summary>
	/// Assessing the state of the Zeus server by attempting some limited application operations:
	///
	/// - establishing UDP platform support
	/// - establishing and closing a UDP socket
	/// - establishing an authenticated connection to the master server
	/// - establish a session with a host, join session, and wait to receive a host update
	/// </summary>
	internal class Program {
		

		#region constants

		/// <summary>
		/// Matching environment variable specifying NLog target(s); target definition
		/// can be a comma-separated list; any specified target that is not understood
		/// is ignored.
		/// </summary>
		private const string LogConfigEnvVariable  = "HEALTHCHECK_LOGGERS";
		/// <summary>
		/// 0 means the test passed, 1 means it timed out, 2 means an exception ended the test, and
		/// 3 means logging setup or argument parsing threw.
		/// </summary>
		private const int    SuccessExitCode       = 0;
		private const int    FailedExitCode        = 1;
		private const int    ExceptExitCode        = 2;
		private const int    ArgErrorExitCode      = 3;

		#endregion


		private static void Main(string[] args) {
			// Defaults are assigned here because the compiler does not treat Environment.Exit in
			// the catch below as ending the method.
			string publicKey    = null;
			string ip           = CommandParser.DefaultIp;
			ushort port         = CommandParser.DefaultPort;
			int    timeout      = CommandParser.DefaultTimeout;
			bool   suppressIPv6 = CommandParser.DefaultSuppressIPv6;
			try {
				// Logging setup sits inside this try, so a failure there also exits with
				// ArgErrorExitCode.
				SetupLogging();
				CommandParser parser = new CommandParser(args);
				publicKey = parser.publicKey;
				ip = parser.Ip;
				port = parser.Port;
				timeout = parser.Timeout;
				suppressIPv6 = parser.SuppressIPv6;
			} catch (Exception exc) {
				UdpLog.Error(
					"Health check failed; exiting with code {0}\n" +
					  "Uncaught exception in argument parser:\n{1}", ArgErrorExitCode, exc.ToString()
				);
				Environment.Exit(ArgErrorExitCode);
			}
			LogManager.GetLogger("healthcheck_main").Trace(
				"Starting healthcheck on {0}:{1} with timeout {2}", ip, port, timeout
			);
			int exitCode = FailedExitCode;
			try {
				// The address is parsed only as IPv4; a value that fails to parse throws and leads
				// to ExceptExitCode.
				UdpEndPoint endPoint = new UdpEndPoint(UdpIPv4Address.Parse(ip), port);
				// Result blocks until the test ends; any failure arrives wrapped in an
				// AggregateException and is handled below.
				bool success = RunTestAsync(publicKey, endPoint, timeout, !suppressIPv6).Result;
				LogManager.GetLogger("healthcheck_main").Trace("Test complete; result = {0}", success);
				if (success) {
					UdpLog.Info("Health check succeeded; exiting with code {0}", SuccessExitCode);
					exitCode = SuccessExitCode;
				} else {
					UdpLog.Info("Health check failed; exiting with code {0}", FailedExitCode);
					exitCode = FailedExitCode;
				}
			} catch (Exception exc) {
				LogManager.GetLogger("healthcheck_main").Warn(exc, "Uncaught exception");
				exitCode = ExceptExitCode;
				UdpLog.Error(
					"Health check failed; exiting with code {0}\n" +
					  "Uncaught exception:\n{1}", ExceptExitCode, exc.ToString()
				);
			}
			LogManager.GetLogger("healthcheck_main").Trace("Exiting process with code {0}", exitCode);
			Environment.Exit(exitCode);
		}

		/// <summary>
		/// Returns true only if both registrations and the host update finish before the timeout.
		/// It returns false on timeout and lets exceptions from either stage propagate.
		/// </summary>
		internal static async Task<bool> RunTestAsync(string publickey, UdpEndPoint server, int timeout, bool allowIPv6) {
			var logger = LogManager.GetLogger("RunTestAsync");
			UserDetails      peerDetails = new UserDetails("HEALTHCHECK-PEER", Guid.NewGuid());
			UserDetails      hostDetails = new UserDetails("HEALTHCHECK-HOST", Guid.NewGuid());
			logger.Trace("Starting test with peer {0} and host {1}", peerDetails.PeerId, hostDetails.PeerId);
			Guid[]           groups      = new Guid[] { Guid.NewGuid() };
			// One timer is started before any work and shared by both stages. For example, with
			// 30000 ms and registration taking 20000 ms, the host update has about 10000 ms left.
			Task             timeoutTask = Task.Delay(timeout);
			// The using blocks dispose both clients on every path, timeout and exception included.
			// The host is disposed before the peer.
			using (HealthCheckClient peerClient = new HealthCheckClient(peerDetails, allowIPv6)) {
				using (HealthCheckClient hostClient = new HealthCheckClient(hostDetails, allowIPv6)) {

					// Both registrations start before either is awaited, so they run concurrently.
					Task peerRegisteredTask = RegisterClientAsync(peerDetails.PeerId, peerClient, server, groups, publickey);
					Task hostRegisteredTask = RegisterClientAsync(hostDetails.PeerId, hostClient, server, groups, publickey);

					Task peerAndHostRegistrationsCompleteTask = Task.WhenAll(peerRegisteredTask, hostRegisteredTask);
					logger.Trace("Created aggregate WhenAll ({0})", nameof(peerAndHostRegistrationsCompleteTask));

					// if WhenAny yields the timeout task, we have timed out:
					if (await Task.WhenAny(peerAndHostRegistrationsCompleteTask, timeoutTask) != timeoutTask) {
						// registrations completed; a failed one rethrows here, else host must now register itself:
						await peerAndHostRegistrationsCompleteTask;
						logger.Trace("Peer registrations completed (task: {0})", nameof(peerAndHostRegistrationsCompleteTask));
						// Host info is set only after its own connection to the master is
						// confirmed.
						hostClient.RegisterHost(hostDetails.FullName);

						// peer must receive an update indicating the host has been placed in a session;
						// a wait that ended in an exception rethrows it here:
						Task hostUpdateTask = peerClient.WaitForHostUpdateAsync(hostDetails.PeerId);
						// A timeout here leaves the peer's wait task running; disposing the
						// clients ends it.
						if (await Task.WhenAny(hostUpdateTask, timeoutTask) != timeoutTask) {
							await hostUpdateTask;
							logger.Trace("{0} returning true", nameof(RunTestAsync));
							return true;
						}
					}
				}
			}
			// Reached only when the timeout task finished first.
			logger.Trace("{0} returning false", nameof(RunTestAsync));
			return false;
		}

		private static async Task RegisterClientAsync(
			Guid peerId, HealthCheckClient client, UdpEndPoint server, Guid[] groups, string publickey
		) {
			var logger = LogManager.GetLogger(nameof(RegisterClientAsync));
			logger.Trace("Starting peer registration ({0})", peerId);
			// The socket must finish starting before the master connection is requested on it.
			await client.StartSocketAsync();
			logger.Trace("Peer socket started ({0})", peerId);
			await client.ConnectToMasterAsync(server, groups, publickey);
			logger.Trace("Peer connected to master ({0})", peerId);
		}

		#region logging

		/// <summary>
		/// Every configured target gets a rule for all levels from every logger, using one JSON
		/// layout with time, level and message. If the environment variable names no known target,
		/// the configuration has no targets and log output is dropped.
		/// </summary>
		private static void SetupLogging() {
			LoggingConfiguration config = new LoggingConfiguration();
			JsonLayout           layout = new JsonLayout();
			layout.Attributes.Add(new JsonAttribute(
				"time", "${date:format=yyyy-MM-ddTHH\\:mm\\:ss.fff%K}"
			));
			layout.Attributes.Add(new JsonAttribute(
				"level", "${level:upperCase=true}"
			));
			layout.Attributes.Add(new JsonAttribute(
				"message", "${message}"
			));
			var provider = new LogTargetsProvider(layout);
			var targets = provider.BuildNLogTargets(LogConfigEnvVariable);
			foreach (var target in targets) {
				config.AddTarget(target);
				config.AddRuleForAllLevels(target, "*");
			}

			LogManager.Configuration = config;
			// UdpLog is forwarded only after the NLog configuration is in place.
			ForwardUdpLogsToNLog();
		}

		private static void ForwardUdpLogsToNLog() {
			var udpLogger = LogManager.GetLogger("UdpLog");
			// The switch matches exact level values, so a level that is not listed, or a
			// combination of flags, is dropped silently.
			UdpLog.SetWriter((level, message) => {
				switch (level) {
					case UdpLog.LevelFlags.Debug:
						udpLogger.Debug(message);
						break;
					case UdpLog.LevelFlags.Error:
						udpLogger.Error(message);
						break;
					case UdpLog.LevelFlags.Info:
						udpLogger.Info(message);
						break;
					case UdpLog.LevelFlags.Trace:
						udpLogger.Trace(message);
						break;
					case UdpLog.LevelFlags.Warning:
						udpLogger.Warn(message);
						break;
				}
			});
		}

		#endregion

	}
}
