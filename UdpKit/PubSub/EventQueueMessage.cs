/*
 * Models an event-queue message as a closed tagged union with eleven cases, each a nested subclass
 * that wraps one payload from Messages behind a read-only Item property. Callers build values
 * through the static New* factories, which call the internal case constructors. Each case
 * constructor passes its fixed constant from Tags to the base constructor, and that stored _tag is
 * the one piece of state every base member reads. The Is* properties and Tag test that integer,
 * while equality and ordering first compare tags and hand same-case pairs to EventQueueComparers.
 * Nested proxy classes give the debugger a view that shows each case's payload.
 */
namespace UdpKit.PubSub
{
    using System;
    using System.Collections;
    using System.Diagnostics;
    using Microsoft.FSharp.Core;
    using EventQueueHelpers;

    /// <summary>
    /// The SumType mapping, with the UnionCase and Field mappings on members below, lets F#
    /// reflection read this class as a union whose case order is the Tags order. Equality and
    /// comparison come both in plain form and in a form that takes a supplied comparer, so the same
    /// values can serve in generic and in structural collections.
    /// </summary>
    [Serializable]
    [DebuggerDisplay("{__DebugDisplay(),nq}")]
    [CompilationMapping(SourceConstructFlags.SumType)]
    public abstract class EventQueueMessage : IEquatable<EventQueueMessage>, IComparable<EventQueueMessage>, IComparable, IStructuralEquatable, IStructuralComparable
    {
        [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
        public static EventQueueMessage NewHostUpdated(Messages.HostUpdated item)
        {
            return new HostUpdated(item);
        }

        /// <summary>
        /// True only for values built through the HostUpdated constructor, since it alone stores
        /// tag 0. The test reads the stored integer, not the runtime type.
        /// </summary>
        public bool IsHostUpdated
        {
            [DebuggerNonUserCode]
            get
            {
                return this._tag == Tags.HostUpdated;
            }
        }

        [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
        public static EventQueueMessage NewHostDisconnect(Messages.HostDisconnect item)
        {
            return new HostDisconnect(item);
        }

        public bool IsHostDisconnect
        {
            [DebuggerNonUserCode]
            get
            {
                return this._tag == Tags.HostDisconnect;
            }
        }

        [CompilationMapping(SourceConstructFlags.UnionCase, 2)]
        public static EventQueueMessage NewCallerConnectionInitiation(Messages.CallerConnectionInitiation item)
        {
            return new CallerConnectionInitiation(item);
        }

        public bool IsCallerConnectionInitiation
        {
            [DebuggerNonUserCode]
            get
            {
                return this._tag == Tags.CallerConnectionInitiation;
            }
        }

        [CompilationMapping(SourceConstructFlags.UnionCase, 3)]
        public static EventQueueMessage NewCalleeConnectionAccept(Messages.CalleeConnectionAccept item)
        {
            return new CalleeConnectionAccept(item);
        }

        public bool IsCalleeConnectionAccept
        {
            [DebuggerNonUserCode]
            get
            {
                return this._tag == Tags.CalleeConnectionAccept;
            }
        }

        [CompilationMapping(SourceConstructFlags.UnionCase, 4)]
        public static EventQueueMessage NewICECandidateSend(Messages.ICECandidateSend item)
        {
            return new ICECandidateSend(item);
        }

        public bool IsICECandidateSend
        {
            [DebuggerNonUserCode]
            get
            {
                return this._tag == Tags.ICECandidateSend;
            }
        }

        [CompilationMapping(SourceConstructFlags.UnionCase, 5)]
        public static EventQueueMessage NewRelayClientError(Messages.RelayClientError item)
        {
            return new RelayClientError(item);
        }

        public bool IsRelayClientError
        {
            [DebuggerNonUserCode]
            get
            {
                return this._tag == Tags.RelayClientError;
            }
        }

        [CompilationMapping(SourceConstructFlags.UnionCase, 6)]
        public static EventQueueMessage NewEndSession(Messages.EndSession item)
        {
            return new EndSession(item);
        }

        public bool IsEndSession
        {
            [DebuggerNonUserCode]
            get
            {
                return this._tag == Tags.EndSession;
            }
        }

        [CompilationMapping(SourceConstructFlags.UnionCase, 7)]
        public static EventQueueMessage NewPushCallNotification(Messages.PushCallNotification item)
        {
            return new PushCallNotification(item);
        }

        public bool IsPushCallNotification
        {
            [DebuggerNonUserCode]
            get
            {
                return this._tag == Tags.PushCallNotification;
            }
        }

        [CompilationMapping(SourceConstructFlags.UnionCase, 8)]
        public static EventQueueMessage NewPushCallCancelNotification(Messages.PushCallCancelNotification item)
        {
            return new PushCallCancelNotification(item);
        }

        public bool IsPushCallCancelNotification
        {
            [DebuggerNonUserCode]
            get
            {
                return this._tag == Tags.PushCallCancelNotification;
            }
        }

        [CompilationMapping(SourceConstructFlags.UnionCase, 9)]
        public static EventQueueMessage NewPushServiceHealthCheck(Messages.PushServiceHealthCheck item)
        {
            return new PushServiceHealthCheck(item);
        }

        public bool IsPushServiceHealthCheck
        {
            [DebuggerNonUserCode]
            get
            {
                return this._tag == Tags.PushServiceHealthCheck;
            }
        }

        [CompilationMapping(SourceConstructFlags.UnionCase, 10)]
        public static EventQueueMessage NewPushServiceHealthCheckResult(Messages.PushServiceHealthCheckResult item)
        {
            return new PushServiceHealthCheckResult(item);
        }

        public bool IsPushServiceHealthCheckResult
        {
            [DebuggerNonUserCode]
            get
            {
                return this._tag == Tags.PushServiceHealthCheckResult;
            }
        }

        /// <summary>
        /// Set once by the base constructor from one of the Tags constants, so it stays within 0 to
        /// 10 for values built through the case classes. The Is* properties, Tag, CompareTo and
        /// both typed and comparer Equals branch on it.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly int _tag;

        /// <summary>
        /// The case tags, as Tag reads them.
        /// </summary>
        public static class Tags
        {
            /// <summary>
            /// Each constant has to equal the UnionCase index of its factory and the first Field
            /// index of its case class and proxy. The values run densely from 0, so tag differences
            /// in CompareTo stay between -10 and 10 and the order listed here is the sort order
            /// across cases.
            /// </summary>
            public const int HostUpdated = 0;
            public const int HostDisconnect = 1;
            public const int CallerConnectionInitiation = 2;
            public const int CalleeConnectionAccept = 3;
            public const int ICECandidateSend = 4;
            public const int RelayClientError = 5;
            public const int EndSession = 6;
            public const int PushCallNotification = 7;
            public const int PushCallCancelNotification = 8;
            public const int PushServiceHealthCheck = 9;
            public const int PushServiceHealthCheckResult = 10;
        }

        /// <summary>
        /// Internal, so only code in this assembly can pick a tag; whatever value is passed here
        /// becomes the permanent case of the instance.
        /// </summary>
        [DebuggerNonUserCode]
        internal EventQueueMessage(int _tag)
        {
            this._tag = _tag;
        }

        /// <summary>
        /// Exposes the stored tag for switching on the Tags constants; it is hidden from the
        /// debugger's member list.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public int Tag
        {
            [DebuggerNonUserCode]
            get
            {
                return this._tag;
            }
        }

        /// <summary>
        /// Backs the DebuggerDisplay attribute on this class and on each case class. It builds a
        /// formatter from the shown F# printf format with PrintFormatToString and invokes it on
        /// this instance.
        /// </summary>
        [DebuggerNonUserCode]
        internal object __DebugDisplay()
        {
            return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<EventQueueMessage, string>>(new PrintfFormat<FSharpFunc<EventQueueMessage, string>, Microsoft.FSharp.Core.Unit, string, string, string>("%+0.8A")).Invoke(this);
        }

        /// <summary>
        /// Formats with the %+A printf specifier instead of the format used by __DebugDisplay, so
        /// the text from ToString and from the debugger display are produced by different formats.
        /// </summary>
        public override string ToString()
        {
            return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<EventQueueMessage, string>, Microsoft.FSharp.Core.Unit, string, string>("%+A")).Invoke(this);
        }

        /// <summary>
        /// Orders by tag first and by payload only within a case, so values of different cases
        /// never reach the payload comparison. A null argument sorts below any value, giving 1.
        /// </summary>
        public int CompareTo(EventQueueMessage obj)
        {
            if (this != null)
            {
                if (obj != null)
                {
                    int tag = this._tag;
                    int obj_tag = obj._tag;
                    if (tag == obj_tag)
                    {
                        // Same case: the result comes from comparing the two values through
                        // EventQueueComparers with no caller comparer.
                        return EventQueueComparers.CompareStructural(this, obj, null);
                    }
                    else
                    {
                        // Example: this is HostDisconnect (tag 1) and obj is EndSession (tag 6),
                        // so the result is 1 - 6 = -5, and this sorts first. Because tags stay in
                        // 0 to 10 the subtraction cannot overflow.
                        return tag - obj_tag;
                    }
                }
                else
                {
                    return 1;
                }
            }
            else if (obj != null)
            {
                return -1;
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Casts instead of using as, so a non-null object of another type throws
        /// InvalidCastException; a null object casts to null and gets 1 from the typed overload.
        /// </summary>
        public int CompareTo(object obj)
        {
            return CompareTo((EventQueueMessage)obj);
        }

        /// <summary>
        /// Same tag-first ordering as the typed CompareTo, except the caller's comparer is passed
        /// on for the same-case comparison. The cast throws for a non-null object of another type,
        /// as in CompareTo(object).
        /// </summary>
        public int CompareTo(object obj, IComparer comp)
        {
            EventQueueMessage other = (EventQueueMessage)obj;
            if (this != null)
            {
                if (other != null)
                {
                    int tag = this._tag;
                    int other_tag = other._tag;
                    if (tag == other_tag)
                    {
                        return EventQueueComparers.CompareStructuralWith(comp, this, other, null);
                    }
                    else
                    {
                        return tag - other_tag;
                    }
                }
                else
                {
                    return 1;
                }
            }
            else if (other != null)
            {
                return -1;
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Hashes through EventQueueComparers with the caller's comparer; this method itself does
        /// not read the tag, unlike the Equals overloads.
        /// </summary>
        public int GetHashCode(IEqualityComparer comp)
        {
            if (this != null)
            {
                return EventQueueComparers.HashStructural(comp, this, null);
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Sealed, as is Equals(object), so case classes cannot override hashing or equality. It
        /// supplies F#'s LanguagePrimitives.GenericEqualityComparer to the comparer overload.
        /// </summary>
        public sealed override int GetHashCode()
        {
            return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }

        /// <summary>
        /// Unlike CompareTo(object, IComparer), this uses as, so null or an object of another type
        /// gives false instead of throwing. Different tags are unequal without looking further;
        /// same tags defer to EventQueueComparers with the caller's comparer.
        /// </summary>
        public bool Equals(object obj, IEqualityComparer comp)
        {
            if (this != null)
            {
                EventQueueMessage other = obj as EventQueueMessage;
                if (other != null)
                {
                    int tag = this._tag;
                    int other_tag = other._tag;
                    if (tag == other_tag)
                    {
                        return EventQueueComparers.EqualsStructuralWith(this, other, comp, null);
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            return obj == null;
        }

        /// <summary>
        /// Typed equality that Equals(object) routes to: a value never equals null, values of
        /// different cases are never equal, and same-case values are compared through
        /// EventQueueComparers without a caller comparer.
        /// </summary>
        public bool Equals(EventQueueMessage obj)
        {
            if (this != null)
            {
                if (obj != null)
                {
                    int tag = this._tag;
                    int obj_tag = obj._tag;
                    if (tag == obj_tag)
                    {
                        return EventQueueComparers.EqualsStructural(this, obj, null);
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            else if (obj == null)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Sends any EventQueueMessage to the typed Equals; null or an object of another type
        /// returns false.
        /// </summary>
        public sealed override bool Equals(object obj)
        {
            EventQueueMessage other;
            if ((other = obj as EventQueueMessage) != null)
            {
                return this.Equals(other);
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Case 0. Its constructor is internal, so code outside the assembly obtains instances
        /// through NewHostUpdated; the debugger shows it through HostUpdatedProxy.
        /// </summary>
        [DebuggerTypeProxy(typeof(HostUpdatedProxy))]
        [DebuggerDisplay("{__DebugDisplay(),nq}")]
        [Serializable]
        public class HostUpdated : EventQueueMessage
        {
            /// <summary>
            /// Readonly, so the payload chosen at construction stays fixed for the life of the
            /// value; public reads go through Item.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly Messages.HostUpdated item;

            [DebuggerNonUserCode]
            internal HostUpdated(Messages.HostUpdated item) : base(Tags.HostUpdated)
            {
                this.item = item;
            }

            /// <summary>
            /// The Field mapping 0, 0 marks this as field 0 of union case 0 for F# reflection.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.Field, 0, 0)]
            public Messages.HostUpdated Item
            {
                [DebuggerNonUserCode]
                get
                {
                    return this.item;
                }
            }
        }

        /// <summary>
        /// Case 1, laid out like HostUpdated: one readonly payload field set by an internal
        /// constructor that passes Tags.HostDisconnect to the base.
        /// </summary>
        [DebuggerTypeProxy(typeof(HostDisconnectProxy))]
        [DebuggerDisplay("{__DebugDisplay(),nq}")]
        [Serializable]
        public class HostDisconnect : EventQueueMessage
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly Messages.HostDisconnect item;

            [DebuggerNonUserCode]
            internal HostDisconnect(Messages.HostDisconnect item) : base(Tags.HostDisconnect)
            {
                this.item = item;
            }

            [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
            public Messages.HostDisconnect Item
            {
                [DebuggerNonUserCode]
                get
                {
                    return this.item;
                }
            }
        }

        /// <summary>
        /// Case 2; its constructor fixes the tag at Tags.CallerConnectionInitiation, so
        /// IsCallerConnectionInitiation is true for every instance.
        /// </summary>
        [DebuggerTypeProxy(typeof(CallerConnectionInitiationProxy))]
        [DebuggerDisplay("{__DebugDisplay(),nq}")]
        [Serializable]
        public class CallerConnectionInitiation : EventQueueMessage
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly Messages.CallerConnectionInitiation item;

            [DebuggerNonUserCode]
            internal CallerConnectionInitiation(Messages.CallerConnectionInitiation item) : base(Tags.CallerConnectionInitiation)
            {
                this.item = item;
            }

            [CompilationMapping(SourceConstructFlags.Field, 2, 0)]
            public Messages.CallerConnectionInitiation Item
            {
                [DebuggerNonUserCode]
                get
                {
                    return this.item;
                }
            }
        }

        /// <summary>
        /// Case 3, holding a Messages.CalleeConnectionAccept payload under Item.
        /// </summary>
        [DebuggerTypeProxy(typeof(CalleeConnectionAcceptProxy))]
        [DebuggerDisplay("{__DebugDisplay(),nq}")]
        [Serializable]
        public class CalleeConnectionAccept : EventQueueMessage
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly Messages.CalleeConnectionAccept item;

            [DebuggerNonUserCode]
            internal CalleeConnectionAccept(Messages.CalleeConnectionAccept item) : base(Tags.CalleeConnectionAccept)
            {
                this.item = item;
            }

            [CompilationMapping(SourceConstructFlags.Field, 3, 0)]
            public Messages.CalleeConnectionAccept Item
            {
                [DebuggerNonUserCode]
                get
                {
                    return this.item;
                }
            }
        }

        /// <summary>
        /// Case 4; Item returns the payload passed to NewICECandidateSend.
        /// </summary>
        [DebuggerTypeProxy(typeof(ICECandidateSendProxy))]
        [DebuggerDisplay("{__DebugDisplay(),nq}")]
        [Serializable]
        public class ICECandidateSend : EventQueueMessage
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly Messages.ICECandidateSend item;

            [DebuggerNonUserCode]
            internal ICECandidateSend(Messages.ICECandidateSend item) : base(Tags.ICECandidateSend)
            {
                this.item = item;
            }

            [CompilationMapping(SourceConstructFlags.Field, 4, 0)]
            public Messages.ICECandidateSend Item
            {
                [DebuggerNonUserCode]
                get
                {
                    return this.item;
                }
            }
        }

        /// <summary>
        /// Case 5; its Field mapping uses case index 5 to match Tags.RelayClientError.
        /// </summary>
        [DebuggerTypeProxy(typeof(RelayClientErrorProxy))]
        [DebuggerDisplay("{__DebugDisplay(),nq}")]
        [Serializable]
        public class RelayClientError : EventQueueMessage
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly Messages.RelayClientError item;

            [DebuggerNonUserCode]
            internal RelayClientError(Messages.RelayClientError item) : base(Tags.RelayClientError)
            {
                this.item = item;
            }

            [CompilationMapping(SourceConstructFlags.Field, 5, 0)]
            public Messages.RelayClientError Item
            {
                [DebuggerNonUserCode]
                get
                {
                    return this.item;
                }
            }
        }

        /// <summary>
        /// Case 6, holding a Messages.EndSession payload.
        /// </summary>
        [DebuggerTypeProxy(typeof(EndSessionProxy))]
        [DebuggerDisplay("{__DebugDisplay(),nq}")]
        [Serializable]
        public class EndSession : EventQueueMessage
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly Messages.EndSession item;

            [DebuggerNonUserCode]
            internal EndSession(Messages.EndSession item) : base(Tags.EndSession)
            {
                this.item = item;
            }

            [CompilationMapping(SourceConstructFlags.Field, 6, 0)]
            public Messages.EndSession Item
            {
                [DebuggerNonUserCode]
                get
                {
                    return this.item;
                }
            }
        }

        /// <summary>
        /// Case 7; its tag and Field mapping index must stay equal to Tags.PushCallNotification.
        /// </summary>
        [DebuggerTypeProxy(typeof(PushCallNotificationProxy))]
        [DebuggerDisplay("{__DebugDisplay(),nq}")]
        [Serializable]
        public class PushCallNotification : EventQueueMessage
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly Messages.PushCallNotification item;

            [DebuggerNonUserCode]
            internal PushCallNotification(Messages.PushCallNotification item) : base(Tags.PushCallNotification)
            {
                this.item = item;
            }

            [CompilationMapping(SourceConstructFlags.Field, 7, 0)]
            public Messages.PushCallNotification Item
            {
                [DebuggerNonUserCode]
                get
                {
                    return this.item;
                }
            }
        }

        /// <summary>
        /// Case 8, holding a Messages.PushCallCancelNotification payload.
        /// </summary>
        [DebuggerTypeProxy(typeof(PushCallCancelNotificationProxy))]
        [DebuggerDisplay("{__DebugDisplay(),nq}")]
        [Serializable]
        public class PushCallCancelNotification : EventQueueMessage
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly Messages.PushCallCancelNotification item;

            [DebuggerNonUserCode]
            internal PushCallCancelNotification(Messages.PushCallCancelNotification item) : base(Tags.PushCallCancelNotification)
            {
                this.item = item;
            }

            [CompilationMapping(SourceConstructFlags.Field, 8, 0)]
            public Messages.PushCallCancelNotification Item
            {
                [DebuggerNonUserCode]
                get
                {
                    return this.item;
                }
            }
        }

        /// <summary>
        /// Case 9, holding a Messages.PushServiceHealthCheck payload.
        /// </summary>
        [DebuggerTypeProxy(typeof(PushServiceHealthCheckProxy))]
        [DebuggerDisplay("{__DebugDisplay(),nq}")]
        [Serializable]
        public class PushServiceHealthCheck : EventQueueMessage
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly Messages.PushServiceHealthCheck item;

            [DebuggerNonUserCode]
            internal PushServiceHealthCheck(Messages.PushServiceHealthCheck item) : base(Tags.PushServiceHealthCheck)
            {
                this.item = item;
            }

            [CompilationMapping(SourceConstructFlags.Field, 9, 0)]
            public Messages.PushServiceHealthCheck Item
            {
                [DebuggerNonUserCode]
                get
                {
                    return this.item;
                }
            }
        }

        /// <summary>
        /// Case 10, the last case, holding a Messages.PushServiceHealthCheckResult payload.
        /// </summary>
        [DebuggerTypeProxy(typeof(PushServiceHealthCheckResultProxy))]
        [DebuggerDisplay("{__DebugDisplay(),nq}")]
        [Serializable]
        public class PushServiceHealthCheckResult : EventQueueMessage
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly Messages.PushServiceHealthCheckResult item;

            [DebuggerNonUserCode]
            internal PushServiceHealthCheckResult(Messages.PushServiceHealthCheckResult item) : base(Tags.PushServiceHealthCheckResult)
            {
                this.item = item;
            }

            [CompilationMapping(SourceConstructFlags.Field, 10, 0)]
            public Messages.PushServiceHealthCheckResult Item
            {
                [DebuggerNonUserCode]
                get
                {
                    return this.item;
                }
            }
        }

        /// <summary>
        /// Debugger type proxy for HostUpdated: the debugger shows this object's Item in place of
        /// the case's own members, while _obj stays hidden. It reads the internal item field
        /// directly, which works because both types live in the same assembly.
        /// </summary>
        internal class HostUpdatedProxy
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal HostUpdated _obj;

            [DebuggerNonUserCode]
            public HostUpdatedProxy(HostUpdated obj)
            {
                this._obj = obj;
            }

            /// <summary>
            /// Carries the same Field mapping, 0 and 0, as HostUpdated.Item.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.Field, 0, 0)]
            public Messages.HostUpdated Item
            {
                [DebuggerNonUserCode]
                get
                {
                    return this._obj.item;
                }
            }
        }

        /// <summary>
        /// Debugger view for HostDisconnect, exposing only its payload.
        /// </summary>
        internal class HostDisconnectProxy
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal HostDisconnect _obj;

            [DebuggerNonUserCode]
            public HostDisconnectProxy(HostDisconnect obj)
            {
                this._obj = obj;
            }

            [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
            public Messages.HostDisconnect Item
            {
                [DebuggerNonUserCode]
                get
                {
                    return this._obj.item;
                }
            }
        }

        /// <summary>
        /// Debugger view for CallerConnectionInitiation; the wrapped case object is kept but not
        /// shown.
        /// </summary>
        internal class CallerConnectionInitiationProxy
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal CallerConnectionInitiation _obj;

            [DebuggerNonUserCode]
            public CallerConnectionInitiationProxy(CallerConnectionInitiation obj)
            {
                this._obj = obj;
            }

            [CompilationMapping(SourceConstructFlags.Field, 2, 0)]
            public Messages.CallerConnectionInitiation Item
            {
                [DebuggerNonUserCode]
                get
                {
                    return this._obj.item;
                }
            }
        }

        /// <summary>
        /// Debugger view for CalleeConnectionAccept, reading the case's item field.
        /// </summary>
        internal class CalleeConnectionAcceptProxy
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal CalleeConnectionAccept _obj;

            [DebuggerNonUserCode]
            public CalleeConnectionAcceptProxy(CalleeConnectionAccept obj)
            {
                this._obj = obj;
            }

            [CompilationMapping(SourceConstructFlags.Field, 3, 0)]
            public Messages.CalleeConnectionAccept Item
            {
                [DebuggerNonUserCode]
                get
                {
                    return this._obj.item;
                }
            }
        }

        /// <summary>
        /// Debugger view for ICECandidateSend, named by the DebuggerTypeProxy attribute on that
        /// case.
        /// </summary>
        internal class ICECandidateSendProxy
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal ICECandidateSend _obj;

            [DebuggerNonUserCode]
            public ICECandidateSendProxy(ICECandidateSend obj)
            {
                this._obj = obj;
            }

            [CompilationMapping(SourceConstructFlags.Field, 4, 0)]
            public Messages.ICECandidateSend Item
            {
                [DebuggerNonUserCode]
                get
                {
                    return this._obj.item;
                }
            }
        }

        /// <summary>
        /// Debugger view for RelayClientError, exposing its payload as Item.
        /// </summary>
        internal class RelayClientErrorProxy
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal RelayClientError _obj;

            [DebuggerNonUserCode]
            public RelayClientErrorProxy(RelayClientError obj)
            {
                this._obj = obj;
            }

            [CompilationMapping(SourceConstructFlags.Field, 5, 0)]
            public Messages.RelayClientError Item
            {
                [DebuggerNonUserCode]
                get
                {
                    return this._obj.item;
                }
            }
        }

        /// <summary>
        /// Debugger view for EndSession.
        /// </summary>
        internal class EndSessionProxy
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal EndSession _obj;

            [DebuggerNonUserCode]
            public EndSessionProxy(EndSession obj)
            {
                this._obj = obj;
            }

            [CompilationMapping(SourceConstructFlags.Field, 6, 0)]
            public Messages.EndSession Item
            {
                [DebuggerNonUserCode]
                get
                {
                    return this._obj.item;
                }
            }
        }

        /// <summary>
        /// Debugger view for PushCallNotification.
        /// </summary>
        internal class PushCallNotificationProxy
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal PushCallNotification _obj;

            [DebuggerNonUserCode]
            public PushCallNotificationProxy(PushCallNotification obj)
            {
                this._obj = obj;
            }

            [CompilationMapping(SourceConstructFlags.Field, 7, 0)]
            public Messages.PushCallNotification Item
            {
                [DebuggerNonUserCode]
                get
                {
                    return this._obj.item;
                }
            }
        }

