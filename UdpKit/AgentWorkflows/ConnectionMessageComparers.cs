/*
 * Orders two connection message types field by field, returning the first nonzero result so that
 * earlier fields dominate later ones. Each message type has two entry points with the same field
 * order. One always uses the F# GenericComparer, and the other routes the Guid, int and byte-array
 * comparisons through a caller-supplied IComparer. String fields are compared ordinally in both
 * entry points, so the supplied comparer never affects them. The trailing Unit argument carries no
 * data.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Reflection;
using Microsoft.FSharp.Linq;

namespace AgentWorkflows
{
  /// <summary>
  /// Field order is SessionGuid, PeerGuid, SdpText, TokenBytes, VersionText. For example, two
  /// messages with equal SessionGuid but different PeerGuid are ordered purely by PeerGuid, and the
  /// remaining fields are never read.
  /// </summary>
  static class CallerConnectionInitiationComparer
  {    
    internal static int CompareWithDefaultComparer(UdpKit.Master.Messages.CallerConnectionInitiation @this, UdpKit.Master.Messages.CallerConnectionInitiation obj, Unit unitVar)
    {
      // Guids go through F# generic comparison. A negative or positive result ends the method at
      // once.
      int sessionOrder = global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<System.Guid>(global::Microsoft.FSharp.Core.LanguagePrimitives.GenericComparer, @this.SessionGuid, obj.SessionGuid);
      // The sign-carrying value is returned unchanged rather than normalised to -1 or 1, so
      // callers should test only its sign.
      if (sessionOrder < 0)
        return sessionOrder;
      if (sessionOrder > 0)
        return sessionOrder;
      
      int peerOrder = global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<System.Guid>(global::Microsoft.FSharp.Core.LanguagePrimitives.GenericComparer, @this.PeerGuid, obj.PeerGuid);
      if (peerOrder < 0)
        return peerOrder;
      if (peerOrder > 0)
        return peerOrder;
      
      // CompareOrdinal compares UTF-16 code units without culture rules. A null string sorts
      // before any non-null string, and two nulls compare equal.
      int sdpOrder = string.CompareOrdinal(@this.SdpText, obj.SdpText);
      if (sdpOrder < 0)
        return sdpOrder;
      if (sdpOrder > 0)
        return sdpOrder;
      
      // Byte arrays are compared structurally by their contents, not by reference, under F#
      // generic comparison.
      int tokenOrder = global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<byte[]>(global::Microsoft.FSharp.Core.LanguagePrimitives.GenericComparer, @this.TokenBytes, obj.TokenBytes);
      if (tokenOrder < 0)
        return tokenOrder;
      if (tokenOrder > 0)
        return tokenOrder;
      
      // The last field's result is returned directly, so 0 comes back only when all five fields
      // are equal.
      return string.CompareOrdinal(@this.VersionText, obj.VersionText);
    }
    
    /// <summary>
    /// This variant has the same field order as CompareWithDefaultComparer, but the Guid and token
    /// comparisons use comp. SdpText and VersionText remain ordinal whatever comp does.
    /// </summary>
    internal static int CompareWithComparer(System.Collections.IComparer comp, UdpKit.Master.Messages.CallerConnectionInitiation @this, UdpKit.Master.Messages.CallerConnectionInitiation objTemp, Unit unitVar)
    {
      int sessionOrder = global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<System.Guid>(comp, @this.SessionGuid, objTemp.SessionGuid);
      if (sessionOrder < 0)
        return sessionOrder;
      if (sessionOrder > 0)
        return sessionOrder;
      
      int peerOrder = global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<System.Guid>(comp, @this.PeerGuid, objTemp.PeerGuid);
      if (peerOrder < 0)
        return peerOrder;
      if (peerOrder > 0)
        return peerOrder;
      
      int sdpOrder = string.CompareOrdinal(@this.SdpText, objTemp.SdpText);
      if (sdpOrder < 0)
        return sdpOrder;
      if (sdpOrder > 0)
        return sdpOrder;
      
      // The token bytes go through comp here, unlike the default variant.
      int tokenOrder = global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<byte[]>(comp, @this.TokenBytes, objTemp.TokenBytes);
      if (tokenOrder < 0)
        return tokenOrder;
      if (tokenOrder > 0)
        return tokenOrder;
      
      return string.CompareOrdinal(@this.VersionText, objTemp.VersionText);
    }
  }
  
  /// <summary>
  /// Field order is sessionIdValue, sendingPeerValue, mLineIndexValue, sdpMidValue, candidateText.
  /// Both methods read these fields directly rather than through properties.
  /// </summary>
  static class ICECandidateReceivedComparer
  {    
    internal static int CompareWithDefaultComparer(UdpKit.Master.Messages.ICECandidateReceived @this, UdpKit.Master.Messages.ICECandidateReceived obj, Unit unitVar)
    {
      int sessionOrder = global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<System.Guid>(global::Microsoft.FSharp.Core.LanguagePrimitives.GenericComparer, @this.sessionIdValue, obj.sessionIdValue);
      if (sessionOrder < 0)
        return sessionOrder;
      if (sessionOrder > 0)
        return sessionOrder;
      
      int senderOrder = global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<System.Guid>(global::Microsoft.FSharp.Core.LanguagePrimitives.GenericComparer, @this.sendingPeerValue, obj.sendingPeerValue);
      if (senderOrder < 0)
        return senderOrder;
      if (senderOrder > 0)
        return senderOrder;
      
      // Ints compare numerically. With equal session and sender, a candidate at index 0 sorts
      // before one at index 1.
      int lineIndexOrder = global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<int>(global::Microsoft.FSharp.Core.LanguagePrimitives.GenericComparer, @this.mLineIndexValue, obj.mLineIndexValue);
      if (lineIndexOrder < 0)
        return lineIndexOrder;
      if (lineIndexOrder > 0)
        return lineIndexOrder;
      
      // The mid string is compared ordinally, so case differs: "A" (65) sorts before "a" (97).
      int midOrder = string.CompareOrdinal(@this.sdpMidValue, obj.sdpMidValue);
      if (midOrder < 0)
        return midOrder;
      if (midOrder > 0)
        return midOrder;
      
      // Candidate text decides only when every earlier field ties; 0 here means all five fields
      // are equal.
      return string.CompareOrdinal(@this.candidateText, obj.candidateText);
    }
    
    /// <summary>
    /// Same order as the default variant, with the session, sender and index comparisons routed
    /// through comp. The two strings stay ordinal.
    /// </summary>
    internal static int CompareWithComparer(System.Collections.IComparer comp, UdpKit.Master.Messages.ICECandidateReceived @this, UdpKit.Master.Messages.ICECandidateReceived objTemp, Unit unitVar)
    {
      int sessionOrder = global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<System.Guid>(comp, @this.sessionIdValue, objTemp.sessionIdValue);
      if (sessionOrder < 0)
        return sessionOrder;
      if (sessionOrder > 0)
        return sessionOrder;
      
      int senderOrder = global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<System.Guid>(comp, @this.sendingPeerValue, objTemp.sendingPeerValue);
      if (senderOrder < 0)
        return senderOrder;
      if (senderOrder > 0)
        return senderOrder;
      
      // The index comparison uses comp, so a custom comparer can reorder indices.
      int lineIndexOrder = global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<int>(comp, @this.mLineIndexValue, objTemp.mLineIndexValue);
      if (lineIndexOrder < 0)
        return lineIndexOrder;
      if (lineIndexOrder > 0)
        return lineIndexOrder;
      
      int midOrder = string.CompareOrdinal(@this.sdpMidValue, objTemp.sdpMidValue);
      if (midOrder < 0)
        return midOrder;
      if (midOrder > 0)
        return midOrder;
      
      return string.CompareOrdinal(@this.candidateText, objTemp.candidateText);
    }
  }
}
