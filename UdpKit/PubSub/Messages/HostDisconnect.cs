/*
 * A record holding one host id, with equality, hashing and ordering all based on that id.
 * Serialize writes the id's 16-byte Guid form and Deserialize rebuilds the record from it. The
 * payload is therefore exactly 16 bytes and carries no tag of its own.
 */
using System;
using System.Diagnostics;
using System.Collections;
using System.Collections.Generic;

using UdpKit;

using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Linq;

namespace UdpKit.PubSub.Messages {
  [Serializable]
  [CompilationMapping(SourceConstructFlags.RecordType)]
  public sealed class HostDisconnect : IEquatable<HostDisconnect>, IStructuralEquatable, IComparable<HostDisconnect>, IComparable, IStructuralComparable {
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal Guid hostId;
    [CompilationMapping(SourceConstructFlags.Field, 0)]
    public Guid HostId { get { return this.hostId; } }
    /// <summary>
    /// The id is stored as given and never changes after construction.
    /// </summary>
    public HostDisconnect(Guid hostId) {
      this.hostId = hostId; 
    }
    public override string ToString() {
      return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<HostDisconnect, string>>(new PrintfFormat<FSharpFunc<HostDisconnect, string>, Unit, string, string, HostDisconnect>("%+A")).Invoke(this);
    }
    public int CompareTo(HostDisconnect obj) {
      // Orders by hostId with F#'s generic comparer. A null side sorts before a non-null one.
      return this == null ? obj != null ? -1 : 0 : obj == null ? 1 : LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<Guid>(LanguagePrimitives.GenericComparer, this.hostId, obj.hostId);
    }
    /// <summary>
    /// Casts without a type check, so another type throws InvalidCastException.
    /// </summary>
    public int CompareTo(object obj) { return this.CompareTo((HostDisconnect)obj); }
    public int CompareTo(object obj, System.Collections.IComparer comp) {
      HostDisconnect hostDisconnect = (HostDisconnect)obj;
      return this == null ? hostDisconnect != null ? -1 : 0 : hostDisconnect == null ? 1 : LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<Guid>(comp, this.hostId, hostDisconnect.hostId);
    }
    public int GetHashCode(System.Collections.IEqualityComparer comp) {
      // (0 << 6) + (0 >> 2) is 0, so the hash is the constant plus the id's hash under comp.
      return this == null ? 0 : -1640531527 + LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Guid>(comp, this.hostId) + ((0 << 6) + (0 >> 2));
    }
    public override int GetHashCode() { return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer); }
    public bool Equals(object obj, System.Collections.IEqualityComparer comp) {
      // A null or differently typed obj gives false. Otherwise the two ids are compared through
      // comp.
      if (this == null) return obj == null;
      HostDisconnect hostDisconnect = obj as HostDisconnect;
      return hostDisconnect != null && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<Guid>(comp, this.hostId, hostDisconnect.hostId);
    }
    // Serialization functions.
    public byte[] Serialize { get { return this.hostId.ToByteArray(); } }
    /// <summary>
    /// new Guid(byte[]) needs exactly 16 bytes and throws ArgumentException for any other length.
    /// Serialize always yields 16.
    /// </summary>
    public static HostDisconnect Deserialize(byte[] x) { return new HostDisconnect(new Guid(x)); }
    public bool Equals(HostDisconnect obj) {
      return this == null ? obj == null : obj != null && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Guid>(this.hostId, obj.hostId);
    }
    /// <summary>
    /// Returns false for null or another type before comparing ids.
    /// </summary>
    public override bool Equals(object obj) { return obj is HostDisconnect && this.Equals((HostDisconnect)obj); }
  }
}
