/*
 * Entry and exit points for running the master service. Start connects to the data store, builds
 * the optional server encryption from a certificate, and creates the MasterServiceStartup that
 * owns the agent and network context. It then registers serializers and opens whichever TCP and
 * UDP listeners the configuration enables. Stop disposes those sockets, shuts down the startup
 * object and signals the caller's shutdown event. The tuple Start returns matches Stop's
 * parameters, with the sockets in UDP-then-TCP order.
 */
using System;
using System.Net.Sockets;
using System.Threading;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Core.CompilerServices;
using UdpKit;
using UdpKit.Encryption;
using UdpKit.Interfaces.Socket;
using UdpKit.PubSub;
using UdpKit.Redis;
using static MasterConfiguration;


namespace UdpKit.Master
{
	
	public static partial class MasterServiceRunner
	{
		internal static ClientConnection createRedisClient(ConnectionConfiguration redisConfiguration)
		{
			try
			{
				// The configuration is rebuilt with its endpoint sequence turned into an F# list.
				// Any failure is logged and rethrown, so Start fails before anything else is
				// created.
				return new ClientConnection(
					new ConnectionConfiguration(redisConfiguration.Database, SeqModule.ToList(redisConfiguration.EndPoints),
						redisConfiguration.Password));
			}
			catch (Exception e)
			{
				UdpLog.Error("Setting up connection to data store failed: {0}", e);
				throw;
			}
		}
		
		
		/// <summary>
		/// None when no certificate is set; otherwise the server's side of the key exchange, from the
		/// certificate with its private key.
		/// </summary>
		internal static FSharpOption<ServerEncryption> createEncryptor(FSharpOption<EncryptionConfiguration> encryptionConfiguration)
		{
			if (encryptionConfiguration == null)
				return null;
			var configuration = encryptionConfiguration.Value;
			// An absent password is passed on as null.
			var rsaEncryptor = new PrivateCertificateRSAEncryptor(configuration.CertificatePath, configuration.Password == null ? null : configuration.Password.Value);
			return FSharpOption<ServerEncryption>.Some(new ServerEncryption(new AgentWorkflows.MasterBindings.AesEncryptorFactory(), rsaEncryptor));
		}

		public static Tuple<MasterServiceStartup, FSharpOption<IMinimalSocket>, FSharpOption<IMinimalSocket>> Start(
			MasterServiceConfiguration masterServiceConfiguration, ConnectionConfiguration redisConfiguration,
			FSharpOption<EncryptionConfiguration> encryptionConfiguration, FSharpOption<string> pushChannel)
		{
			ClientConnection client = createRedisClient(redisConfiguration);
			var encryptor = createEncryptor(encryptionConfiguration);
			var serviceStartup = new MasterServiceStartup(client, masterServiceConfiguration.peerTimeout, pushChannel, encryptor);
			SerializationSurrogateBuilder.BuildSerializers();

			FSharpOption<IMinimalSocket> tcpSocket = null;
			if (masterServiceConfiguration.tcpEnabled)
			{
				IMinimalSocket socket;
				// With dual stack enabled, the dual-stack endpoint is tried first. Only
				// NotSupportedException or SocketException cause a retry on the IPv4 endpoint;
				// other errors propagate out of Start.
				if (masterServiceConfiguration.dualStackEnabled)
				{
					try
					{
						socket = serviceStartup.StartTcpSocket(masterServiceConfiguration.dualStackEndPoint);
					}
					catch (Exception ex) when (ex is NotSupportedException || ex is SocketException)
					{
						socket = serviceStartup.StartTcpSocket(masterServiceConfiguration.ipv4EndPoint);
					}
				}
				else
				{
					socket = serviceStartup.StartTcpSocket(masterServiceConfiguration.ipv4EndPoint);
				}
				tcpSocket = FSharpOption<IMinimalSocket>.Some(socket);
			}

			FSharpOption<IMinimalSocket> udpSocket = null;
			if (masterServiceConfiguration.udpEnabled)
			{
				IMinimalSocket socket;
				if (masterServiceConfiguration.dualStackEnabled)
				{
					try
					{
						socket = serviceStartup.StartUdpSocket(masterServiceConfiguration.dualStackEndPoint);
					}
					catch (Exception ex) when (ex is NotSupportedException || ex is SocketException)
					{
						socket = serviceStartup.StartUdpSocket(masterServiceConfiguration.ipv4EndPoint);
					}
				}
				else
				{
					socket = serviceStartup.StartUdpSocket(masterServiceConfiguration.ipv4EndPoint);
				}
				udpSocket = FSharpOption<IMinimalSocket>.Some(socket);
			}

			// UDP comes before TCP in the result, the reverse of the order the sockets are created
			// in. Each is null (None) when its transport is disabled.
			return new Tuple<MasterServiceStartup, FSharpOption<IMinimalSocket>, FSharpOption<IMinimalSocket>>(
				serviceStartup, udpSocket, tcpSocket);
		}

		public static bool Stop(MasterServiceStartup serviceStartup, FSharpOption<IMinimalSocket> udpSocket,
			FSharpOption<IMinimalSocket> tcpSocket, ManualResetEvent shutdownEvent)
		{
			// Sockets are closed before the agent is shut down. An error from serviceStartup.Stop
			// is only logged, so the event is still set.
			if (udpSocket != null)
				udpSocket.Value.Dispose();
			if (tcpSocket != null)
				tcpSocket.Value.Dispose();
			try
			{
				serviceStartup.Stop();
			}
			catch (Exception ex)
			{
				UdpLog.Error(ex.ToString());
			}

			return shutdownEvent.Set();
		}
	}
}
