/*
 * A record holding one host id, with equality, hashing and ordering all based on that id alone.
 * Serialize writes the id's 16-byte Guid form and Deserialize reads it back. These bytes are
 * identical to those of a HostDisconnect with the same id, so the bytes alone can't tell the two
 * records apart.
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
  public sealed class HostUpdated : IEquatable<HostUpdated>, IStructuralEquatable, IComparable<HostUpdated>, IComparable, IStructuralComparable {
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal Guid hostId;
    [CompilationMapping(SourceConstructFlags.Field, 0)]
    public Guid HostId { get { return this.hostId; } }
    /// <summary>
    /// The id is stored as given and never changes after construction.
    /// </summary>
    public HostUpdated(Guid hostId) {
      this.hostId = hostId; 
    }
    public override string ToString() {
      return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<HostUpdated, string>>(new PrintfFormat<FSharpFunc<HostUpdated, string>, Unit, string, string, HostUpdated>("%+A")).Invoke(this);
    }
    public int CompareTo(HostUpdated obj) {
      // Uses F#'s generic comparer on hostId, with null placed before any non-null instance.
      return this == null ? obj != null ? -1 : 0 : obj == null ? 1 : LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<Guid>(LanguagePrimitives.GenericComparer, this.hostId, obj.hostId);
    }
    /// <summary>
    /// An object of another type makes the cast throw InvalidCastException.
    /// </summary>
    public int CompareTo(object obj) { return this.CompareTo((HostUpdated)obj); }
    public int CompareTo(object obj, System.Collections.IComparer comp) {
      HostUpdated hostUpdated = (HostUpdated)obj;
      return this == null ? hostUpdated != null ? -1 : 0 : hostUpdated == null ? 1 : LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<Guid>(comp, this.hostId, hostUpdated.hostId);
    }
    public int GetHashCode(System.Collections.IEqualityComparer comp) {
      // The shift terms are both 0, leaving the constant plus the id's hash under comp.
      return this == null ? 0 : -1640531527 + LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Guid>(comp, this.hostId) + ((0 << 6) + (0 >> 2));
    }
    public override int GetHashCode() { return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer); }
    public bool Equals(object obj, System.Collections.IEqualityComparer comp) {
      // Gives false when obj is null or not a HostUpdated, and otherwise compares ids through
      // comp.
      if (this == null) return obj == null;
      HostUpdated hostUpdated = obj as HostUpdated;
      return hostUpdated != null && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<Guid>(comp, this.hostId, hostUpdated.hostId);
    }
    // Serialization functions.
    public byte[] Serialize { get { return this.hostId.ToByteArray(); } }
    /// <summary>
    /// Accepts only a 16-byte array, which is the length Serialize produces. Any other length makes
    /// the Guid constructor throw ArgumentException.
    /// </summary>
    public static HostUpdated Deserialize(byte[] x) { return new HostUpdated(new Guid(x)); }
    public bool Equals(HostUpdated obj) {
      return this == null ? obj == null : obj != null && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Guid>(this.hostId, obj.hostId);
    }
    /// <summary>
    /// Returns false for null or another type before comparing ids.
    /// </summary>
    public override bool Equals(object obj) { return obj is HostUpdated && this.Equals((HostUpdated)obj); }
  }
}
