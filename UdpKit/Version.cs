/*
 * Fixes the application name for VersionBase, so strings parsed into this type must carry that
 * name or a FormatException is thrown.
 */
using System;

namespace UdpKit
{
    public class Version : VersionBase
    {
        public const string appName = "Udpkit/Zeus";

        public Version(string decoration, int major, int minor, int maintenance) : base(appName, decoration, major, minor, maintenance)
        {

        }

        public Version(int major, int minor, int maintenance) : base(appName, string.Empty, major, minor, maintenance)
        {

        }

        public Version(string version) : base(version)
        {
            if (!AppName.Equals(appName))
            {
                throw new FormatException("Unexpected Application Name");
            }
        }

        public override int CompareTo(string other)
        {
            // A string with another application name fails in the constructor before any
            // comparison runs.
            return CompareTo(new UdpKit.Version(other));
        }

        /// <summary>
        /// Prints as "Udpkit/Zeus 0.0.0-unknown".
        /// </summary>
        public static Version Unknown = new Version("unknown", 0, 0, 0);
        public static Version Current = new Version(3, 2, 12);
    }
}
