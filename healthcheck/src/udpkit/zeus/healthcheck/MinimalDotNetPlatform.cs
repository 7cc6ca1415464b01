/*
 * Supplies the UdpKit platform services this tool needs. It provides AES-256 encryptors, a
 * millisecond clock based on Stopwatch, .NET threads, TCP sockets, and UDP sockets that are IPv6
 * or IPv4 as chosen at construction. Broadcast address and broadcast socket requests throw
 * NotImplementedException, and the network interface list is always empty.
 */
using System;
using UdpKit;
using System.Collections.Generic;
using UdpKit.Threads;
using UdpKit.Interfaces.Socket;
using UdpKit.Encryption;

namespace udpkit.zeus.healthcheck {
	class MinimalDotNetPlatform : UdpPlatform, IDisposable {
		private List<IDisposable> disposables = new List<IDisposable>();
		class AESEncryptorFactory : ISymmetricEncryptorFactory {
			public ISymmetricEncryptor Create() {
				return new AES256();
			}
			public ISymmetricEncryptor Create(byte[] key) {
				return new AES256(key);
			}
		}

		class PrecisionTimer {
			static readonly long start = System.Diagnostics.Stopwatch.GetTimestamp();
			static readonly double freq = 1.0 / System.Diagnostics.Stopwatch.Frequency;

			internal static uint GetCurrentTime() {
				// Gives whole milliseconds since start. For example, at 10,000,000 ticks per
				// second, 25,000,000 elapsed ticks give 2500. The value fits a uint for about 49.7
				// days.
				return (uint)((System.Diagnostics.Stopwatch.GetTimestamp() - start) * freq * 1000.0);
			}
		}

		private readonly bool AllowIPv6;
		public MinimalDotNetPlatform(bool allowIPv6) {
			AllowIPv6 = allowIPv6;
			// Reading the timer here makes its start timestamp be taken by this point at the
			// latest, so precision time counts from about the first platform construction.
			PrecisionTimer.GetCurrentTime();
		}

		public void Dispose() {
			foreach (IDisposable disposable in disposables) {
				disposable.Dispose();
			}
		}

		public override ISymmetricEncryptorFactory EncryptorFactory {
			// Each read returns a new factory instance.
			get { return new AESEncryptorFactory(); }
		}

		public override uint GetPrecisionTime() {
			return PrecisionTimer.GetCurrentTime();
		}

		public override UdpIPv4Address GetBroadcastAddress() {
			throw new System.NotImplementedException();
		}

		public override IUdpNativeSocket CreateNativeUdpSocket() {
			return AllowIPv6 ? new IPv6UdpDotNetSocket() : new IPv4UdpDotNetSocket();
		}

		public override List<UdpPlatformInterface> GetNetworkInterfaces() {
			return new List<UdpPlatformInterface>();
		}

		public override IUdpThread CreateThread(string name, Action action) {
			return new DotNetThread(name, action);
		}

		public override IUdpNativeSocket CreateNativeBroadcastSocket(UdpEndPoint endpoint) {
			throw new System.NotImplementedException();
		}

		public override ITcpNativeSocket CreateNativeTcpSocket(UdpEndPoint remoteEndpoint) {
			return new DotNetTcpSocket(remoteEndpoint);
		}
	}
}