        /// <summary>
        /// Debugger view for PushCallCancelNotification.
        /// </summary>
        internal class PushCallCancelNotificationProxy
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal PushCallCancelNotification _obj;

            [DebuggerNonUserCode]
            public PushCallCancelNotificationProxy(PushCallCancelNotification obj)
            {
                this._obj = obj;
            }

            [CompilationMapping(SourceConstructFlags.Field, 8, 0)]
            public Messages.PushCallCancelNotification Item
            {
                [DebuggerNonUserCode]
                get
                {
                    return this._obj.item;
                }
            }
        }

        /// <summary>
        /// Debugger view for PushServiceHealthCheck.
        /// </summary>
        internal class PushServiceHealthCheckProxy
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal PushServiceHealthCheck _obj;

            [DebuggerNonUserCode]
            public PushServiceHealthCheckProxy(PushServiceHealthCheck obj)
            {
                this._obj = obj;
            }

            [CompilationMapping(SourceConstructFlags.Field, 9, 0)]
            public Messages.PushServiceHealthCheck Item
            {
                [DebuggerNonUserCode]
                get
                {
                    return this._obj.item;
                }
            }
        }

        /// <summary>
        /// Debugger view for PushServiceHealthCheckResult, the last case.
        /// </summary>
        internal class PushServiceHealthCheckResultProxy
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal PushServiceHealthCheckResult _obj;

            [DebuggerNonUserCode]
            public PushServiceHealthCheckResultProxy(PushServiceHealthCheckResult obj)
            {
                this._obj = obj;
            }

            /// <summary>
            /// Carries the same Field mapping, 10 and 0, as PushServiceHealthCheckResult.Item.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.Field, 10, 0)]
            public Messages.PushServiceHealthCheckResult Item
            {
                [DebuggerNonUserCode]
                get
                {
                    return this._obj.item;
                }
            }
        }
    }
}
