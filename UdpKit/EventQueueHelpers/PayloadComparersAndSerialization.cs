/*
 * Defines field-by-field ordering, hashing and equality for four call-signalling record types,
 * plus a byte format for nullable strings. Each compare method checks fields in a fixed sequence
 * and returns the first non-zero result, so the earlier fields dominate the order, as in a
 * dictionary sort. Strings are compared ordinally, enums by their integer values, and Guids and
 * byte arrays through the F# generic comparison, which the WithComparer variants feed with the
 * caller's IComparer. The string format is one tag byte, then for non-null values a 4-byte length
 * and the UTF-8 bytes; SerializationTags builds the tag arrays once in its static constructor and
 * Serialization hands them out.
 */
namespace EventQueueHelpers {
  /// <summary>
  /// Orders push-call cancel notifications by AppIdentifier, OsKind, TokenBytes, SessionGuid and
  /// then PeerGuid.
  /// </summary>
  internal static class PushCallCancelComparer {
    /// <summary>
    /// Gives a negative, zero or positive result; only the sign carries meaning, because the string
    /// step passes CompareOrdinal's raw difference through. The unit argument is not read.
    /// </summary>
    internal static int ComparePushCallCancel(global::UdpKit.PubSub.Messages.PushCallCancelNotification @this, global::UdpKit.PubSub.Messages.PushCallCancelNotification obj, global::Microsoft.FSharp.Core.Unit unitVar) {
      {
        int compareTo0000;
        // CompareOrdinal sorts null before any string and treats two nulls as equal, so null
        // identifiers need no separate check.
        compareTo0000 = string.CompareOrdinal(@this.AppIdentifier, obj.AppIdentifier);
        if (compareTo0000 < 0) return compareTo0000;
        else if (compareTo0000 > 0) return compareTo0000;
      }
      {
        int compareTo0001;
        global::UdpKit.DeviceToken.DeviceOS thisOs = @this.OsKind;
        global::UdpKit.DeviceToken.DeviceOS objOs = obj.OsKind;
        // The explicit three-way test yields exactly -1, 0 or 1 from the enum's integer values,
        // e.g. values 2 and 5 give -1.
        compareTo0001 =
          (((int)(thisOs) < (int)(objOs)) ? (-1) :
            (((int)(thisOs) > (int)(objOs)) ? 1 : 0));
        if (compareTo0001 < 0) return compareTo0001;
        else if (compareTo0001 > 0) return compareTo0001;
      }
      {
        // Byte arrays go through the F# generic comparison with its default comparer rather than
        // by reference.
        int compareTo0002 =
          global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.@GenericComparisonWithComparerIntrinsic<byte[]>(
            global::Microsoft.FSharp.Core.LanguagePrimitives.@GenericComparer, @this.TokenBytes, obj.TokenBytes);
        if (compareTo0002 < 0) return compareTo0002;
        else if (compareTo0002 > 0) return compareTo0002;
      }
      {
        int compareTo0003 =
          global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.@GenericComparisonWithComparerIntrinsic<
            System.Guid>(global::Microsoft.FSharp.Core.LanguagePrimitives.@GenericComparer, @this.SessionGuid, obj.SessionGuid);
        if (compareTo0003 < 0) return compareTo0003;
        else if (compareTo0003 > 0) return compareTo0003;
      }
      // The last field needs no early exit: its result, zero included, is the answer, so two
      // records with all five fields equal compare as 0.
      return
        global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.@GenericComparisonWithComparerIntrinsic<
          System.Guid>(global::Microsoft.FSharp.Core.LanguagePrimitives.@GenericComparer, @this.PeerGuid, obj.PeerGuid);
    }

