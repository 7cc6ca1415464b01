/*
 * Holds the data sent to open a call as an immutable record: a session id, a caller peer id, an
 * SDP text, an optional protocol token and an optional application version. Equality, hashing and
 * ordering all work over these fields. Serialize flattens the fields into one byte array in a
 * fixed order, and Deserialize reads that same order back, so the two must change together. A null
 * token or version survives the round trip through a flag byte. The SDP takes every byte after the
 * version and has no length prefix.
 */
using System;
using System.Diagnostics;
using System.Text;
using System.Collections;
using System.Collections.Generic;

using UdpKit;

using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Linq;

namespace UdpKit.PubSub.Messages {
  /// <summary>
  /// Fields are set only in the constructor and exposed through getters alone, so an instance never
  /// changes after construction. ProtocolToken returns the stored array itself.
  /// </summary>
  [Serializable]
  [CompilationMapping(SourceConstructFlags.RecordType)]
  public sealed class CallerConnectionInitiation : IEquatable<CallerConnectionInitiation>, IStructuralEquatable, IComparable<CallerConnectionInitiation>, IComparable, IStructuralComparable {
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal Guid callSessionId;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal Guid callerPeerId;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal string peerSdp;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal byte[] protocolToken;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal string applicationVersion;
    [CompilationMapping(SourceConstructFlags.Field, 0)]
    public Guid CallSessionId { get { return this.callSessionId; } }
    [CompilationMapping(SourceConstructFlags.Field, 1)]
    public Guid CallerPeerId { get { return this.callerPeerId; } }
    [CompilationMapping(SourceConstructFlags.Field, 2)]
    public string PeerSDP { get { return this.peerSdp; } }
    [CompilationMapping(SourceConstructFlags.Field, 3)]
    public byte[] ProtocolToken { get { return this.protocolToken; } }
    [CompilationMapping(SourceConstructFlags.Field, 4)]
    public string ApplicationVersion { get { return this.applicationVersion; } }
    /// <summary>
    /// Stores each argument as given without checking it. A null token or null version is allowed,
    /// and Serialize and Deserialize keep it null.
    /// </summary>
    public CallerConnectionInitiation(Guid callSessionId, Guid callerPeerId, string peerSDP, byte[] protocolToken, string applicationVersion) {
      this.callSessionId = callSessionId;
      this.callerPeerId = callerPeerId;
      this.peerSdp = peerSDP;
      this.protocolToken = protocolToken;
      this.applicationVersion = applicationVersion; 
    }
    public override string ToString() {
      // The F# "%+A" format prints the record together with its field names.
      return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<CallerConnectionInitiation, string>>(new PrintfFormat<FSharpFunc<CallerConnectionInitiation, string>, Unit, string, string, CallerConnectionInitiation>("%+A")).Invoke(this);
    }
    public int CompareTo(CallerConnectionInitiation obj) {
      // A null side sorts before a non-null one. Field-by-field ordering is left to the
      // EventQueueHelpers comparer.
      return this == null ? obj != null ? -1 : 0 : obj == null ? 1 : EventQueueHelpers.CallerConnectionInitiationComparer.CompareCallerConnectionInitiation(this, obj, null);
    }
    /// <summary>
    /// Casts without a type check, so an object of another type throws InvalidCastException instead
    /// of returning a result.
    /// </summary>
    public int CompareTo(object obj) { return this.CompareTo((CallerConnectionInitiation)obj); }
    public int CompareTo(object obj, System.Collections.IComparer comp) {
      CallerConnectionInitiation connectionInitiation = (CallerConnectionInitiation)obj;
      // Same null ordering as the typed overload, but the supplied comparer is passed on for the
      // field comparison.
      return this == null ? connectionInitiation != null ? -1 : 0 : connectionInitiation == null ? 1 : EventQueueHelpers.CallerConnectionInitiationComparer.CompareCallerConnectionInitiationWithComparer(comp, this, connectionInitiation, null);
    }
    public int GetHashCode(System.Collections.IEqualityComparer comp) {
      if (this == null)
        return 0;
      // Fields are folded in reverse declaration order, version first and session id last. Each
      // step is constant + fieldHash + (previous << 6) + (previous >> 2), so reordering the steps
      // changes every hash. With the seed 0, the first step reduces to constant + versionHash.
      int hashCode = 0;
      string applicationVersion = this.applicationVersion;
      int versionHash;
      // A null string hashes as 0 instead of calling GetHashCode on null. Both strings use
      // string.GetHashCode and ignore comp.
      if (applicationVersion != null)
      {
        versionHash = applicationVersion.GetHashCode();
      }
      else
      {
        versionHash = 0;
      }
      int afterVersion = -1640531527 + (versionHash + ((hashCode << 6) + (hashCode >> 2)));
      // Unlike the two strings, the token and both Guids are hashed through the supplied comparer.
      int afterToken = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<byte[]>(comp, this.protocolToken) + ((afterVersion << 6) + (afterVersion >> 2)));
      string peerSdp = this.peerSdp;
      int sdpHash;
      if (peerSdp != null)
      {
        sdpHash = peerSdp.GetHashCode();
      }
      else
      {
        sdpHash = 0;
      }
      int afterSdp = -1640531527 + (sdpHash + ((afterToken << 6) + (afterToken >> 2)));
      int afterCallerPeerId = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Guid>(comp, this.callerPeerId) + ((afterSdp << 6) + (afterSdp >> 2)));
      return -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Guid>(comp, this.callSessionId) + ((afterCallerPeerId << 6) + (afterCallerPeerId >> 2)));
    }
    /// <summary>
    /// Delegates to the comparer overload, passing F#'s default generic equality comparer.
    /// </summary>
    public override int GetHashCode() { return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer); }
    public bool Equals(object obj, System.Collections.IEqualityComparer comp) {
      if (this == null)
        return obj == null;
      CallerConnectionInitiation connectionInitiation = obj as CallerConnectionInitiation;
      if (connectionInitiation == null)
        return false;
      // Checks the session id first and stops at the first mismatch. The strings use ordinal
      // string.Equals whatever comp is, while the Guids and the token go through comp.
      return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<Guid>(comp, this.callSessionId, connectionInitiation.callSessionId)
        && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<Guid>(comp, this.callerPeerId, connectionInitiation.callerPeerId)
        && string.Equals(this.peerSdp, connectionInitiation.peerSdp)
        && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<byte[]>(comp, this.protocolToken, connectionInitiation.protocolToken)
        && string.Equals(this.applicationVersion, connectionInitiation.applicationVersion);
    }
    // Serialization functions.
    public byte[] Serialize
    {
      // Layout: 16 bytes of session id, 16 bytes of caller id, then a 1-byte null flag and a
      // 4-byte length for the token, then the token bytes. The version follows with the same flag
      // and length, then its UTF-8 bytes. The SDP's UTF-8 bytes run to the end. BitConverter uses
      // the machine's byte order, so both ends must share endianness.
      get
      {
        int tokenLength;
        byte[] token;
        bool tokenIsNull;
        // A null token is written with flag true, length 0 and no bytes. An empty array gets flag
        // false and length 0, so the two stay distinct.
        if (this.protocolToken == null)
        {
          tokenIsNull = true;
          token = new byte[0];
          tokenLength = 0;
        }
        else
        {
          tokenIsNull = false;
          tokenLength = this.protocolToken.Length;
          token = this.protocolToken;
        }
        int versionLength;
        byte[] versionBytes;
        bool versionIsNull;
        if (this.applicationVersion == null)
        {
          versionIsNull = true;
          versionBytes = new byte[0];
          versionLength = 0;
        }
        else
        {
          versionIsNull = false;
          versionBytes = Encoding.UTF8.GetBytes(this.applicationVersion);
          versionLength = versionBytes.Length;
        }
        // This list order is the wire order that Deserialize reads. The SDP goes last because it
        // is the only part without a length field.
        FSharpList<byte[]> parts = FSharpList<byte[]>.Cons(this.callSessionId.ToByteArray(), FSharpList<byte[]>.Cons(this.callerPeerId.ToByteArray(), FSharpList<byte[]>.Cons(BitConverter.GetBytes(tokenIsNull), FSharpList<byte[]>.Cons(BitConverter.GetBytes(tokenLength), FSharpList<byte[]>.Cons(token, FSharpList<byte[]>.Cons(BitConverter.GetBytes(versionIsNull), FSharpList<byte[]>.Cons(BitConverter.GetBytes(versionLength), FSharpList<byte[]>.Cons(versionBytes, FSharpList<byte[]>.Cons(Encoding.UTF8.GetBytes(this.peerSdp), FSharpList<byte[]>.Empty)))))))));
        // Concatenates the parts in list order into a single array.
        return SeqModule.ToArray<byte>(SeqModule.Concat<byte[], byte>(parts));
      }
    }

    /// <summary>
    /// Copies length bytes starting at start. A negative length is treated as 0 and gives an empty
    /// array with no bounds check. Testing start &gt; x.Length - length avoids computing start +
    /// length, which could overflow. For example, with x.Length 10, start 8 and length 3, 8 &gt; 7
    /// so it throws.
    /// </summary>
    private static byte[] Slice(byte[] x, int start, int length)
    {
      if (length < 0)
        length = 0;
      if (length > 0 && (start < 0 || start > x.Length - length))
        throw new IndexOutOfRangeException();
      byte[] result = new byte[length];
      for (int index = 0; index < length; index++)
        result[index] = x[start + index];
      return result;
    }

    public static CallerConnectionInitiation Deserialize(byte[] x)
    {
      // Offsets mirror Serialize: the Guids sit at 0 and 16, the token flag at 32 and its length
      // at bytes 33 to 36.
      Guid callSessionId = new Guid(Slice(x, 0, 16));
      Guid callerPeerId = new Guid(Slice(x, 16, 16));
      bool tokenIsNull = BitConverter.ToBoolean(x, 32);
      int tokenLength = BitConverter.ToInt32(x, 33);
      // tokenStart is 37. Example with a 3-byte token and version "1.0": tokenEnd is 40, the
      // version flag is at 40, its length at 41, versionStart is 45, versionEnd is 48, and the SDP
      // runs from 48 to the end.
      int tokenStart = 32 + sizeof (bool) + sizeof (int);
      int tokenEnd = tokenStart + tokenLength;
      // When the flag says null, no bytes are sliced, but tokenEnd still adds tokenLength. The 0
      // that Serialize writes for a null token keeps the later offsets right.
      byte[] protocolToken = tokenIsNull ? null : Slice(x, tokenStart, tokenLength);
      bool versionIsNull = BitConverter.ToBoolean(x, tokenEnd);
      int versionLength = BitConverter.ToInt32(x, tokenEnd + 1);
      int versionStart = tokenEnd + sizeof (bool) + sizeof (int);
      int versionEnd = versionStart + versionLength;
      byte[] versionBytes = versionIsNull ? null : Slice(x, versionStart, versionLength);
      string applicationVersion = versionBytes != null ? Encoding.UTF8.GetString(versionBytes) : null;
      // Without this check, a versionEnd past the end would give a negative length that Slice
      // clamps to 0, quietly producing an empty SDP. Here it throws instead.
      if (versionEnd > x.Length)
        throw new IndexOutOfRangeException();
      // The SDP takes all remaining bytes, and zero remaining bytes decode to an empty string.
      string peerSDP = Encoding.UTF8.GetString(Slice(x, versionEnd, x.Length - versionEnd));
      return new CallerConnectionInitiation(callSessionId, callerPeerId, peerSDP, protocolToken, applicationVersion);
    }

    public bool Equals(CallerConnectionInitiation obj) {
      // Same fields and order as Equals(object, comp), but using F# ER equality instead of a
      // supplied comparer. That generic equality compares the byte[] token by its contents.
      return this == null ? obj == null : obj != null && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Guid>(this.callSessionId, obj.callSessionId) && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Guid>(this.callerPeerId, obj.callerPeerId) && string.Equals(this.peerSdp, obj.peerSdp) && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<byte[]>(this.protocolToken, obj.protocolToken) && string.Equals(this.applicationVersion, obj.applicationVersion);
    }
    /// <summary>
    /// Returns false for null or for another type before the typed comparison runs.
    /// </summary>
    public override bool Equals(object obj) { return obj is CallerConnectionInitiation && this.Equals((CallerConnectionInitiation)obj); }
  }
}
