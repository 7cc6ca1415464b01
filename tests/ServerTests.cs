using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using UdpKit;
using UdpKit.Master;
using UdpKit.Protocol;
using UdpKit.Redis;
using udpkit.zeus.healthcheck;
using Xunit;
using static MasterConfiguration;

namespace UdpKit.Tests
{
    /// <summary>
    /// A master on a free UDP port of this machine, over the Redis on 127.0.0.1:6379.
    /// </summary>
    sealed class TestMaster : IDisposable
    {
        public readonly int Port;
        /// <summary>
        /// Keeps all three parts that Start returns, because Stop needs every one of them.
        /// </summary>
        readonly Tuple<MasterServiceStartup, FSharpOption<UdpKit.Interfaces.Socket.IMinimalSocket>, FSharpOption<UdpKit.Interfaces.Socket.IMinimalSocket>> started;

        /// <summary>
        /// With tcp the master listens on TCP instead of UDP; a certificate turns encryption on;
        /// a push channel turns push on.
        /// </summary>
        public TestMaster(int peerTimeout = 30000, bool tcp = false, string certificate = null, string password = null, string pushChannel = null)
        {
            // Binds to port 0 to get a free port, then releases it so the master can bind the same
            // port.
            if (tcp)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                Port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            else
                using (var probe = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
                    Port = ((IPEndPoint)probe.Client.LocalEndPoint).Port;
            // The first two flags are opposites, so the master serves either UDP or TCP, as the
            // constructor's summary describes.
            started = MasterServiceRunner.Start(
                new MasterServiceConfiguration(!tcp, tcp, false, peerTimeout, null, new IPEndPoint(IPAddress.Loopback, Port)),
                Store, certificate == null ? null : FSharpOption<EncryptionConfiguration>.Some(
                    new EncryptionConfiguration(certificate, FSharpOption<string>.Some(password))),
                pushChannel == null ? null : FSharpOption<string>.Some(pushChannel));
        }

        public MasterAgent Agent => started.Item1.masterAgent;

        public static ConnectionConfiguration Store => new ConnectionConfiguration(0, new[] { new DnsEndPoint("127.0.0.1", 6379) }, null);

        /// <summary>
        /// Stops the service with each part returned by Start and a fresh unset event.
        /// </summary>
        public void Dispose() => MasterServiceRunner.Stop(started.Item1, started.Item2, started.Item3, new ManualResetEvent(false));
    }

    /// <summary>
    /// A client that speaks the protocol by hand, so a test decides exactly what it sends and when
    /// it goes silent.
    /// </summary>
    sealed class RawClient : IDisposable
    {
        /// <summary>
        /// Used as the Context's peer id and, in RegisterHost, as the session id that peers see.
        /// </summary>
        public readonly Guid Id = Guid.NewGuid();
        readonly Context context;
        readonly UdpClient udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        /// <summary>
        /// A receive that outlives its 500 ms wait is kept here and reused, so a datagram arriving
        /// late is not lost and no second receive is started.
        /// </summary>
        System.Threading.Tasks.Task<UdpReceiveResult> pending;

        public RawClient(TestMaster master)
        {
            context = new Context(Id);
            // Connecting fixes the master as the only destination for Send.
            udp.Connect(IPAddress.Loopback, master.Port);
            // The handshake result is only awaited, not checked. If it never arrives, construction
            // goes on after five seconds.
            Send<NetworkChannelConnect>(m => m.Version = UdpKit.Version.Current.ToString());
            Receive<NetworkChannelConnectResult>(_ => true);
        }

        public T Send<T>(Action<T> fill) where T : Message
        {
            var message = context.CreateMessage<T>();
            fill(message);
            var buffer = new byte[2048];
            udp.Send(buffer, context.WriteMessage(message, buffer));
            return message;
        }

        /// <summary>
        /// The first message of type T that matches, or null after the wait. With keepAlive the
        /// client sends PeerKeepAlive while it waits, as a live client does.
        /// </summary>
        public T Receive<T>(Func<T, bool> match, int milliseconds = 5000, bool keepAlive = false) where T : Message
        {
            var deadline = DateTime.UtcNow.AddMilliseconds(milliseconds);
            // Waits in 500 ms slices, so with keepAlive a PeerKeepAlive goes out roughly every
            // half second until the deadline.
            while (DateTime.UtcNow < deadline)
            {
                if (keepAlive)
                    Send<PeerKeepAlive>(_ => { });
                pending = pending ?? udp.ReceiveAsync();
                if (!pending.Wait(500))
                    continue;
                var data = pending.Result.Buffer;
                pending = null;
                // Messages of other types, or ones the predicate rejects, are read and dropped.
                if (context.ParseMessage(data, data.Length) is T message && match(message))
                    return message;
            }
            return null;
        }

        public void RegisterPeer(Guid group)
        {
            // Sent without waiting, so the group registration below follows it in order.
            Send<PeerConnect>(m => m.UserFullName = "peer");
            var register = Send<PeerGroupRegister>(m => m.GroupId = group);
            // The Ack comes once the peer listens on the group's channel.
            Receive<Ack>(a => a.Query == register.MessageId);
        }