    /// <summary>
    /// Same field sequence as ComparePushCallCancel, but comp is passed into the byte-array and
    /// Guid comparisons; the string and enum steps ignore it.
    /// </summary>
    internal static int ComparePushCallCancelWithComparer(System.Collections.IComparer comp,
        global::UdpKit.PubSub.Messages.PushCallCancelNotification @this,
        global::UdpKit.PubSub.Messages.PushCallCancelNotification objTemp, global::Microsoft.FSharp.Core.Unit unitVar) {
      int compareTo0000;
      // The identifier is still compared ordinally whatever comp is given.
      compareTo0000 = string.CompareOrdinal(@this.AppIdentifier, objTemp.AppIdentifier);
      if (compareTo0000 < 0) return compareTo0000;
      else if (compareTo0000 > 0) return compareTo0000;
      {
        int compareTo0001;
        global::UdpKit.DeviceToken.DeviceOS thisOs = @this.OsKind;
        global::UdpKit.DeviceToken.DeviceOS objOs = objTemp.OsKind;
        compareTo0001 =
          (((int)(thisOs) < (int)(objOs)) ? (-1) :
            (((int)(thisOs) > (int)(objOs)) ? 1 : 0));
        if (compareTo0001 < 0) return compareTo0001;
        else if (compareTo0001 > 0) return compareTo0001;
      }
      {
        // comp replaces the default generic comparer here and in the two Guid steps below.
        int compareTo0002 =
          global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.@GenericComparisonWithComparerIntrinsic<byte[]>(comp,
            @this.TokenBytes, objTemp.TokenBytes);
        if (compareTo0002 < 0) return compareTo0002;
        else if (compareTo0002 > 0) return compareTo0002;
      }
      {
        int compareTo0003 =
          global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.@GenericComparisonWithComparerIntrinsic<
            System.Guid>(comp, @this.SessionGuid, objTemp.SessionGuid);
        if (compareTo0003 < 0) return compareTo0003;
        else if (compareTo0003 > 0) return compareTo0003;
      }
      return
        global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.@GenericComparisonWithComparerIntrinsic<
          System.Guid>(comp, @this.PeerGuid, objTemp.PeerGuid);
    }

   }


  /// <summary>
  /// Ordering, hashing and equality for push call notifications, which carry peer ids, a protocol
  /// token, SDP text, device data, a caller name and a session id.
  /// </summary>
  internal static class PushCallNotificationComparer {
    /// <summary>
    /// Compares only the identity part: callerPeerId, peerId, protocolToken, peerSdp and then
    /// applicationVersion. The device-based comparers call it as their final tie-breaker.
    /// </summary>
    internal static int ComparePushCallNotificationByIds(
      global::UdpKit.PubSub.Messages.PushCallNotification @this,
      global::UdpKit.PubSub.Messages.PushCallNotification obj, global::Microsoft.FSharp.Core.Unit unitVar) {
      {
        int compareTo0000 =
          global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.@GenericComparisonWithComparerIntrinsic<
            System.Guid>(global::Microsoft.FSharp.Core.LanguagePrimitives.@GenericComparer, @this.callerPeerId, obj.callerPeerId);
        if (compareTo0000 < 0) return compareTo0000;
        else if (compareTo0000 > 0) return compareTo0000;
      }
      {
        int compareTo0001 =
          global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.@GenericComparisonWithComparerIntrinsic<
            System.Guid>(global::Microsoft.FSharp.Core.LanguagePrimitives.@GenericComparer, @this.peerId, obj.peerId);
        if (compareTo0001 < 0) return compareTo0001;
        else if (compareTo0001 > 0) return compareTo0001;
      }
      {
        int compareTo0002 =
          global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.@GenericComparisonWithComparerIntrinsic<byte[]>(
            global::Microsoft.FSharp.Core.LanguagePrimitives.@GenericComparer, @this.protocolToken, obj.protocolToken);
        if (compareTo0002 < 0) return compareTo0002;
        else if (compareTo0002 > 0) return compareTo0002;
      }
      {
        int compareTo0003;
        compareTo0003 = string.CompareOrdinal(@this.peerSdp, obj.peerSdp);
        if (compareTo0003 < 0) return compareTo0003;
        else if (compareTo0003 > 0) return compareTo0003;
      }
      {
        // Ordinal comparison of the version strings settles the order once every earlier field is
        // equal.
        return string.CompareOrdinal(@this.applicationVersion, obj.applicationVersion);
      }
    }

