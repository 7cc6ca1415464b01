/*
 * Gives versions a fixed application name. Parse accepts only strings that carry that name, and
 * CompareTo parses its argument first. So comparing against another application's version string
 * throws FormatException instead of returning an ordering.
 */
using System;
using UdpKit.Interfaces;

namespace udpkit.zeus.healthcheck {
	/// <summary>
	/// Specialization of <see cref="UdpKit.VersionBase"/> to identify application name in version
	/// </summary>
	class HealthCheckVersion : UdpKit.VersionBase {
		public const string appName = "Updkit.HealthCheck";
		public HealthCheckVersion(int major, int minor, int maintenance) :
			this(string.Empty, major, minor, maintenance) { }
		public HealthCheckVersion(string decoration, int major, int minor, int maintenance) :
			base(appName, decoration, major, minor, maintenance) { }

		/// <summary>
		/// This public static field is not readonly. The client passes it to every UdpSocket it
		/// creates.
		/// </summary>
		public static HealthCheckVersion Current = new HealthCheckVersion(1, 0, 0);

		public static HealthCheckVersion Parse(string versionString) {
			var version = new UdpKit.VersionBase(versionString);
			if (version.AppName != appName) {
				throw new FormatException($"Unexpected application name; expected: {appName}");
			}
			return new HealthCheckVersion(version.Decoration, version.Major, version.Minor, version.Maintenance);
		}

		public override int CompareTo(string other) {
			return base.CompareTo(HealthCheckVersion.Parse(other));
		}
	}
}
