/*
 * Runs full client sockets against a master that listens on TCP, once in plain form and once with
 * certificate encryption. Connect starts a socket and waits for the master connection, and for
 * EncryptionEnabled first when a public key is given. The shared check then has a peer see a new
 * host in the same group, and watches the master release the host's TCP channel after the host
 * closes.
 */
using System;
using System.Diagnostics;
using UdpKit;
using udpkit.zeus.healthcheck;
using Xunit;

namespace UdpKit.Tests
{
    public class TcpTests
    {
        static UdpSocket Connect(TestMaster master, Guid group, string publicKey)
        {
            var socket = new UdpSocket(new MinimalDotNetPlatform(false), new UserDetails("tcp test", Guid.NewGuid()), HealthCheckVersion.Current);
            // Binds to any local address on a port the system picks.
            socket.Start(new UdpEndPoint(UdpIPv4Address.Any, 0), null);
            socket.MasterServerConnect(new UdpEndPoint(UdpIPv4Address.Parse("127.0.0.1"), (ushort)master.Port), new[] { group }, true, publicKey);
            // EncryptionEnabled is awaited only when a key is given, before the master connection
            // event.
            if (publicKey != null)
                ClientSocketTests.WaitFor(socket, ApplicationEventType.EncryptionEnabled);
            ClientSocketTests.WaitFor(socket, ApplicationEventType.MasterServerPeerConnected, 15000);
            return socket;
        }

        /// <summary>
        /// The host's session reaches the peer over TCP; once the host's connection closes, the
        /// master drops its TCP channel.
        /// </summary>
        static void HostIsSeenByAPeerInTheGroup(TestMaster master, string publicKey)
        {
            var group = Guid.NewGuid();
            var peer = Connect(master, group, publicKey);
            var host = Connect(master, group, publicKey);
            host.SetHostInfo("tcp.test", "host", new byte[0], "1.0", new DeviceToken());
            // The peer must see the host's session as a new host within 15 seconds.
            var seen = (SessionListNewHostEvent)ClientSocketTests.WaitFor(peer, ApplicationEventType.SessionListNewHost, 15000);
            Assert.True(((UserSession)seen.Session).HasDeviceSession(host.PeerId));

            // The client entry is taken before the host closes, so its tcpAgent can still be
            // checked after the master drops the entry.
            var client = master.Agent.clients[host.PeerId];
            Assert.NotNull(client.tcpAgent);
            host.Close();
            var clock = Stopwatch.StartNew();
            // A send that fails on the closed connection shuts the whole client down instead,
            // which disposes its TCP channel first.
            Func<bool> released = () => client.tcpAgent == null || !master.Agent.clients.ContainsKey(host.PeerId);
            // Polls every 50 ms for up to five seconds. Either a cleared tcpAgent or a removed
            // client counts as released.
            while (!released() && clock.ElapsedMilliseconds < 5000)
                System.Threading.Thread.Sleep(50);
            Assert.True(released());
            peer.Close();
        }

        [Fact]
        public void HostOverTcpIsSeenByAPeerInTheGroup()
        {
            using (var master = new TestMaster(tcp: true))
                HostIsSeenByAPeerInTheGroup(master, null);
        }

        [Fact]
        public void HostOverEncryptedTcpIsSeenByAPeerInTheGroup()
        {
            // The master gets the certificate file and password, and the clients get its public
            // key.
            using (var certificate = new TestCertificate())
            using (var master = new TestMaster(tcp: true, certificate: certificate.Path, password: TestCertificate.Password))
                HostIsSeenByAPeerInTheGroup(master, certificate.PublicKey);
        }
    }
}