    /// <summary>
    /// Full ordering: deviceOs, deviceToken, callerName and callSessionId first, then the five
    /// identity fields of ComparePushCallNotificationByIds. Two notifications from different
    /// devices are ordered by device before any peer id is looked at.
    /// </summary>
    internal static int ComparePushCallNotificationByDevice(
      global::UdpKit.PubSub.Messages.PushCallNotification @this,
      global::UdpKit.PubSub.Messages.PushCallNotification obj, global::Microsoft.FSharp.Core.Unit unitVar) {
      {
        int compareTo0004;
        global::UdpKit.DeviceToken.DeviceOS thisOs = @this.deviceOs;
        global::UdpKit.DeviceToken.DeviceOS objOs = obj.deviceOs;
        compareTo0004 =
          (((int)(thisOs) < (int)(objOs)) ? (-1) :
            (((int)(thisOs) > (int)(objOs)) ? 1 : 0));
        if (compareTo0004 < 0) return compareTo0004;
        else if (compareTo0004 > 0) return compareTo0004;
      }
      {
        int compareTo0005 =
          global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.@GenericComparisonWithComparerIntrinsic<byte[]>(
            global::Microsoft.FSharp.Core.LanguagePrimitives.@GenericComparer, @this.deviceToken, obj.deviceToken);
        if (compareTo0005 < 0) return compareTo0005;
        else if (compareTo0005 > 0) return compareTo0005;
      }
      {
        int compareTo0006;
        compareTo0006 = string.CompareOrdinal(@this.callerName, obj.callerName);
        if (compareTo0006 < 0) return compareTo0006;
        else if (compareTo0006 > 0) return compareTo0006;
      }
      {
        int compareTo0007 =
          global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.@GenericComparisonWithComparerIntrinsic<
            System.Guid>(global::Microsoft.FSharp.Core.LanguagePrimitives.@GenericComparer, @this.callSessionId, obj.callSessionId);
        if (compareTo0007 < 0) return compareTo0007;
        else if (compareTo0007 > 0) return compareTo0007;
      }
      // The unit argument is not read, so null is passed for it.
      return PushCallNotificationComparer.ComparePushCallNotificationByIds(@this, obj, null);
    }

    /// <summary>
    /// Identity-field ordering like ComparePushCallNotificationByIds, with comp threaded into the
    /// Guid and byte-array comparisons.
    /// </summary>
    internal static int ComparePushCallNotificationByIdsWithComparer(System.Collections.IComparer comp,
        global::UdpKit.PubSub.Messages.PushCallNotification @this,
        global::UdpKit.PubSub.Messages.PushCallNotification objTemp, global::Microsoft.FSharp.Core.Unit unitVar) {
      {
        int compareTo0008 =
          global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.@GenericComparisonWithComparerIntrinsic<
            System.Guid>(comp, @this.callerPeerId, objTemp.callerPeerId);
        if (compareTo0008 < 0) return compareTo0008;
        else if (compareTo0008 > 0) return compareTo0008;
      }
      {
        int compareTo0009 =
          global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.@GenericComparisonWithComparerIntrinsic<
            System.Guid>(comp, @this.peerId, objTemp.peerId);
        if (compareTo0009 < 0) return compareTo0009;
        else if (compareTo0009 > 0) return compareTo0009;
      }
      {
        int compareTo0010 =
          global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.@GenericComparisonWithComparerIntrinsic<
            byte[]>(comp, @this.protocolToken, objTemp.protocolToken);
        if (compareTo0010 < 0) return compareTo0010;
        else if (compareTo0010 > 0) return compareTo0010;
      }
      {
        int compareTo0011;
        compareTo0011 = string.CompareOrdinal(@this.peerSdp, objTemp.peerSdp);
        if (compareTo0011 < 0) return compareTo0011;
        else if (compareTo0011 > 0) return compareTo0011;
      }
      return string.CompareOrdinal(@this.applicationVersion, objTemp.applicationVersion);
    }

    /// <summary>
    /// Device-first ordering like ComparePushCallNotificationByDevice, using comp for the Guid and
    /// byte-array fields and handing off to the comparer-taking identity method.
    /// </summary>
    internal static int ComparePushCallNotificationByDeviceWithComparer(System.Collections.IComparer comp,
        global::UdpKit.PubSub.Messages.PushCallNotification @this,
        global::UdpKit.PubSub.Messages.PushCallNotification objTemp, global::Microsoft.FSharp.Core.Unit unitVar) {
      {
        int compareTo0012;
        global::UdpKit.DeviceToken.DeviceOS thisOs = @this.deviceOs;
        global::UdpKit.DeviceToken.DeviceOS objOs = objTemp.deviceOs;
        compareTo0012 =
          (((int)(thisOs) < (int)(objOs)) ? (-1) :
            (((int)(thisOs) > (int)(objOs)) ? 1 : 0));
        if (compareTo0012 < 0) return compareTo0012;
        else if (compareTo0012 > 0) return compareTo0012;
      }
      {
        int compareTo0013 =
          global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.@GenericComparisonWithComparerIntrinsic<
            byte[]>(comp, @this.deviceToken, objTemp.deviceToken);
        if (compareTo0013 < 0) return compareTo0013;
        else if (compareTo0013 > 0) return compareTo0013;
      }
      {
        int compareTo0014 = string.CompareOrdinal(@this.callerName, objTemp.callerName);
        if (compareTo0014 < 0) return compareTo0014;
        else if (compareTo0014 > 0) return compareTo0014;
      }
      {
        int compareTo0015 =
          global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.@GenericComparisonWithComparerIntrinsic<
            System.Guid>(comp, @this.callSessionId, objTemp.callSessionId);
        if (compareTo0015 < 0) return compareTo0015;
        else if (compareTo0015 > 0) return compareTo0015;
      }
      // comp is passed on so the identity fields use the same comparer as the device fields did.
      return PushCallNotificationComparer.ComparePushCallNotificationByIdsWithComparer(comp, @this, objTemp, null);
    }

