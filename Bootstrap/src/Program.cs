/*
 * Turns command-line flags into service, Redis store and optional certificate settings, starts the
 * master service, then blocks the main thread until SIGINT or SIGTERM arrives and stops the
 * service. Flags are read left to right, so a repeated flag keeps its last value. An unknown flag
 * prints the usage text and exits with code 2 before anything starts. The service runs inside the
 * using block from SentryReporting.InitializeSentry, so Stop finishes before that block is
 * disposed.
 */
using System;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.FSharp.Core;
using UdpKit;
using UdpKit.Master;
using UdpKit.Redis;
using static MasterConfiguration;

namespace Bootstrap
{
    /// <summary>
    /// Starts the master server and keeps it running until Ctrl-C or SIGTERM.
    /// </summary>
    internal static class Program
    {
        private const string Usage =
            "usage: MasterServer [-p port] [-6 dual-stack-endpoint] [-4 ipv4-endpoint] [--no-udp] [--no-tcp] [--no-dual-stack]\n" +
            "  [-t peer-timeout-ms] [-r redis-host:port[,host:port...]] [-d redis-database] [-w redis-password]\n" +
            "  [-c certificate-path] [-k certificate-password] [-q push-channel]";

        private static int Main(string[] args)
        {
            bool udp = true, tcp = true, dualStack = true;
            int port = 24000, peerTimeout = 30000, database = 0;
            string dualStackEndPoint = null, ipv4EndPoint = null, redis = "127.0.0.1:6379";
            string redisPassword = null, certificate = null, certificatePassword = null, pushChannel = null;
            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    // Each valued flag reads args[++i], which consumes the value so the loop does
                    // not treat it as the next flag.
                    case "-p": case "--port": port = int.Parse(args[++i]); break;
                    case "-6": case "--dual-stack-endpoint": dualStackEndPoint = args[++i]; break;
                    case "-4": case "--ipv4-endpoint": ipv4EndPoint = args[++i]; break;
                    case "--no-udp": udp = false; break;
                    case "--no-tcp": tcp = false; break;
                    case "--no-dual-stack": dualStack = false; break;
                    case "-t": case "--peer-timeout": peerTimeout = int.Parse(args[++i]); break;
                    case "-r": case "--redis": redis = args[++i]; break;
                    case "-d": case "--redis-database": database = int.Parse(args[++i]); break;
                    case "-w": case "--redis-password": redisPassword = args[++i]; break;
                    case "-c": case "--cert": certificate = args[++i]; break;
                    case "-k": case "--cert-password": certificatePassword = args[++i]; break;
                    case "-q": case "--push-channel": pushChannel = args[++i]; break;
                    // Any stray positional argument also lands here, not only misspelled flags.
                    default: Console.Error.WriteLine(Usage); return 2;
                }
            }
            UdpLog.SetWriter((level, message) => Console.WriteLine("{0:O} {1} {2}", DateTime.UtcNow, level, message));

            var service = new MasterServiceConfiguration(udp, tcp, dualStack, peerTimeout,
                dualStackEndPoint == null ? new IPEndPoint(IPAddress.IPv6Any, port) : IPEndPoint.Parse(dualStackEndPoint),
                ipv4EndPoint == null ? new IPEndPoint(IPAddress.Any, port) : IPEndPoint.Parse(ipv4EndPoint));
            // The Redis list is split on commas, so "a:6379,b:6380" becomes two DnsEndPoint
            // entries.
            var store = new ConnectionConfiguration(database, redis.Split(',').Select(ToDnsEndPoint).ToList(), redisPassword);
            // A null FSharpOption is F#'s None. The certificate password is used only when -c is
            // given.
            var encryption = certificate == null ? null : FSharpOption<EncryptionConfiguration>.Some(
                new EncryptionConfiguration(certificate, certificatePassword == null ? null : FSharpOption<string>.Some(certificatePassword)));

            using (SentryReporting.InitializeSentry)
            {
                // The three items of the returned tuple are handed back to Stop unchanged.
                var started = MasterServiceRunner.Start(service, store, encryption, pushChannel == null ? null : FSharpOption<string>.Some(pushChannel));
                // A signal only wakes this thread, so a second Ctrl-C or SIGTERM cannot stop twice.
                var signalled = new ManualResetEvent(false);
                Action<PosixSignalContext> onSignal = context =>
                {
                    // Cancelling stops the runtime's default termination, so execution reaches the
                    // Stop call.
                    context.Cancel = true;
                    signalled.Set();
                };
                using (PosixSignalRegistration.Create(PosixSignal.SIGINT, onSignal))
                using (PosixSignalRegistration.Create(PosixSignal.SIGTERM, onSignal))
                {
                    // After this wait the registrations are disposed, so any later signal gets the
                    // runtime's default handling.
                    signalled.WaitOne();
                }
                UdpLog.Info("Stopping the master server");
                MasterServiceRunner.Stop(started.Item1, started.Item2, started.Item3, signalled);
            }
            return 0;
        }

        private static DnsEndPoint ToDnsEndPoint(string hostAndPort)
        {
            // LastIndexOf splits at the final colon, so "redis.local:6379" gives host
            // "redis.local" and port 6379. Each entry must contain a colon.
            int colon = hostAndPort.LastIndexOf(':');
            return new DnsEndPoint(hostAndPort.Substring(0, colon), int.Parse(hostAndPort.Substring(colon + 1)));
        }
    }
}
