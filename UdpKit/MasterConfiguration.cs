/*
 * Defines two immutable record types for the master service. MasterServiceConfiguration carries
 * UDP, TCP and dual-stack flags, a peer agent timeout and two listen endpoints.
 * EncryptionConfiguration carries a certificate path and an optional password. Both provide
 * structural equality and hashing over every field, and EncryptionConfiguration also orders
 * instances by path, then password. ToString on both uses F# %+A formatting, which prints each
 * field by name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Reflection;
using Microsoft.FSharp.Linq;

[Microsoft.FSharp.Core.CompilationMappingAttribute(Microsoft.FSharp.Core.SourceConstructFlags.Module)]
public static class MasterConfiguration
{
  /// <summary>
  /// All fields are readonly and set only by the constructor, so instances are equal exactly when
  /// all six fields are equal, with the endpoints compared by value.
  /// </summary>
  [System.SerializableAttribute()]
  [Microsoft.FSharp.Core.CompilationMappingAttribute(Microsoft.FSharp.Core.SourceConstructFlags.RecordType)]
  public sealed class MasterServiceConfiguration : System.IEquatable<MasterConfiguration.MasterServiceConfiguration>, System.Collections.IStructuralEquatable
  {
    [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
    internal readonly bool udpEnabled;
    [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
    internal readonly bool tcpEnabled;
    [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
    internal readonly bool dualStackEnabled;
    /// <summary>
    /// The value is stored as given; this type assigns it no unit or range.
    /// </summary>
    [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
    internal readonly System.Int32 peerTimeout;
    [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
    internal readonly System.Net.IPEndPoint dualStackEndPoint;
    [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
    internal readonly System.Net.IPEndPoint ipv4EndPoint;
    
    [Microsoft.FSharp.Core.CompilationMappingAttribute(Microsoft.FSharp.Core.SourceConstructFlags.Field, 0)]
    public bool UDP
    {
      get
      {
        return this.udpEnabled;
      }
    }
    
    [Microsoft.FSharp.Core.CompilationMappingAttribute(Microsoft.FSharp.Core.SourceConstructFlags.Field, 1)]
    public bool TCP
    {
      get
      {
        return this.tcpEnabled;
      }
    }
    
    [Microsoft.FSharp.Core.CompilationMappingAttribute(Microsoft.FSharp.Core.SourceConstructFlags.Field, 2)]
    public bool DualStack
    {
      get
      {
        return this.dualStackEnabled;
      }
    }
    
    [Microsoft.FSharp.Core.CompilationMappingAttribute(Microsoft.FSharp.Core.SourceConstructFlags.Field, 3)]
    public int PeerAgentTimeout
    {
      get
      {
        return this.peerTimeout;
      }
    }
    
    [Microsoft.FSharp.Core.CompilationMappingAttribute(Microsoft.FSharp.Core.SourceConstructFlags.Field, 4)]
    public System.Net.IPEndPoint DualStackListenEndPoint
    {
      get
      {
        return this.dualStackEndPoint;
      }
    }
    
    [Microsoft.FSharp.Core.CompilationMappingAttribute(Microsoft.FSharp.Core.SourceConstructFlags.Field, 5)]
    public System.Net.IPEndPoint IPv4ListenEndPoint
    {
      get
      {
        return this.ipv4EndPoint;
      }
    }
    
    /// <summary>
    /// There is no validation: any flag combination, any timeout including zero or negative, and
    /// null endpoints are stored unchanged.
    /// </summary>
    public MasterServiceConfiguration(bool udp, bool tcp, bool dualStack, int peerAgentTimeout, System.Net.IPEndPoint dualStackListenEndPoint, System.Net.IPEndPoint ipv4ListenEndPoint)
    {
      this.udpEnabled = udp;
      this.tcpEnabled = tcp;
      this.dualStackEnabled = dualStack;
      this.peerTimeout = peerAgentTimeout;
      this.dualStackEndPoint = dualStackListenEndPoint;
      this.ipv4EndPoint = ipv4ListenEndPoint;
    }
    
    public override sealed string ToString()
    {
      // %+A renders the record with field names and values, so every field is included in the
      // text.
      return ExtraTopLevelOperators.PrintFormatToString<Microsoft.FSharp.Core.FSharpFunc<MasterConfiguration.MasterServiceConfiguration, string>>(new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.FSharpFunc<MasterConfiguration.MasterServiceConfiguration, string>, Microsoft.FSharp.Core.Unit, string, string, MasterConfiguration.MasterServiceConfiguration>("%+A")).Invoke(this);
    }
    
    /// <summary>
    /// Folds each field hash into an accumulator starting at 0. Each step is hash = -1640531527 +
    /// fieldHash + (hash &lt;&lt; 6) + (hash &gt;&gt; 2). Fields are taken in reverse declaration
    /// order, from ipv4EndPoint back to udpEnabled. Arithmetic is unchecked and wraps on overflow.
    /// For example, the first step with an ipv4 hash h leaves -1640531527 + h, because the shift
    /// terms of 0 are 0.
    /// </summary>
    public int GetHashCode(System.Collections.IEqualityComparer comp)
    {
      MasterConfiguration.MasterServiceConfiguration _ = this;
      
      if (_ != null)
      {
        int hash = 0;
        hash = -1640531527 + ((global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<System.Net.IPEndPoint>(comp, _.ipv4EndPoint) + ((hash << 6) + (hash >> 2))));
        hash = -1640531527 + ((global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<System.Net.IPEndPoint>(comp, _.dualStackEndPoint) + ((hash << 6) + (hash >> 2))));
        // The timeout contributes its raw int value rather than a computed hash.
        hash = -1640531527 + ((_.peerTimeout + ((hash << 6) + (hash >> 2))));
        hash = -1640531527 + ((global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashIntrinsic(_.dualStackEnabled) + ((hash << 6) + (hash >> 2))));
        hash = -1640531527 + ((global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashIntrinsic(_.tcpEnabled) + ((hash << 6) + (hash >> 2))));
        // Booleans hash as 1 for true and 0 for false, so flipping one flag changes the final
        // hash.
        hash = -1640531527 + ((global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashIntrinsic(_.udpEnabled) + ((hash << 6) + (hash >> 2))));
        return hash;
      }
      
      return 0;
    }
    
    public override sealed int GetHashCode()
    {
      // Uses F#'s GenericEqualityComparer so the default hash agrees with the default Equals.
      return this.GetHashCode(Microsoft.FSharp.Core.LanguagePrimitives.GenericEqualityComparer);
    }
    
    /// <summary>
    /// Checks reference identity first, then the type. Fields are compared in declaration order
    /// with &amp;&amp;, stopping at the first mismatch. Only the two endpoints go through comp; the
    /// flags and timeout use plain generic equality.
    /// </summary>
    public bool Equals(object obj, System.Collections.IEqualityComparer comp)
    {
      MasterConfiguration.MasterServiceConfiguration _ = this;
      
      // A non-record obj, including null, yields false before any field is read.
      return _ == null ? obj == null : ((object)(_) == (object)(obj) ? true : (!(obj is MasterConfiguration.MasterServiceConfiguration) ? false : ((obj is MasterConfiguration.MasterServiceConfiguration ? global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityIntrinsic(_.udpEnabled, ((MasterConfiguration.MasterServiceConfiguration)obj).udpEnabled) : false) && ((obj is MasterConfiguration.MasterServiceConfiguration ? global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityIntrinsic(_.tcpEnabled, ((MasterConfiguration.MasterServiceConfiguration)obj).tcpEnabled) : false) && ((obj is MasterConfiguration.MasterServiceConfiguration ? global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityIntrinsic(_.dualStackEnabled, ((MasterConfiguration.MasterServiceConfiguration)obj).dualStackEnabled) : false) && ((obj is MasterConfiguration.MasterServiceConfiguration ? global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityIntrinsic(_.peerTimeout, ((MasterConfiguration.MasterServiceConfiguration)obj).peerTimeout) : false) && ((obj is MasterConfiguration.MasterServiceConfiguration ? global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<System.Net.IPEndPoint>(comp, _.dualStackEndPoint, ((MasterConfiguration.MasterServiceConfiguration)obj).dualStackEndPoint) : false) && (obj is MasterConfiguration.MasterServiceConfiguration ? global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<System.Net.IPEndPoint>(comp, _.ipv4EndPoint, ((MasterConfiguration.MasterServiceConfiguration)obj).ipv4EndPoint) : false))))))));
    }
    
    /// <summary>
    /// The endpoints are compared with ER equality semantics, which differ from the comp-based path
    /// only for floating-point values; for endpoints this calls their Equals.
    /// </summary>
    public bool Equals(MasterConfiguration.MasterServiceConfiguration obj)
    {
      MasterConfiguration.MasterServiceConfiguration _ = this;
      
      return _ == null ? obj == null : ((object)(_) == (object)(obj) ? true : (obj == null ? false : ((global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityIntrinsic(_.udpEnabled, obj.udpEnabled) ? global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityIntrinsic(_.tcpEnabled, obj.tcpEnabled) : false) && (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityIntrinsic(_.dualStackEnabled, obj.dualStackEnabled) ? global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityIntrinsic(_.peerTimeout, obj.peerTimeout) : false) && (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<System.Net.IPEndPoint>(_.dualStackEndPoint, obj.dualStackEndPoint) ? global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<System.Net.IPEndPoint>(_.ipv4EndPoint, obj.ipv4EndPoint) : false))));
    }
    
    /// <summary>
    /// The "as" cast turns any other type into null, which the typed overload maps to false.
    /// </summary>
    public override sealed bool Equals(object obj)
    {
      return this.Equals(obj as MasterConfiguration.MasterServiceConfiguration);
    }
  }
  
  /// <summary>
  /// Its fields are set once by the constructor. Equality, hashing and ordering all use certificate
  /// path then password.
  /// </summary>
  [System.SerializableAttribute()]
  [Microsoft.FSharp.Core.CompilationMappingAttribute(Microsoft.FSharp.Core.SourceConstructFlags.RecordType)]
  public sealed class EncryptionConfiguration : System.IEquatable<MasterConfiguration.EncryptionConfiguration>, System.Collections.IStructuralEquatable, System.IComparable<MasterConfiguration.EncryptionConfiguration>, System.IComparable, System.Collections.IStructuralComparable
  {
    [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
    internal readonly string certificateFilePath;
    /// <summary>
    /// FSharpOption None is null at runtime. Under F# comparison, None sorts before any Some value.
    /// </summary>
    [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
    internal readonly Microsoft.FSharp.Core.FSharpOption<string> optionalPassword;
    
    [Microsoft.FSharp.Core.CompilationMappingAttribute(Microsoft.FSharp.Core.SourceConstructFlags.Field, 0)]
    public string CertificatePath
    {
      get
      {
        return this.certificateFilePath;
      }
    }
    
    [Microsoft.FSharp.Core.CompilationMappingAttribute(Microsoft.FSharp.Core.SourceConstructFlags.Field, 1)]
    public Microsoft.FSharp.Core.FSharpOption<string> Password
    {
      get
      {
        return this.optionalPassword;
      }
    }
    
    /// <summary>
    /// Neither argument is checked; a null path is stored as is.
    /// </summary>
    public EncryptionConfiguration(string certificatePath, Microsoft.FSharp.Core.FSharpOption<string> password)
    {
      this.certificateFilePath = certificatePath;
      this.optionalPassword = password;
    }
    
    public override sealed string ToString()
    {
      return ExtraTopLevelOperators.PrintFormatToString<Microsoft.FSharp.Core.FSharpFunc<MasterConfiguration.EncryptionConfiguration, string>>(new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.FSharpFunc<MasterConfiguration.EncryptionConfiguration, string>, Microsoft.FSharp.Core.Unit, string, string, MasterConfiguration.EncryptionConfiguration>("%+A")).Invoke(this);
    }
    
    /// <summary>
    /// A non-null instance compares greater than null (1), and null versus null gives 0. Path
    /// strings are compared ordinally; only a tie falls through to the password. For example, paths
    /// "a.pfx" and "b.pfx" give a negative result, whatever the passwords are.
    /// </summary>
    public int CompareTo(MasterConfiguration.EncryptionConfiguration obj)
    {
      MasterConfiguration.EncryptionConfiguration _ = this;
      
      if (_ != null)
      {
        if (obj != null)
        {
          int result = global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericComparisonIntrinsic(_.certificateFilePath, obj.certificateFilePath);
          return result != 0 ? result : global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericComparisonIntrinsic<Microsoft.FSharp.Core.FSharpOption<string>>(_.optionalPassword, obj.optionalPassword);
        }
        else
          return 1;
      }
      else
        return obj == null ? 0 : -1;
    }
    
    public int CompareTo(object obj)
    {
      // The cast throws InvalidCastException for a non-record argument. Null passes through and
      // produces 1.
      return this.CompareTo((MasterConfiguration.EncryptionConfiguration)obj);
    }
    
    /// <summary>
    /// The argument is cast before the null check, so a wrong type throws even here. Only the
    /// password comparison uses comp; the path always uses generic ordinal comparison.
    /// </summary>
    public int CompareTo(object obj, System.Collections.IComparer comp)
    {
      MasterConfiguration.EncryptionConfiguration _ = this;
      
      if (_ != null)
      {
        MasterConfiguration.EncryptionConfiguration other = (MasterConfiguration.EncryptionConfiguration)obj;
        
        if (obj != null)
        {
          int result = global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericComparisonIntrinsic(_.certificateFilePath, other.certificateFilePath);
          return result != 0 ? result : global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<Microsoft.FSharp.Core.FSharpOption<string>>(comp, _.optionalPassword, other.optionalPassword);
        }
        else
          return 1;
      }
      else
        return obj == null ? 0 : -1;
    }
    
    /// <summary>
    /// Same mixing as the service record: password first, then path. A null path hashes to 0 under
    /// F# generic hashing.
    /// </summary>
    public int GetHashCode(System.Collections.IEqualityComparer comp)
    {
      MasterConfiguration.EncryptionConfiguration _ = this;
      
      if (_ != null)
      {
        int hash = 0;
        hash = -1640531527 + ((global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Microsoft.FSharp.Core.FSharpOption<string>>(comp, _.optionalPassword) + ((hash << 6) + (hash >> 2))));
        hash = -1640531527 + ((global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashIntrinsic(_.certificateFilePath) + ((hash << 6) + (hash >> 2))));
        return hash;
      }
      
      return 0;
    }
    
    public override sealed int GetHashCode()
    {
      return this.GetHashCode(Microsoft.FSharp.Core.LanguagePrimitives.GenericEqualityComparer);
    }
    
    /// <summary>
    /// The path is compared with string.Equals, which is ordinal. comp affects only the password.
    /// </summary>
    public bool Equals(object obj, System.Collections.IEqualityComparer comp)
    {
      MasterConfiguration.EncryptionConfiguration _ = this;
      
      return _ == null ? obj == null : ((object)(_) == (object)(obj) ? true : (!(obj is MasterConfiguration.EncryptionConfiguration) ? false : string.Equals(_.certificateFilePath, ((MasterConfiguration.EncryptionConfiguration)obj).certificateFilePath) && (obj is MasterConfiguration.EncryptionConfiguration ? global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<Microsoft.FSharp.Core.FSharpOption<string>>(comp, _.optionalPassword, ((MasterConfiguration.EncryptionConfiguration)obj).optionalPassword) : false)));
    }
    
    public bool Equals(MasterConfiguration.EncryptionConfiguration obj)
    {
      MasterConfiguration.EncryptionConfiguration _ = this;
      
      // This is the typed path used by Equals(object) and IEquatable consumers. It is ordinal on
      // the path, then option equality on the password.
      return _ == null ? obj == null : ((object)(_) == (object)(obj) ? true : (obj == null ? false : (string.Equals(_.certificateFilePath, obj.certificateFilePath) ? global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Microsoft.FSharp.Core.FSharpOption<string>>(_.optionalPassword, obj.optionalPassword) : false)));
    }
    
    public override sealed bool Equals(object obj)
    {
      return this.Equals(obj as MasterConfiguration.EncryptionConfiguration);
    }
  }
}