    /// <summary>
    /// Folds ten fields into one int: each step adds a fixed constant, the field's hash, and the
    /// previous hash shifted left by 6 plus shifted right by 2. The order of the steps matters;
    /// reordering them changes every hash value.
    /// </summary>
    internal static int HashPushCallNotification(System.Collections.IEqualityComparer comp,
        global::UdpKit.PubSub.Messages.PushCallNotification @this, global::Microsoft.FSharp.Core.Unit unitVar) {
      int hash = 0;
      // With hash still 0 the shift terms add nothing, so this first step is just the constant
      // plus the version's hash; a null string contributes 0.
      hash =
        (unchecked((int)0x9e3779b9) + ((@this.applicationVersion is null) ? 0 : @this.applicationVersion.GetHashCode())) + ((hash << 6) +
        (hash >> 2));
      // The shift terms mix in the earlier value, e.g. a previous hash of 4 adds (4 << 6) + (4 >>
      // 2) = 256 + 1 = 257. The right shift on int keeps the sign bit.
      hash =
        (unchecked((int)0x9e3779b9) + ((@this.peerSdp is null) ? 0 : @this.peerSdp.GetHashCode())) + ((hash << 6) +
        (hash >> 2));
      // Byte arrays and Guids are hashed through the F# generic hash with comp, not by reference.
      hash =
        (unchecked((int)0x9e3779b9) +
          global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.@GenericHashWithComparerIntrinsic<byte[]>(comp,
            @this.protocolToken)) + ((hash << 6) + (hash >> 2));
      hash =
        (unchecked((int)0x9e3779b9) +
          global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.@GenericHashWithComparerIntrinsic<System.Guid>(
            comp, @this.peerId)) + ((hash << 6) + (hash >> 2));
      hash =
        (unchecked((int)0x9e3779b9) +
          global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.@GenericHashWithComparerIntrinsic<System.Guid>(
            comp, @this.callerPeerId)) + ((hash << 6) + (hash >> 2));
      hash =
        (unchecked((int)0x9e3779b9) +
          global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.@GenericHashWithComparerIntrinsic<System.Guid>(
            comp, @this.callSessionId)) + ((hash << 6) + (hash >> 2));
      hash =
        (unchecked((int)0x9e3779b9) + ((@this.callerName is null) ? 0 : @this.callerName.GetHashCode())) + ((hash << 6) +
        (hash >> 2));
      hash =
        (unchecked((int)0x9e3779b9) +
          global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.@GenericHashWithComparerIntrinsic<byte[]>(comp,
            @this.deviceToken)) + ((hash << 6) + (hash >> 2));
      // The enum's integer value serves as its hash; an enum cannot be null, so no check is
      // needed.
      hash =
        (unchecked((int)0x9e3779b9) + ((int)(@this.deviceOs)) + ((hash << 6) + (hash >> 2)));
      // applicationId is folded in last, after deviceOs.
      hash =
       (unchecked((int)0x9e3779b9) + ((@this.applicationId is null) ? 0 : @this.applicationId.GetHashCode())) + ((hash << 6) +
       (hash >> 2));
      return hash;
    }

    /// <summary>
    /// Compares deviceOs, deviceToken, callerName, callSessionId, callerPeerId, peerId,
    /// protocolToken, peerSdp and applicationVersion in that order, using comp for the byte-array
    /// and Guid fields. It returns false at the first field that differs, so the cheap enum check
    /// runs before any array walk.
    /// </summary>
    internal static bool EqualPushCallNotificationsWithComparer(global::UdpKit.PubSub.Messages.PushCallNotification @this,
        global::UdpKit.PubSub.Messages.PushCallNotification that, System.Collections.IEqualityComparer comp,
        global::Microsoft.FSharp.Core.Unit unitVar) {
      if ((int)(@this.deviceOs) == (int)(that.deviceOs)) {
        if (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.@GenericEqualityWithComparerIntrinsic<
          byte[]>(comp, @this.deviceToken, that.deviceToken)) {
          // The static string.Equals is ordinal and accepts nulls: two null names are equal, and a
          // null never equals a non-null.
          if (string.Equals(@this.callerName, that.callerName)) {
            if (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.@GenericEqualityWithComparerIntrinsic<
              System.Guid>(comp, @this.callSessionId, that.callSessionId)) {
              if (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.
                  @GenericEqualityWithComparerIntrinsic<System.Guid>(comp, @this.callerPeerId, that.callerPeerId)) {
                if (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.
                    @GenericEqualityWithComparerIntrinsic<System.Guid>(comp, @this.peerId, that.peerId)) {
                  if (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.@GenericEqualityWithComparerIntrinsic<
                    byte[]>(comp, @this.protocolToken, that.protocolToken)) {
                    if (string.Equals(@this.peerSdp, that.peerSdp)) {
                      return string.Equals(@this.applicationVersion, that.applicationVersion);
                    } else return false;
                  } else return false;
                } else return false;
              } else return false;
            } else return false;
          } else return false;
        } else return false;
      } else return false;
    }

