/*
 * Represents an application name plus a major.minor.maintenance version with an optional
 * decoration, parsed from text such as "Name 1.2.3-beta" and written back in that form by
 * ToString. Equality uses the name and all three numbers, ordering uses only major and minor, and
 * the decoration affects neither.
 */
using System;
using System.Text.RegularExpressions;
using UdpKit.Interfaces;

namespace UdpKit
{
    public class VersionBase : IVersion, IComparable<IVersion>, IComparable<string>, IComparable
    {

        public string AppName { get; }

        public int Major { get; }

        public int Minor { get; }

        public int Maintenance { get; }

        public string Decoration { get; }

        public VersionBase(string appName, string decoration, int major, int minor, int maintenance)
        {
            this.AppName = appName;
            this.Decoration = decoration;
            this.Major = major;
            this.Minor = minor;
            this.Maintenance = maintenance;
        }

        /// <summary>
        /// This constructor leaves AppName null.
        /// </summary>
        public VersionBase(string decoration, int major, int minor, int maintenance)
        {
            this.Decoration = decoration;
            this.Major = major;
            this.Minor = minor;
            this.Maintenance = maintenance;
        }
        public VersionBase(string v)
        {
            var vers = Parse(v);
            this.AppName = vers.AppName;
            this.Major = vers.Major;
            this.Minor = vers.Minor;
            this.Maintenance = vers.Maintenance;
            this.Decoration = vers.Decoration;
        }

        public static VersionBase Parse(string ver)
        {
            if (ver == null || ver.Length == 0)
            {
                throw new FormatException("Bad Version.");
            }

            // Takes everything up to the last whitespace before the numbers as the name, then
            // three numbers of 1 to 3 digits and an optional dash suffix; "Udpkit/Zeus
            // 3.2.12-beta" gives "Udpkit/Zeus", 3, 2, 12 and "beta". At least one whitespace is
            // required, so "3.2.12" alone fails.
            var re = new Regex(@"^(.*)?\s+?(\d{1,3})\.(\d{1,3})\.(\d{1,3})(-([^\s]+))?$");

            if (!re.IsMatch(ver))
            {
                throw new FormatException("Bad Version.");
            }

            Match m = re.Matches(ver)[0];
            string appName = m.Groups[1].Value;
            int major = Convert.ToInt32(m.Groups[2].Value);
            int minor = Convert.ToInt32(m.Groups[3].Value);
            int patch = Convert.ToInt32(m.Groups[4].Value);
            // Group 6 is the suffix without its dash, and is empty when no suffix is present.
            string decoration = m.Groups[6].Value;

            return new VersionBase(appName, decoration, major, minor, patch);
        }

        public bool IsCompatible(IVersion other) 
        {
            if (other == null) { return false; }

            // Only major and minor are checked, not the name; IsCompatibleWith adds the name
            // check.
            return other.Major == this.Major && other.Minor == this.Minor;
        }

        public bool IsCompatible(string other) {
            return IsCompatible(new VersionBase(other));
        }

        public int CompareTo(IVersion other)
        {
            if (other == null)
            {
                return 1;
            }
            // Any IVersion that is not a VersionBase, or has another name, throws
            // ArgumentException. Maintenance is not compared: 3.2.12 against 3.2.1 gives 0, while
            // 3.1.9 against 3.2.0 gives -1.
            var o = other as VersionBase;

            if (o != null && string.Equals(AppName, o.AppName))
            {
                int major = Major.CompareTo(other.Major);
                int minor = Minor.CompareTo(other.Minor);
                if (major == 0)
                {
                    return minor;
                }
                return major;
            }
            else
            {
                throw new ArgumentException("Object is not a " + AppName + " Version");
            }
        }

        public override int GetHashCode()
        {
            // E.g. 3.2.12 hashes to 3002012; name and decoration are left out, which still agrees
            // with Equals.
            return Major * 1000000 + Minor * 1000 + Maintenance;
        }

        public override bool Equals(object other) {
            var o = other as VersionBase;
            if (o == null) {
                return false;
            }

            // Decoration is not compared, so "x 1.2.3-a" equals "x 1.2.3-b".
            if (string.Equals(AppName, o.AppName) &&
                Major.Equals(o.Major) &&
                Minor.Equals(o.Minor) &&
                Maintenance.Equals(o.Maintenance)) {
                return true;
            }

            return false;

        }

        public override string ToString()
        {
            if (!String.IsNullOrEmpty(Decoration))
            {
                return AppName + " " + Major.ToString() + "." + Minor.ToString() + "." + Maintenance.ToString() + "-" + Decoration.ToString();
            }

            return AppName + " " + Major.ToString() + "." + Minor.ToString() + "." + Maintenance.ToString();

        }

        public static bool operator ==(VersionBase a, VersionBase b)
        {
            // ReferenceEquals covers two nulls; a single null gives false before Equals runs.
            if (ReferenceEquals(a, b))
            {
                return true;
            }
            if (((object)a == null) || ((object)b == null))
            {
                return false;
            }

            return a.Equals(b);
        }

        public static bool operator !=(VersionBase a, VersionBase b)
        {
            return !(a == b);
        }

        public static bool operator >(VersionBase a, VersionBase b)
        {
            // Resolves to CompareTo(IVersion), so a null b gives true here and versions with
            // different names throw.
            return a.CompareTo(b) > 0;
        }

        public static bool operator <(VersionBase a, VersionBase b)
        {
            return a.CompareTo(b) < 0;
        }

        public static bool operator >=(VersionBase a, VersionBase b)
        {
            return a.CompareTo(b) >= 0;
        }

        public static bool operator <=(VersionBase a, VersionBase b)
        {
            return a.CompareTo(b) <= 0;
        }

        public bool IsCompatibleWith(VersionBase v)
        {
            if (v == null)
            {
                return false;
            }

            return (this.AppName == v.AppName && this.Major == v.Major && this.Minor == v.Minor);
        }

        public int CompareTo(Object obj)
        {
            // Only UdpKit.Version arguments are compared; anything else, including a plain
            // VersionBase, throws InvalidOperationException.
            var o = obj as UdpKit.Version;
            if(o != null)
            {
                return CompareTo(o);
            }

            throw new System.InvalidOperationException();
        }

        public virtual int CompareTo(string other)
        {
            // The parsed name must match this one, or CompareTo(IVersion) throws.
            return CompareTo(Parse(other));
        }
    }
}
