/*
 * Supplies structural comparison, hashing and equality for the EventQueueMessage union, plus
 * function objects that turn byte payloads into each union case. Each comparison and equality
 * member switches on the first argument's Tag, casts both arguments to that case and hands off to
 * the case item's own CompareTo, Equals or GetHashCode, so both values must already share a case.
 * The hash adds a per-case seed to the item's hash so that different cases spread apart. The
 * decoders are FSharpFunc subclasses: most call a message type's Deserialize, while others build
 * the message from UTF-8 text, a 16-byte Guid or one boolean byte. WrappedDecoder forwards to
 * whatever decoder it holds.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Text;
using Microsoft.FSharp.Core;
using UdpKit.PubSub;
using Messages = UdpKit.PubSub.Messages;

namespace EventQueueHelpers
{
    /// <summary>
    /// Static holder for the union's per-case logic. Every method takes a trailing Unit argument
    /// that none of them reads, so callers can pass any Unit value.
    /// </summary>
    internal static class EventQueueComparers
    {
        internal static int CompareStructural(EventQueueMessage @this, EventQueueMessage obj, Unit unitVar)
        {
            // Uses F#'s generic comparer so nested items compare structurally, the same as
            // CompareStructuralWith called with that comparer.
            IComparer comparer = LanguagePrimitives.GenericComparer;
            // The branch is chosen by @this alone, and obj is cast to the same case without a
            // check, so callers must compare Tags before calling this.
            switch (@this.Tag)
            {
                case EventQueueMessage.Tags.HostDisconnect:
                    // Example: two HostDisconnect values give exactly what
                    // HostDisconnect.item.CompareTo returns for the pair, with nested fields
                    // compared by the generic comparer.
                    return ((EventQueueMessage.HostDisconnect)@this).item.CompareTo(((EventQueueMessage.HostDisconnect)obj).item, comparer);
                case EventQueueMessage.Tags.CallerConnectionInitiation:
                    return ((EventQueueMessage.CallerConnectionInitiation)@this).item.CompareTo(((EventQueueMessage.CallerConnectionInitiation)obj).item, comparer);
                case EventQueueMessage.Tags.CalleeConnectionAccept:
                    return ((EventQueueMessage.CalleeConnectionAccept)@this).item.CompareTo(((EventQueueMessage.CalleeConnectionAccept)obj).item, comparer);
                case EventQueueMessage.Tags.ICECandidateSend:
                    return ((EventQueueMessage.ICECandidateSend)@this).item.CompareTo(((EventQueueMessage.ICECandidateSend)obj).item, comparer);
                case EventQueueMessage.Tags.RelayClientError:
                    return ((EventQueueMessage.RelayClientError)@this).item.CompareTo(((EventQueueMessage.RelayClientError)obj).item, comparer);
                case EventQueueMessage.Tags.EndSession:
                    return ((EventQueueMessage.EndSession)@this).item.CompareTo(((EventQueueMessage.EndSession)obj).item, comparer);
                case EventQueueMessage.Tags.PushCallNotification:
                    return ((EventQueueMessage.PushCallNotification)@this).item.CompareTo(((EventQueueMessage.PushCallNotification)obj).item, comparer);
                case EventQueueMessage.Tags.PushCallCancelNotification:
                    return ((EventQueueMessage.PushCallCancelNotification)@this).item.CompareTo(((EventQueueMessage.PushCallCancelNotification)obj).item, comparer);
                case EventQueueMessage.Tags.PushServiceHealthCheck:
                    return ((EventQueueMessage.PushServiceHealthCheck)@this).item.CompareTo(((EventQueueMessage.PushServiceHealthCheck)obj).item, comparer);
                case EventQueueMessage.Tags.PushServiceHealthCheckResult:
                    return ((EventQueueMessage.PushServiceHealthCheckResult)@this).item.CompareTo(((EventQueueMessage.PushServiceHealthCheckResult)obj).item, comparer);
                default:
                    // Tag 0 (HostUpdated) lands here, and so would any tag above 10, which then
                    // fails the cast.
                    return ((EventQueueMessage.HostUpdated)@this).item.CompareTo(((EventQueueMessage.HostUpdated)obj).item, comparer);
            }
        }

        /// <summary>
        /// Same dispatch as CompareStructural, but the caller's comparer is passed down to each
        /// item. That lets a caller choose how nested values such as strings or floats are ordered.
        /// The same-case precondition and the cast failure for mismatched or out-of-range tags
        /// apply here too.
        /// </summary>
        internal static int CompareStructuralWith(IComparer comp, EventQueueMessage @this, EventQueueMessage objTemp, Unit unitVar)
        {
            // Only @this picks the branch, and objTemp is cast to that case without a check of its
            // own Tag.
            switch (@this.Tag)
            {
                case EventQueueMessage.Tags.HostDisconnect:
                    return ((EventQueueMessage.HostDisconnect)@this).item.CompareTo(((EventQueueMessage.HostDisconnect)objTemp).item, comp);
                case EventQueueMessage.Tags.CallerConnectionInitiation:
                    return ((EventQueueMessage.CallerConnectionInitiation)@this).item.CompareTo(((EventQueueMessage.CallerConnectionInitiation)objTemp).item, comp);
                case EventQueueMessage.Tags.CalleeConnectionAccept:
                    return ((EventQueueMessage.CalleeConnectionAccept)@this).item.CompareTo(((EventQueueMessage.CalleeConnectionAccept)objTemp).item, comp);
                case EventQueueMessage.Tags.ICECandidateSend:
                    return ((EventQueueMessage.ICECandidateSend)@this).item.CompareTo(((EventQueueMessage.ICECandidateSend)objTemp).item, comp);
                case EventQueueMessage.Tags.RelayClientError:
                    return ((EventQueueMessage.RelayClientError)@this).item.CompareTo(((EventQueueMessage.RelayClientError)objTemp).item, comp);
                case EventQueueMessage.Tags.EndSession:
                    return ((EventQueueMessage.EndSession)@this).item.CompareTo(((EventQueueMessage.EndSession)objTemp).item, comp);
                case EventQueueMessage.Tags.PushCallNotification:
                    return ((EventQueueMessage.PushCallNotification)@this).item.CompareTo(((EventQueueMessage.PushCallNotification)objTemp).item, comp);
                case EventQueueMessage.Tags.PushCallCancelNotification:
                    return ((EventQueueMessage.PushCallCancelNotification)@this).item.CompareTo(((EventQueueMessage.PushCallCancelNotification)objTemp).item, comp);
                case EventQueueMessage.Tags.PushServiceHealthCheck:
                    return ((EventQueueMessage.PushServiceHealthCheck)@this).item.CompareTo(((EventQueueMessage.PushServiceHealthCheck)objTemp).item, comp);
                case EventQueueMessage.Tags.PushServiceHealthCheckResult:
                    return ((EventQueueMessage.PushServiceHealthCheckResult)@this).item.CompareTo(((EventQueueMessage.PushServiceHealthCheckResult)objTemp).item, comp);
                default:
                    // HostUpdated is handled by default, so a tag with no matching case reaches
                    // this line and fails the cast instead of returning a result.
                    return ((EventQueueMessage.HostUpdated)@this).item.CompareTo(((EventQueueMessage.HostUpdated)objTemp).item, comp);
            }
        }

        /// <summary>
        /// Mixes the case into the hash so equal-looking items under different cases rarely
        /// collide. The seed always equals the Tag, with HostUpdated as 0.
        /// </summary>
        internal static int HashStructural(IEqualityComparer comp, EventQueueMessage @this, Unit unitVar)
        {
            // Holds the case item's hash, which is computed with the caller's comparer so that it
            // agrees with EqualsStructuralWith under the same comparer.
            int itemHash;
            // Per-case constant mixed into the final value. Each branch assigns both locals, which
            // keeps them definitely assigned at the return.
            int seed;
            // The seed comes from the branch taken, not from reading Tag numerically, so
            // reordering the cases here does not change any hash.
            switch (@this.Tag)
            {
                case EventQueueMessage.Tags.HostDisconnect:
                    // Example: a HostDisconnect item hashing to 100 gives -1640531527 + 100 + (1
                    // << 6) + (1 >> 2) = -1640531527 + 164 = -1640531363.
                    seed = 1;
                    itemHash = ((EventQueueMessage.HostDisconnect)@this).item.GetHashCode(comp);
                    break;
                case EventQueueMessage.Tags.CallerConnectionInitiation:
                    seed = 2;
                    itemHash = ((EventQueueMessage.CallerConnectionInitiation)@this).item.GetHashCode(comp);
                    break;
                case EventQueueMessage.Tags.CalleeConnectionAccept:
                    seed = 3;
                    itemHash = ((EventQueueMessage.CalleeConnectionAccept)@this).item.GetHashCode(comp);
                    break;
                case EventQueueMessage.Tags.ICECandidateSend:
                    seed = 4;
                    itemHash = ((EventQueueMessage.ICECandidateSend)@this).item.GetHashCode(comp);
                    break;
                case EventQueueMessage.Tags.RelayClientError:
                    seed = 5;
                    itemHash = ((EventQueueMessage.RelayClientError)@this).item.GetHashCode(comp);
                    break;
                case EventQueueMessage.Tags.EndSession:
                    seed = 6;
                    itemHash = ((EventQueueMessage.EndSession)@this).item.GetHashCode(comp);
                    break;
                case EventQueueMessage.Tags.PushCallNotification:
                    seed = 7;
                    itemHash = ((EventQueueMessage.PushCallNotification)@this).item.GetHashCode(comp);
                    break;
                case EventQueueMessage.Tags.PushCallCancelNotification:
                    seed = 8;
                    itemHash = ((EventQueueMessage.PushCallCancelNotification)@this).item.GetHashCode(comp);
                    break;
                case EventQueueMessage.Tags.PushServiceHealthCheck:
                    seed = 9;
                    itemHash = ((EventQueueMessage.PushServiceHealthCheck)@this).item.GetHashCode(comp);
                    break;
                case EventQueueMessage.Tags.PushServiceHealthCheckResult:
                    // Seed 10 adds (10 << 6) + (10 >> 2) = 640 + 2 = 642 to the item hash.
                    seed = 10;
                    itemHash = ((EventQueueMessage.PushServiceHealthCheckResult)@this).item.GetHashCode(comp);
                    break;
                default:
                    // A value with no matching case reaches here but fails the cast before any
                    // hash is formed.
                    seed = 0;
                    itemHash = ((EventQueueMessage.HostUpdated)@this).item.GetHashCode(comp);
                    break;
            }
            // Arithmetic wraps on overflow in the default unchecked context. Example with seed 3:
            // (3 << 6) + (3 >> 2) = 192 + 0 = 192, so the result is -1640531527 + itemHash + 192.
            // For seed 0 the result is -1640531527 + itemHash.
            return -1640531527 + (itemHash + ((seed << 6) + (seed >> 2)));
        }

        /// <summary>
        /// Returns the result of the item's comparer-aware Equals. If the two values are of
        /// different cases, the cast throws InvalidCastException instead of returning false, so
        /// callers must check Tags first. A null that passes the cast and then throws
        /// NullReferenceException when its item is read.
        /// </summary>
        internal static bool EqualsStructuralWith(EventQueueMessage @this, EventQueueMessage that, IEqualityComparer comp, Unit unitVar)
        {
            // Only @this decides the branch, so the result depends on argument order only through
            // that cast.
            switch (@this.Tag)
            {
                case EventQueueMessage.Tags.HostDisconnect:
                    // Example: two HostDisconnect values are equal exactly when their items are
                    // equal under comp.
                    return ((EventQueueMessage.HostDisconnect)@this).item.Equals(((EventQueueMessage.HostDisconnect)that).item, comp);
                case EventQueueMessage.Tags.CallerConnectionInitiation:
                    return ((EventQueueMessage.CallerConnectionInitiation)@this).item.Equals(((EventQueueMessage.CallerConnectionInitiation)that).item, comp);
                case EventQueueMessage.Tags.CalleeConnectionAccept:
                    return ((EventQueueMessage.CalleeConnectionAccept)@this).item.Equals(((EventQueueMessage.CalleeConnectionAccept)that).item, comp);
                case EventQueueMessage.Tags.ICECandidateSend:
                    return ((EventQueueMessage.ICECandidateSend)@this).item.Equals(((EventQueueMessage.ICECandidateSend)that).item, comp);
                case EventQueueMessage.Tags.RelayClientError:
                    return ((EventQueueMessage.RelayClientError)@this).item.Equals(((EventQueueMessage.RelayClientError)that).item, comp);
                case EventQueueMessage.Tags.EndSession:
                    return ((EventQueueMessage.EndSession)@this).item.Equals(((EventQueueMessage.EndSession)that).item, comp);
                case EventQueueMessage.Tags.PushCallNotification:
                    return ((EventQueueMessage.PushCallNotification)@this).item.Equals(((EventQueueMessage.PushCallNotification)that).item, comp);
                case EventQueueMessage.Tags.PushCallCancelNotification:
                    return ((EventQueueMessage.PushCallCancelNotification)@this).item.Equals(((EventQueueMessage.PushCallCancelNotification)that).item, comp);
                case EventQueueMessage.Tags.PushServiceHealthCheck:
                    return ((EventQueueMessage.PushServiceHealthCheck)@this).item.Equals(((EventQueueMessage.PushServiceHealthCheck)that).item, comp);
                case EventQueueMessage.Tags.PushServiceHealthCheckResult:
                    return ((EventQueueMessage.PushServiceHealthCheckResult)@this).item.Equals(((EventQueueMessage.PushServiceHealthCheckResult)that).item, comp);
                default:
                    return ((EventQueueMessage.HostUpdated)@this).item.Equals(((EventQueueMessage.HostUpdated)that).item, comp);
            }
        }

        /// <summary>
        /// Uses each item's own Equals with no comparer, so the result can differ from
        /// EqualsStructuralWith for items whose equality depends on the comparer. Tags must match,
        /// as with the other members.
        /// </summary>
        internal static bool EqualsStructural(EventQueueMessage @this, EventQueueMessage obj, Unit unitVar)
        {
            // Dispatch is the same as in EqualsStructuralWith. A mismatched case throws from the
            // cast rather than returning false, and a null obj throws once its item is read.
            switch (@this.Tag)
            {
                case EventQueueMessage.Tags.HostDisconnect:
                    return ((EventQueueMessage.HostDisconnect)@this).item.Equals(((EventQueueMessage.HostDisconnect)obj).item);
                case EventQueueMessage.Tags.CallerConnectionInitiation:
                    return ((EventQueueMessage.CallerConnectionInitiation)@this).item.Equals(((EventQueueMessage.CallerConnectionInitiation)obj).item);
                case EventQueueMessage.Tags.CalleeConnectionAccept:
                    return ((EventQueueMessage.CalleeConnectionAccept)@this).item.Equals(((EventQueueMessage.CalleeConnectionAccept)obj).item);
                case EventQueueMessage.Tags.ICECandidateSend:
                    return ((EventQueueMessage.ICECandidateSend)@this).item.Equals(((EventQueueMessage.ICECandidateSend)obj).item);
                case EventQueueMessage.Tags.RelayClientError:
                    return ((EventQueueMessage.RelayClientError)@this).item.Equals(((EventQueueMessage.RelayClientError)obj).item);
                case EventQueueMessage.Tags.EndSession:
                    return ((EventQueueMessage.EndSession)@this).item.Equals(((EventQueueMessage.EndSession)obj).item);
                case EventQueueMessage.Tags.PushCallNotification:
                    return ((EventQueueMessage.PushCallNotification)@this).item.Equals(((EventQueueMessage.PushCallNotification)obj).item);
                case EventQueueMessage.Tags.PushCallCancelNotification:
                    return ((EventQueueMessage.PushCallCancelNotification)@this).item.Equals(((EventQueueMessage.PushCallCancelNotification)obj).item);
                case EventQueueMessage.Tags.PushServiceHealthCheck:
                    return ((EventQueueMessage.PushServiceHealthCheck)@this).item.Equals(((EventQueueMessage.PushServiceHealthCheck)obj).item);
                case EventQueueMessage.Tags.PushServiceHealthCheckResult:
                    return ((EventQueueMessage.PushServiceHealthCheckResult)@this).item.Equals(((EventQueueMessage.PushServiceHealthCheckResult)obj).item);
                default:
                    // Unknown tags also land here and fail the cast.
                    return ((EventQueueMessage.HostUpdated)@this).item.Equals(((EventQueueMessage.HostUpdated)obj).item);
            }
        }

        /// <summary>
        /// Holds another decoder as a field so it can be passed where a distinct function object is
        /// needed, while behaving exactly like Inner.
        /// </summary>
        [Serializable]
        internal sealed class WrappedDecoder : FSharpFunc<byte[], EventQueueMessage>
        {
            /// <summary>
            /// Hidden from debugger variable views, so inspecting the wrapper does not expand the
            /// function it holds.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<byte[], EventQueueMessage> Inner;

            /// <summary>
            /// Stores the given decoder as is. A null inner is not rejected here and only fails,
            /// with NullReferenceException, when Invoke runs.
            /// </summary>
            internal WrappedDecoder(FSharpFunc<byte[], EventQueueMessage> inner)
            {
                this.Inner = inner;
            }

            /// <summary>
            /// Forwards unchanged, so the exceptions and result are whatever Inner produces.
            /// </summary>
            public override EventQueueMessage Invoke(byte[] payload)
            {
                // Returns the same EventQueueMessage instance that Inner returns, with no copy or
                // extra wrapping.
                return Inner.Invoke(payload);
            }
        }

        /// <summary>
        /// Each decoder is a stateless, serializable function object, so one instance can be shared
        /// by all callers.
        /// </summary>
        [Serializable]
        internal sealed class EndSessionDecoder : FSharpFunc<byte[], EventQueueMessage>
        {
            /// <summary>
            /// Empty because the decoder holds no fields. Any instance behaves the same as any
            /// other.
            /// </summary>
            internal EndSessionDecoder()
            {
            }

            /// <summary>
            /// Parsing is done by Messages.EndSession.Deserialize; malformed input fails there, and
            /// this wrapper adds no checks of its own.
            /// </summary>
            public override EventQueueMessage Invoke(byte[] payload)
            {
                return EventQueueMessage.NewEndSession(Messages.EndSession.Deserialize(payload));
            }
        }

        /// <summary>
        /// Decodes the PushCallNotification case from a payload through that message type's
        /// Deserialize.
        /// </summary>
        [Serializable]
        internal sealed class PushCallNotificationDecoder : FSharpFunc<byte[], EventQueueMessage>
        {
            internal PushCallNotificationDecoder()
            {
            }

            /// <summary>
            /// Malformed or null payloads surface as whatever Deserialize throws, and nothing is
            /// caught here.
            /// </summary>
            public override EventQueueMessage Invoke(byte[] payload)
            {
                return EventQueueMessage.NewPushCallNotification(Messages.PushCallNotification.Deserialize(payload));
            }
        }

        /// <summary>
        /// Decodes the PushCallCancelNotification case in the same Deserialize-then-wrap pattern.
        /// </summary>
        [Serializable]
        internal sealed class PushCallCancelNotificationDecoder : FSharpFunc<byte[], EventQueueMessage>
        {
            internal PushCallCancelNotificationDecoder()
            {
            }

            /// <summary>
            /// Deserialize does the parsing and its result is placed in the
            /// PushCallCancelNotification case. Failures propagate uncaught.
            /// </summary>
            public override EventQueueMessage Invoke(byte[] payload)
            {
                return EventQueueMessage.NewPushCallCancelNotification(Messages.PushCallCancelNotification.Deserialize(payload));
            }
        }

        /// <summary>
        /// Builds the PushServiceHealthCheck case from the whole payload read as UTF-8 text, with
        /// no length prefix or framing.
        /// </summary>
        [Serializable]
        internal sealed class PushServiceHealthCheckDecoder : FSharpFunc<byte[], EventQueueMessage>
        {
            internal PushServiceHealthCheckDecoder()
            {
            }

            /// <summary>
            /// Example: the bytes 6F 6B decode to the string "ok", which becomes the message's
            /// value.
            /// </summary>
            public override EventQueueMessage Invoke(byte[] payload)
            {
                // Invalid UTF-8 sequences are replaced with U+FFFD instead of failing. An empty
                // payload gives an empty string, and null throws.
                return EventQueueMessage.NewPushServiceHealthCheck(new Messages.PushServiceHealthCheck(Encoding.UTF8.GetString(payload)));
            }
        }

        /// <summary>
        /// Builds the PushServiceHealthCheckResult case from the first payload byte read as a
        /// boolean.
        /// </summary>
        [Serializable]
        internal sealed class PushServiceHealthCheckResultDecoder : FSharpFunc<byte[], EventQueueMessage>
        {
            internal PushServiceHealthCheckResultDecoder()
            {
            }

            /// <summary>
            /// BitConverter.ToBoolean reads only byte 0: any nonzero value is true and later bytes
            /// are ignored. An empty payload throws ArgumentOutOfRangeException, and a null payload
            /// throws ArgumentNullException.
            /// </summary>
            public override EventQueueMessage Invoke(byte[] payload)
            {
                // Example: a payload [2] yields true, and [0, 1] yields false, because only byte 0
                // is inspected.
                return EventQueueMessage.NewPushServiceHealthCheckResult(new Messages.PushServiceHealthCheckResult(BitConverter.ToBoolean(payload, 0)));
            }
        }

        /// <summary>
        /// Builds the HostUpdated case from a payload holding exactly one Guid's raw bytes.
        /// </summary>
        [Serializable]
        internal sealed class HostUpdatedDecoder : FSharpFunc<byte[], EventQueueMessage>
        {
            internal HostUpdatedDecoder()
            {
            }

            /// <summary>
            /// new Guid(byte[]) needs exactly 16 bytes, or it throws ArgumentException. The bytes
            /// are read in Guid's mixed-endian layout, not as text.
            /// </summary>
            public override EventQueueMessage Invoke(byte[] payload)
            {
                // Example: 01 followed by fifteen zero bytes gives
                // 00000001-0000-0000-0000-000000000000, because the first four bytes form a
                // little-endian int.
                return EventQueueMessage.NewHostUpdated(new Messages.HostUpdated(new Guid(payload)));
            }
        }

        /// <summary>
        /// Builds the HostDisconnect case from a 16-byte Guid payload, using the same layout as
        /// HostUpdatedDecoder.
        /// </summary>
        [Serializable]
        internal sealed class HostDisconnectDecoder : FSharpFunc<byte[], EventQueueMessage>
        {
            internal HostDisconnectDecoder()
            {
            }

            /// <summary>
            /// Same 16-byte rule as HostUpdatedDecoder. A payload of any other length throws
            /// instead of yielding a message.
            /// </summary>
            public override EventQueueMessage Invoke(byte[] payload)
            {
                // Example: a 15- or 17-byte payload throws ArgumentException from the Guid
                // constructor, and no message is created.
                return EventQueueMessage.NewHostDisconnect(new Messages.HostDisconnect(new Guid(payload)));
            }
        }

        /// <summary>
        /// Decodes the CallerConnectionInitiation case through that message type's Deserialize.
        /// </summary>
        [Serializable]
        internal sealed class CallerConnectionInitiationDecoder : FSharpFunc<byte[], EventQueueMessage>
        {
            internal CallerConnectionInitiationDecoder()
            {
            }

            /// <summary>
            /// The payload goes straight to the message type's Deserialize; no length or null check
            /// happens first.
            /// </summary>
            public override EventQueueMessage Invoke(byte[] payload)
            {
                // The deserialized message is wrapped unchanged in the CallerConnectionInitiation
                // case, and exceptions from Deserialize propagate.
                return EventQueueMessage.NewCallerConnectionInitiation(Messages.CallerConnectionInitiation.Deserialize(payload));
            }
        }

        /// <summary>
        /// Decodes the CalleeConnectionAccept case through that message type's Deserialize.
        /// </summary>
        [Serializable]
        internal sealed class CalleeConnectionAcceptDecoder : FSharpFunc<byte[], EventQueueMessage>
        {
            internal CalleeConnectionAcceptDecoder()
            {
            }

            public override EventQueueMessage Invoke(byte[] payload)
            {
                // Wraps the deserialized message in the CalleeConnectionAccept case without
                // further checks, and failures come from Deserialize.
                return EventQueueMessage.NewCalleeConnectionAccept(Messages.CalleeConnectionAccept.Deserialize(payload));
            }
        }

        /// <summary>
        /// Decodes the ICECandidateSend case through that message type's Deserialize.
        /// </summary>
        [Serializable]
        internal sealed class ICECandidateSendDecoder : FSharpFunc<byte[], EventQueueMessage>
        {
            internal ICECandidateSendDecoder()
            {
            }

            public override EventQueueMessage Invoke(byte[] payload)
            {
                // The payload is passed straight to Deserialize, so its length and null rules are
                // whatever that method enforces.
                return EventQueueMessage.NewICECandidateSend(Messages.ICECandidateSend.Deserialize(payload));
            }
        }

        /// <summary>
        /// Decodes the RelayClientError case through that message type's Deserialize.
        /// </summary>
        [Serializable]
        internal sealed class RelayClientErrorDecoder : FSharpFunc<byte[], EventQueueMessage>
        {
            internal RelayClientErrorDecoder()
            {
            }

            public override EventQueueMessage Invoke(byte[] payload)
            {
                // Wraps the deserialized error message in the RelayClientError case, and any parse
                // failure propagates to the caller.
                return EventQueueMessage.NewRelayClientError(Messages.RelayClientError.Deserialize(payload));
            }
        }
    }
}