    /// <summary>
    /// Checks applicationId first, then the same nine fields in the same order as
    /// EqualPushCallNotificationsWithComparer, using F# equivalence-relation equality instead of a
    /// supplied comparer. The first mismatch returns false.
    /// </summary>
    internal static bool EqualPushCallNotifications(global::UdpKit.PubSub.Messages.PushCallNotification @this,
        global::UdpKit.PubSub.Messages.PushCallNotification obj, global::Microsoft.FSharp.Core.Unit unitVar) {
      if (string.Equals(@this.applicationId, obj.applicationId)) {
        if ((int)(@this.deviceOs) == (int)(obj.deviceOs)) {
          // F# generic equality on arrays compares them element by element, so two distinct arrays
          // with the same bytes count as equal.
          if (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.@GenericEqualityERIntrinsic<byte[]>(@this.deviceToken, obj.deviceToken)) {
            if (string.Equals(@this.callerName, obj.callerName)) {
              if (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.@GenericEqualityERIntrinsic<System.Guid>(@this.callSessionId, obj.callSessionId)) {
                if (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.@GenericEqualityERIntrinsic<System.Guid>(@this.callerPeerId, obj.callerPeerId)) {
                  if (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.@GenericEqualityERIntrinsic<System.Guid>(@this.peerId, obj.peerId)) {
                    if (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.@GenericEqualityERIntrinsic<byte[]>(@this.protocolToken, obj.protocolToken)) {
                      if (string.Equals(@this.peerSdp, obj.peerSdp)) {
                        return string.Equals(@this.applicationVersion, obj.applicationVersion);
                      } else return false;
                    } else return false;
                  } else return false;
                } else return false;
              } else return false;
            } else return false;
          } else return false;
        } else return false;
      } else return false;
    }
  }


  /// <summary>
  /// Orders ICE candidate sends by callSessionId, sendingPeerId, sdpMLineIndex, sdpMid and then the
  /// candidate text.
  /// </summary>
  internal static class IceCandidateSendComparer {
    /// <summary>
    /// Candidates from one session and one sending peer sort next to each other, ordered by line
    /// index; the unit argument is not read.
    /// </summary>
    internal static int CompareIceCandidateSend(global::UdpKit.PubSub.Messages.ICECandidateSend @this,
        global::UdpKit.PubSub.Messages.ICECandidateSend obj, global::Microsoft.FSharp.Core.Unit unitVar) {
      {
        int compareTo0000 =
          global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.@GenericComparisonWithComparerIntrinsic<
            System.Guid>(global::Microsoft.FSharp.Core.LanguagePrimitives.@GenericComparer, @this.callSessionId, obj.callSessionId);
        if (compareTo0000 < 0) return compareTo0000;
        else if (compareTo0000 > 0) return compareTo0000;
      }
      {
        int compareTo0001 =
          global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.@GenericComparisonWithComparerIntrinsic<System.Guid>(
            global::Microsoft.FSharp.Core.LanguagePrimitives.@GenericComparer, @this.sendingPeerId, obj.sendingPeerId);
        if (compareTo0001 < 0) return compareTo0001;
        else if (compareTo0001 > 0) return compareTo0001;
      }
      {
        int compareTo0002;
        int thisIndex = @this.sdpMLineIndex;
        int objIndex = obj.sdpMLineIndex;
        // The three-way test cannot overflow, unlike subtracting the indices; e.g. int.MinValue
        // against 1 still gives -1.
        compareTo0002 = (((thisIndex < objIndex) ? (-1) : ((thisIndex > objIndex) ? 1 : 0)));
        if (compareTo0002 < 0) return compareTo0002;
        else if (compareTo0002 > 0) return compareTo0002;
      }
      {
        int compareTo0003;
        // Ordinal comparison puts a null sdpMid before any non-null value.
        compareTo0003 = string.CompareOrdinal(@this.sdpMid, obj.sdpMid);
        if (compareTo0003 < 0) return compareTo0003;
        else if (compareTo0003 > 0) return compareTo0003;
      }
      {
        // The candidate string decides only when every earlier field is equal.
        return string.CompareOrdinal(@this.iceCandidate, obj.iceCandidate);
      }
    }