        /// <summary>
        /// Returns null when the HostRegister is not acked within five seconds. Otherwise it sends
        /// HostGroupRegister and returns it without waiting for an answer.
        /// </summary>
        public Query RegisterHost(Guid group, ulong session)
        {
            var register = Send<HostRegister>(m =>
            {
                // The session's id is the client's Id, which is what SeesHost and HostDisconnected
                // are matched against.
                m.Host = new UdpSession(Id, 0, new byte[0], "host", OnlineState.Online, "app", "1.0");
                m.DeviceToken = new DeviceToken();
                m.SessionNumber = session;
            });
            if (Receive<Ack>(a => a.Query == register.MessageId) == null)
                return null;
            return Send<HostGroupRegister>(m => m.GroupId = group);
        }

        public void Dispose() => udp.Dispose();
    }

    public class ServerTests
    {
        static bool SeesHost(RawClient peer, Guid host, bool keepAlive = false) =>
            peer.Receive<HostInfo>(m => m.Host.Id == host, 5000, keepAlive) != null;

        [Fact]
        public void HealthCheckJobPeerSeesTheHostOfItsGroup()
        {
            using (var master = new TestMaster())
            {
                var server = new UdpEndPoint(UdpIPv4Address.Parse("127.0.0.1"), (ushort)master.Port);
                // The health-check program's own test run against this master must report success.
                Assert.True(Program.RunTestAsync(null, server, 20000, false).Result);
            }
        }

        [Fact]
        public void HostThatDisconnectsIsReportedToThePeer()
        {
            var group = Guid.NewGuid();
            using (var master = new TestMaster())
            using (var peer = new RawClient(master))
            using (var host = new RawClient(master))
            {
                peer.RegisterPeer(group);
                // Current ticks as the session number give a value that grows between runs.
                Assert.NotNull(host.RegisterHost(group, (ulong)DateTime.UtcNow.Ticks));
                Assert.True(SeesHost(peer, host.Id));
                // Only a PeerDisconnect is sent, and the peer must then be told that the host is
                // gone.
                host.Send<PeerDisconnect>(_ => { });
                Assert.NotNull(peer.Receive<HostDisconnected>(m => m.DisconnectedHostId == host.Id));
            }
        }

        [Fact]
        public void ClientReadsNoMoreOfItsInboxAfterShutdown()
        {
            var group = Guid.NewGuid();
            using (var master = new TestMaster())
            using (var client = new RawClient(master))
            {
                client.RegisterPeer(group);
                Assert.NotNull(client.RegisterHost(group, (ulong)DateTime.UtcNow.Ticks));
                // Posts a shutdown to this client's agent on the master and waits up to 30000 ms
                // for its reply.
                var shutdown = master.Agent.clients[client.Id].PostAndTryAsyncReply(new AgentWorkflows.MasterAgentAsync.ShutdownMessageFactory(), FSharpOption<int>.Some(30000));
                Assert.True(FSharpAsync.RunSynchronously(shutdown, null, null).Value);
                // After shutdown, two seconds of keep-alives must not bring back a single
                // PeerKeepAliveAck.
                Assert.Null(client.Receive<PeerKeepAliveAck>(_ => true, 2000, keepAlive: true));
            }
        }

        [Fact]
        public void HostThatGoesSilentIsRemovedAfterThePeerTimeout()
        {
            var group = Guid.NewGuid();
            // A 3000 ms peer timeout lets the silent host expire well within the 10000 ms wait
            // below.
            using (var master = new TestMaster(peerTimeout: 3000))
            using (var peer = new RawClient(master))
            using (var host = new RawClient(master))
            {
                peer.RegisterPeer(group);
                Assert.NotNull(host.RegisterHost(group, (ulong)DateTime.UtcNow.Ticks));
                // The peer keeps sending keep-alives, so only the host, which sends nothing, times
                // out.
                Assert.True(SeesHost(peer, host.Id, keepAlive: true));
                Assert.NotNull(peer.Receive<HostDisconnected>(m => m.DisconnectedHostId == host.Id, 10000, keepAlive: true));
                // Once the timeout hits, the host must also be gone from the shared store.
                using (var store = new ClientConnection(TestMaster.Store))
                    Assert.Null(store.HostPersistence.FindHost(host.Id));
            }
        }

        [Fact]
        public void HostRegisteringWithAnOlderSessionIsRefused()
        {
            var group = Guid.NewGuid();
            var session = DateTime.UtcNow.Ticks;
            using (var master = new TestMaster())
            using (var host = new RawClient(master))
            using (var store = new ClientConnection(TestMaster.Store))
            {
                // Locks a session number for this host in the store first, so a lower number is
                // refused (no Ack) and a higher one is accepted.
                Assert.True(store.HostPersistence.LockSession(session, host.Id).Success);
                Assert.Null(host.RegisterHost(group, (ulong)(session - 1)));
                Assert.NotNull(host.RegisterHost(group, (ulong)(session + 1)));
            }
        }

        [Fact]
        public void HostOnOneMasterIsSeenByAPeerOnAnotherSharingTheStore()
        {
            var group = Guid.NewGuid();
            // Both masters use the same Redis store, which is the only link between the peer on
            // one and the host on the other.
            using (var first = new TestMaster())
            using (var second = new TestMaster())
            using (var peer = new RawClient(first))
            using (var host = new RawClient(second))
            {
                peer.RegisterPeer(group);
                Assert.NotNull(host.RegisterHost(group, (ulong)DateTime.UtcNow.Ticks));
                Assert.True(SeesHost(peer, host.Id));
            }
        }
    }
}
