/*
 * Builds and tears down the master's runtime pieces in a fixed order. The constructor creates a
 * network context with a fresh protocol id and starts its query handler. It then hands that
 * context, with the data store's persistence and event queue, to a MasterAgent. The socket methods
 * attach listeners to that agent, encrypted when server encryption is present. Stop shuts the
 * agent down before stopping the network context and closing the data store connection.
 */
using System;
using System.Net;
using System.Net.Sockets;
using UdpKit.Encryption;
using UdpKit.Interfaces.Socket;
using UdpKit.PubSub;
using UdpKit.Redis;
using static MasterConfiguration;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using UdpKit.Interfaces;
using AgentWorkflows;


namespace UdpKit.Master
{
	/// <summary>
	/// Starts the master service: its data store connection, network context and master agent, and its sockets.
	/// </summary>
	[Serializable]
	public class MasterServiceStartup
	{
		internal ClientConnection redisClientConnection;
		internal MasterNetworkContext networkContext;
		internal MasterAgent masterAgent;
		internal FSharpOption<ServerEncryption> serverEncryption;

		public MasterServiceStartup(ClientConnection redisClientConnection, int peerTimeout, FSharpOption<string> pushChannel, FSharpOption<ServerEncryption> serverEncryption)
		{
			this.redisClientConnection = redisClientConnection;
			this.networkContext = new MasterNetworkContext(new Protocol.Context(Guid.NewGuid()));
			this.networkContext.queryHandler.Start();
			// Push is on only when a push channel is given.
			var pushContext = new PushContext(pushChannel != null, redisClientConnection.PushPersistence, pushChannel == null ? null : pushChannel.Value);
			this.masterAgent = new MasterAgent(peerTimeout, pushContext, this.networkContext, redisClientConnection.HostPersistence, redisClientConnection.EventQueue);
			this.serverEncryption = serverEncryption;
		}
		
		public IMinimalSocket StartUdpSocket(IPEndPoint endpoint)
		{
			// A None encryption is null, which selects the plain UDP socket.
			var udpSocket = serverEncryption == null
				? (IMinimalSocket) new NativeUDPSocket(endpoint, this.masterAgent)
				: new EncryptedUDPSocket(endpoint, serverEncryption.Value, this.masterAgent);

			UdpLog.Info("MasterServer started; listening at {0}", endpoint);
			return udpSocket;
		}

		
		public IMinimalSocket StartTcpSocket(IPEndPoint endpoint)
		{
			// Both branches build the same TCP listener and differ only in the per-connection
			// context mapper: pass-through or encrypted wrapper.
			var tcpSocket = serverEncryption == null
				? (IMinimalSocket) new NativeTCPSocketListener(this.masterAgent, endpoint, new MasterBindings.PassThroughSocketContext())
				: new NativeTCPSocketListener(this.masterAgent, endpoint, new MasterBindings.EncryptedSocketContextFactory(serverEncryption.Value));
			UdpLog.Info("MasterServer started; listening at {0}", endpoint);
			return tcpSocket;
		}

		public void Stop()
		{
			// Blocks until the agent answers the shutdown request, with no timeout given. A
			// missing or false reply only skips the log line, and teardown continues.
			var postResult = FSharpAsync.RunSynchronously(
				this.masterAgent.PostAndTryAsyncReply<bool>(new MasterBindings.ShutdownMessageFactory(), null), null, null);
			if (postResult != null && postResult.Value)
			{
				UdpLog.Info("All Agents shutdown");
			}

			this.masterAgent.Dispose.Invoke(null);
			networkContext.Stop();
			((IDisposable)redisClientConnection).Dispose();
		}
	}
}