    /// <summary>
    /// Same field sequence as CompareIceCandidateSend, with comp used for the two Guid comparisons;
    /// the index and string steps do not use it.
    /// </summary>
    internal static int CompareIceCandidateSendWithComparer(System.Collections.IComparer comp,
        global::UdpKit.PubSub.Messages.ICECandidateSend @this, global::UdpKit.PubSub.Messages.ICECandidateSend objTemp,
        global::Microsoft.FSharp.Core.Unit unitVar) {
      {
        int compareTo0004 =
          global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.@GenericComparisonWithComparerIntrinsic<
            System.Guid>(comp, @this.callSessionId, objTemp.callSessionId);
        if (compareTo0004 < 0) return compareTo0004;
        else if (compareTo0004 > 0) return compareTo0004;
      }
      {
        int compareTo0005 =
          global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.@GenericComparisonWithComparerIntrinsic<
            System.Guid>(comp, @this.sendingPeerId, objTemp.sendingPeerId);
        if (compareTo0005 < 0) return compareTo0005;
        else if (compareTo0005 > 0) return compareTo0005;
      }
      {
        int compareTo0006;
        int thisIndex = @this.sdpMLineIndex;
        int objIndex = objTemp.sdpMLineIndex;
        compareTo0006 = (((thisIndex < objIndex) ? (-1) : ((thisIndex > objIndex) ? 1 : 0)));
        if (compareTo0006 < 0) return compareTo0006;
        else if (compareTo0006 > 0) return compareTo0006;
      }
      {
        int compareTo0007;
        compareTo0007 = string.CompareOrdinal(@this.sdpMid, objTemp.sdpMid);
        if (compareTo0007 < 0) return compareTo0007;
        else if (compareTo0007 > 0) return compareTo0007;
      }
      return string.CompareOrdinal(@this.iceCandidate, objTemp.iceCandidate);
    }
  }


  /// <summary>
  /// Orders caller connection initiations by callSessionId, callerPeerId, peerSdp, protocolToken
  /// and then applicationVersion.
  /// </summary>
  internal static class CallerConnectionInitiationComparer {
    /// <summary>
    /// Uses the default F# generic comparer for the Guids and the token; the strings are compared
    /// ordinally, and the unit argument is not read.
    /// </summary>
    internal static int CompareCallerConnectionInitiation(global::UdpKit.PubSub.Messages.CallerConnectionInitiation @this,
        global::UdpKit.PubSub.Messages.CallerConnectionInitiation obj, global::Microsoft.FSharp.Core.Unit unitVar) {
      {
        int compareTo0000 =
          global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.@GenericComparisonWithComparerIntrinsic<
            System.Guid>(global::Microsoft.FSharp.Core.LanguagePrimitives.@GenericComparer, @this.callSessionId, obj.callSessionId);
        if (compareTo0000 < 0) return compareTo0000;
        else if (compareTo0000 > 0) return compareTo0000;
      }
      {
        int compareTo0001 =
          global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.@GenericComparisonWithComparerIntrinsic<
            System.Guid>(global::Microsoft.FSharp.Core.LanguagePrimitives.@GenericComparer, @this.callerPeerId, obj.callerPeerId);
        if (compareTo0001 < 0) return compareTo0001;
        else if (compareTo0001 > 0) return compareTo0001;
      }
      {
        int compareTo0002;
        compareTo0002 = string.CompareOrdinal(@this.peerSdp, obj.peerSdp);
        if (compareTo0002 < 0) return compareTo0002;
        else if (compareTo0002 > 0) return compareTo0002;
      }
      {
        int compareTo0003 =
          global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.@GenericComparisonWithComparerIntrinsic<
            byte[]>(global::Microsoft.FSharp.Core.LanguagePrimitives.@GenericComparer, @this.protocolToken, obj.protocolToken);
        if (compareTo0003 < 0) return compareTo0003;
        else if (compareTo0003 > 0) return compareTo0003;
      }
      {
        return string.CompareOrdinal(@this.applicationVersion, obj.applicationVersion);
      }
    }

