/*
 * Pairs a platform tag with a raw byte token, reports whether the token is usable, and gives value
 * equality so tokens with the same platform and bytes compare, hash and print alike.
 */
using System;
using System.Linq;

namespace UdpKit {
  public class DeviceToken : IEquatable<DeviceToken>{
    /// <summary>
    /// Empty by default, and the constructor also skips the platform when data is null, so such a
    /// token keeps OS Unknown with no bytes and IsValid is false.
    /// </summary>
    internal byte[] data = new byte[0];

    internal DeviceOS os;
    public byte[] Bytes {
      get {
        return data;
      }
    }
    public DeviceOS OS {
      get {
        return os;
      }
    }
    public DeviceToken() {}

    public DeviceToken(DeviceOS os, byte[] data) {
      if (data != null) {
        this.os = os;
        this.data = data;
      }
    }

    public bool IsValid {
      get {
        // E.g. Android with bytes {0,0} is invalid, since every byte is zero.
        return OS != DeviceOS.Unknown && Bytes != null && Bytes.Length != 0 &&
               !Bytes.All(e => e == 0);
      }
    }

    public override string ToString() {
      return String.Format("{0}[{1}]", OS.ToString(), Bytes == null ? "null" : BitConverter.ToString(Bytes).Replace("-", ""));
    }

    public override bool Equals(Object obj) {
      return obj is DeviceToken && Equals(obj as DeviceToken);
    }

    public bool Equals(DeviceToken other) {
      if (other == null) {
        return false;
      }
      if (Bytes == null || other.Bytes == null) {
        return OS == other.OS && Bytes == other.Bytes;
      }

      return OS == other.OS && Bytes.SequenceEqual(other.Bytes);
    }

    public override int GetHashCode() {
      unchecked {
        // Starts from the platform number and folds in each byte as hash*31+b, wrapping on
        // overflow; iOS (1) with {2,3} gives 33, then 1026.
        int hash = (int)os;
        if (data != null) {
          foreach (var b in data) {
            hash = hash * 31 + b;
          }
        }
        return hash;
      }
    }

    public static bool operator ==(DeviceToken x, DeviceToken y) {
      // Operands are cast to object so null tests go by reference; a plain x == null here would
      // call this operator again.
      if ((object)x == null && (object)y == null) {
        return true;
      } else if ((object)x == null && (object)y != null) {
        return false;
      } else if ((object)x != null && (object)y == null) {
        return false;
      } else {
        return x.Equals(y);
      }
    }

    public static bool operator !=(DeviceToken x, DeviceToken y) {
      if ((object)x == null && (object)y == null) {
        return false;
      } else if ((object)x == null && (object)y != null) {
        return true;
      } else if ((object)x != null && (object)y == null) {
        return true;
      } else {
        return x.Equals(y) == false;
      }
    }

    public enum DeviceOS {
      Unknown = 0,
      iOS = 1,
      Android = 2,
      WindowsUwp = 3,
      Windows = 4,
      OSX = 5,
    }
  }
}