    /// <summary>
    /// Same order as CompareCallerConnectionInitiation, with comp passed into the Guid and
    /// byte-array steps.
    /// </summary>
    internal static int CompareCallerConnectionInitiationWithComparer(System.Collections.IComparer comp,
        global::UdpKit.PubSub.Messages.CallerConnectionInitiation @this,
        global::UdpKit.PubSub.Messages.CallerConnectionInitiation objTemp, global::Microsoft.FSharp.Core.Unit unitVar) {
      {
        int compareTo0004 =
          global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.@GenericComparisonWithComparerIntrinsic<
            System.Guid>(comp, @this.callSessionId, objTemp.callSessionId);
        if (compareTo0004 < 0) return compareTo0004;
        else if (compareTo0004 > 0) return compareTo0004;
      }
      {
        int compareTo0005 =
          global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.@GenericComparisonWithComparerIntrinsic<
            System.Guid>(comp, @this.callerPeerId, objTemp.callerPeerId);
        if (compareTo0005 < 0) return compareTo0005;
        else if (compareTo0005 > 0) return compareTo0005;
      }
      {
        int compareTo0006;
        compareTo0006 = string.CompareOrdinal(@this.peerSdp, objTemp.peerSdp);
        if (compareTo0006 < 0) return compareTo0006;
        else if (compareTo0006 > 0) return compareTo0006;
      }
      {
        int compareTo0007 =
          global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.@GenericComparisonWithComparerIntrinsic<
            byte[]>(comp, @this.protocolToken, objTemp.protocolToken);
        if (compareTo0007 < 0) return compareTo0007;
        else if (compareTo0007 > 0) return compareTo0007;
      }
      return string.CompareOrdinal(@this.applicationVersion, objTemp.applicationVersion);
    }

   }

}


namespace UdpKit.PubSub.Messages {
   /// <summary>
   /// Nullable-string wire format: a single tag byte for null, or a tag byte, a 4-byte length and
   /// the UTF-8 text for a value.
   /// </summary>
   [global::Microsoft.FSharp.Core.CompilationMapping(
    global::Microsoft.FSharp.Core.SourceConstructFlags.Module)]
  public static class Serialization {
    /// <summary>
    /// Tag byte that marks a null value; deserializeNullableTag accepts only this and NonNullTag.
    /// </summary>
    [global::Microsoft.FSharp.Core.Literal]
    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    public const byte NullTag = 0;

    /// <summary>
    /// Tag byte that marks a present value, followed by its length and bytes.
    /// </summary>
    [global::Microsoft.FSharp.Core.Literal]
    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    public const byte NonNullTag = 1;

    /// <summary>
    /// The one-byte null tag array prepared by SerializationTags; each call returns the same array
    /// instance.
    /// </summary>
    [global::Microsoft.FSharp.Core.CompilationMapping(
      global::Microsoft.FSharp.Core.SourceConstructFlags.Value)]
    internal static byte[] serializeNullTag {
      get { return global::EventQueueHelpers.SerializationTags.SerializedNullTag; }
    }

    /// <summary>
    /// Source array from which SerializationTags copies serializeNullTag.
    /// </summary>
    [global::Microsoft.FSharp.Core.CompilationMapping(
      global::Microsoft.FSharp.Core.SourceConstructFlags.Value)]
    internal static byte[] NullTagBytes {
      get { return global::EventQueueHelpers.SerializationTags.NullTagValue; }
    }

    [global::Microsoft.FSharp.Core.CompilationMapping(
      global::Microsoft.FSharp.Core.SourceConstructFlags.Value)]
    internal static byte[] serializeNonNullTag {
      get { return global::EventQueueHelpers.SerializationTags.SerializedNonNullTag; }
    }

    [global::Microsoft.FSharp.Core.CompilationMapping(
      global::Microsoft.FSharp.Core.SourceConstructFlags.Value)]
    internal static byte[] NonNullTagBytes {
      get { return global::EventQueueHelpers.SerializationTags.NonNullTagValue; }
    }

    /// <summary>
    /// Reads the tag at bytes[0] and returns whether the value is null plus the byte count
    /// consumed, which is always 1 when it returns. Examples: {0,...} gives (true, 1), {1,...}
    /// gives (false, 1).
    /// </summary>
    internal static global::System.Tuple<bool, int> deserializeNullableTag(byte[] bytes) {
      // An empty array fails here with an index exception before any tag check.
      byte tagByte = (bytes[0]);
      int tag;
      switch (tagByte) {
        case NullTag:
          // The local tag is inverted relative to the byte: 1 means null, so tag != 0 below yields
          // true for a null value.
          tag = 1;
          break;
        case NonNullTag:
          tag = 0;
          break;
        default:
          // Any byte other than 0 or 1 is rejected, e.g. 7 gives "Null tag byte had unexpected
          // value (7)".
          throw new global::System.ArgumentException(
            global::Microsoft.FSharp.Core.PrintfModule.PrintFormatToStringThen<global::Microsoft.FSharp.Core.FSharpFunc<byte, string>>(
              new global::Microsoft.FSharp.Core.PrintfFormat<global::Microsoft.FSharp.Core.FSharpFunc<byte, string>, global::Microsoft.FSharp.Core.Unit, string, string, byte>(
                "Null tag byte had unexpected value (%d)")).Invoke(tagByte));
      }
      // Item1 is the null flag and Item2 the offset where the length field starts.
      return new global::System.Tuple<bool, int>(tag != 0, 1);
    }

    /// <summary>
    /// The null tag alone for null; else the non-null tag, the UTF-8 byte count (int32) and the bytes.
    /// </summary>
    public static byte[] SerializeNullableString(string value) {
      // Null serializes to the shared one-byte tag array, so callers must treat the result as
      // read-only.
      if (value == null) {
        return serializeNullTag;
      }
      // The length written is the UTF-8 byte count, not the character count: "hé" is 2 characters
      // but 3 bytes.
      byte[] text = global::System.Text.Encoding.UTF8.GetBytes(value);
      // BitConverter writes the length in the machine's byte order, little-endian on common
      // platforms. For "hé" the result is 01, 03 00 00 00, 68 C3 A9, 8 bytes in all; an empty
      // string gives 01 00 00 00 00, which stays distinct from null's single 00.
      return global::System.Linq.Enumerable.ToArray(global::System.Linq.Enumerable.Concat(global::System.Linq.Enumerable.Concat(serializeNonNullTag, global::System.BitConverter.GetBytes(text.Length)), text));
    }

    /// <summary>
    /// Reads the form SerializeNullableString writes from the start of bytes; gives the string and
    /// the number of bytes it took.
    /// </summary>
    public static global::System.Tuple<string, int> DeserializeNullableString(byte[] bytes) {
      // Bytes after the encoded value are ignored; to read further fields a caller must skip Item2
      // bytes.
      global::System.Tuple<bool, int> tag = deserializeNullableTag(bytes);
      if (tag.Item1) {
        // A null value uses only the tag byte, so 1 is reported as consumed.
        return new global::System.Tuple<string, int>(null, tag.Item2);
      }
      // The length is read from offset 1, right after the tag, in the same machine byte order used
      // by SerializeNullableString.
      int length = global::System.BitConverter.ToInt32(bytes, tag.Item2);
      // The text starts after the tag and the 4 length bytes. A negative length, or one that goes
      // past the end of the array, makes the decode call throw.
      string text = global::System.Text.Encoding.UTF8.GetString(bytes, tag.Item2 + 4, length);
      // Consumed = 1 + 4 + length, e.g. 8 for the "hé" example.
      return new global::System.Tuple<string, int>(text, tag.Item2 + 4 + length);
    }
  }
}


namespace EventQueueHelpers {
  /// <summary>
  /// Builds the tag arrays once, when the class is first used, for Serialization's properties to
  /// return.
  /// </summary>
  internal static class SerializationTags {
    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal static readonly byte[] SerializedNullTag;

    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal static readonly byte[] NullTagValue;

    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal static readonly byte[] SerializedNonNullTag;

    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal static readonly byte[] NonNullTagValue;

    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal static int InitFlag = 0;

    static SerializationTags() {
      // Each value array must be set before its copy line, because the copy reads it back through
      // Serialization's property; swapping the lines would hand ToArray a null sequence.
      SerializationTags.NullTagValue = (new byte[] {global::UdpKit.PubSub.Messages.Serialization.NullTag});
      // ToArray produces a separate array, so the serialized tag and the value tag are different
      // objects with equal contents.
      SerializationTags.SerializedNullTag = global::Microsoft.FSharp.Collections.SeqModule.ToArray<byte>(global::UdpKit.PubSub.Messages.Serialization.NullTagBytes);
      SerializationTags.NonNullTagValue = (new byte[] {global::UdpKit.PubSub.Messages.Serialization.NonNullTag});
      // Same two-step build for the non-null tag: value array first, then its copy.
      SerializationTags.SerializedNonNullTag = global::Microsoft.FSharp.Collections.SeqModule.ToArray<byte>(global::UdpKit.PubSub.Messages.Serialization.NonNullTagBytes);
    }
  }
}
