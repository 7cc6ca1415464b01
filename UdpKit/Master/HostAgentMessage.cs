/*
 * Defines a closed set of three message kinds as an F# union: a protocol message, a shutdown
 * request that carries a reply channel for a bool answer, and a caller connection initiation.
 * Callers create values only through the NewX factory methods. They tell the cases apart with Tag
 * or the IsX properties, then cast to the nested case class to read its Item. Equality and hashing
 * first compare which case a value is, then defer to the payload's own comparison. Debugger
 * proxies show only the payload.
 */
using System;
using System.Runtime.InteropServices;

namespace UdpKit.Master {
    // Represents discriminated union HostAgentMessage
    [Serializable]
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    [System.Diagnostics.DebuggerDisplay("{__DebugDisplay(),nq}")]
    [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.SumType)]
    public abstract class HostAgentMessage : System.IEquatable<HostAgentMessage>, System.Collections.IStructuralEquatable {
        /// <summary>
        /// The internal constructor limits subclasses to this assembly, so the three nested case
        /// classes are the only cases code elsewhere can meet.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode]
        internal HostAgentMessage() {
        }

        /// <summary>
        /// Case 0. This wraps the message in a new ProtocolMessage instance and does not check it
        /// for null.
        /// </summary>
        [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 0)]
        public static HostAgentMessage NewProtocolMessage(UdpKit.Protocol.Message item) {
            return new ProtocolMessage(item);
        }

        [System.Diagnostics.DebuggerNonUserCode]
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        public bool IsProtocolMessage {
            [System.Diagnostics.DebuggerNonUserCode]
            get { return this is ProtocolMessage; }
        }

        /// <summary>
        /// Case 1. The receiver answers through the channel's Reply with a bool, and the sender
        /// waiting on that channel gets it back.
        /// </summary>
        [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 1)]
        public static HostAgentMessage NewShutdown(Microsoft.FSharp.Control.FSharpAsyncReplyChannel<bool> item) {
            return new Shutdown(item);
        }

        [System.Diagnostics.DebuggerNonUserCode]
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        public bool IsShutdown {
            [System.Diagnostics.DebuggerNonUserCode]
            get { return this is Shutdown; }
        }

        /// <summary>
        /// Case 2. The payload type comes from the Messages namespace and has the same simple name
        /// as the nested case class, so the full name is needed to tell them apart.
        /// </summary>
        [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 2)]
        public static HostAgentMessage NewCallerConnectionInitiation(UdpKit.Master.Messages.CallerConnectionInitiation item) {
            return new CallerConnectionInitiation(item);
        }

        [System.Diagnostics.DebuggerNonUserCode]
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        public bool IsCallerConnectionInitiation {
            [System.Diagnostics.DebuggerNonUserCode]
            get { return this is CallerConnectionInitiation; }
        }

        [System.Diagnostics.DebuggerNonUserCode]
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        public int Tag {
            [System.Diagnostics.DebuggerNonUserCode]
            get {
                // ProtocolMessage is never tested directly; any value that is neither of the other
                // two cases reports 0. The Equals methods repeat this same test, so a new case
                // would have to be added in all of these places.
                return this is CallerConnectionInitiation ? 2 : this is Shutdown ? 1 : 0;
            }
        }

        [System.Runtime.CompilerServices.SpecialName]
        [System.Diagnostics.DebuggerNonUserCode]
        internal object __DebugDisplay() {
            // The debugger display uses the "%+0.8A" format, while ToString below uses "%+A". Both
            // render the whole union value, including its case name and payload.
            return Microsoft.FSharp.Core.ExtraTopLevelOperators.PrintFormatToString<Microsoft.FSharp.Core.FSharpFunc<HostAgentMessage, string>>(new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.FSharpFunc<HostAgentMessage, string>, Microsoft.FSharp.Core.Unit, string, string, string>("%+0.8A")).Invoke(this);
        }

        public override string ToString() {
            return Microsoft.FSharp.Core.ExtraTopLevelOperators.PrintFormatToString<Microsoft.FSharp.Core.FSharpFunc<HostAgentMessage, string>>(new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.FSharpFunc<HostAgentMessage, string>, Microsoft.FSharp.Core.Unit, string, string, HostAgentMessage>("%+A")).Invoke(this);
        }

        /// <summary>
        /// Returns the payload's hash plus a term for the case, offset by a fixed constant. The
        /// case term is (tag &lt;&lt; 6) + (tag &gt;&gt; 2): tag 0 gives 0, tag 1 gives 64 and tag
        /// 2 gives 128. For example, a Shutdown whose channel hashes to 10 yields -1640531527 + 74.
        /// The arithmetic is unchecked, so it may wrap around.
        /// </summary>
        public int GetHashCode(System.Collections.IEqualityComparer comp) {
            if (this == null) {
                return 0;
            }
            else {
                // The tag stays 0 on the ProtocolMessage branch, so that case adds nothing for the
                // case term.
                int tag = 0;
                if (this is ProtocolMessage) {
                    return -1640531527 + ((Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<UdpKit.Protocol.Message>(comp, (((ProtocolMessage)this)).item) + ((tag << 6) + (tag >> 2))));
                }
                else {
                    if (this is Shutdown) {
                        tag = 1;
                        return -1640531527 + ((Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Microsoft.FSharp.Control.FSharpAsyncReplyChannel<bool>>(comp, (((Shutdown)this)).item) + ((tag << 6) + (tag >> 2))));
                    }
                    else {
                        tag = 2;
                        // The third case calls the payload's own structural GetHashCode with the
                        // same comparer, rather than the generic intrinsic used for the other two
                        // payloads.
                        return -1640531527 + ((((CallerConnectionInitiation)this).item.GetHashCode(comp) + ((tag << 6) + (tag >> 2))));
                    }
                }
            }
        }

        /// <summary>
        /// This uses the library's generic equality comparer, so a plain hash goes through the same
        /// per-case path as a hash with a caller-supplied comparer.
        /// </summary>
        public sealed override int GetHashCode() {
            return GetHashCode(Microsoft.FSharp.Core.LanguagePrimitives.GenericEqualityComparer);
        }

        /// <summary>
        /// Non-union objects and null give false. Values of different cases give false before any
        /// payload is looked at. Only same-case values reach the comparison of their payloads under
        /// the given comparer.
        /// </summary>
        public bool Equals(object obj, System.Collections.IEqualityComparer comp) {
            if (this == null) {
                return obj == null;
            }
            else {
                var other = obj as HostAgentMessage;
                if (other != null) {
                    {
                        var tag1 = this is CallerConnectionInitiation ? 2 : this is Shutdown ? 1 : 0;
                        var tag2 = other is CallerConnectionInitiation ? 2 : other is Shutdown ? 1 : 0;
                        // Equal tags guarantee that other belongs to the same case class as this,
                        // so the casts below cannot fail.
                        if (tag1 == tag2) {
                            if (this is ProtocolMessage) {
                                return Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<UdpKit.Protocol.Message>(comp, (((ProtocolMessage)this)).item, (((ProtocolMessage)other)).item);
                            }
                            else {
                                if (this is Shutdown) {
                                    return Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<Microsoft.FSharp.Control.FSharpAsyncReplyChannel<bool>>(comp, (((Shutdown)this)).item, (((Shutdown)other)).item);
                                }
                                else {
                                    return ((CallerConnectionInitiation)this).item.Equals(((CallerConnectionInitiation)other).item, comp);
                                }
                            }
                        }
                        else {
                            return false;
                        }
                    }
                }
                else {
                    return false;
                }
            }
        }

        /// <summary>
        /// This is the typed equality used by Equals(object). It uses the equivalence-relation
        /// intrinsics, under which a floating-point NaN inside a payload equals itself. The
        /// comparer-based overload above does not apply this rule.
        /// </summary>
        public bool Equals(HostAgentMessage obj) {
            if (this == null) {
                return obj == null;
            }
            else {
                if (obj != null) {
                    {
                        var tag1 = this is CallerConnectionInitiation ? 2 : this is Shutdown ? 1 : 0;
                        var tag2 = obj is CallerConnectionInitiation ? 2 : obj is Shutdown ? 1 : 0;
                        if (tag1 == tag2) {
                            if (this is ProtocolMessage) {
                                return Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<UdpKit.Protocol.Message>((((ProtocolMessage)this)).item, (((ProtocolMessage)obj)).item);
                            }
                            else {
                                if (this is Shutdown) {
                                    return Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Microsoft.FSharp.Control.FSharpAsyncReplyChannel<bool>>((((Shutdown)this)).item, (((Shutdown)obj)).item);
                                }
                                else {
                                    // The connection-initiation payload is compared through its
                                    // own Equals, not through a generic intrinsic.
                                    return ((CallerConnectionInitiation)this).item.Equals(((CallerConnectionInitiation)obj).item);
                                }
                            }
                        }
                        else {
                            return false;
                        }
                    }
                }
                else {
                    return false;
                }
            }
        }

        /// <summary>
        /// Any argument that is not a HostAgentMessage, including null, returns false. Otherwise
        /// the typed overload decides.
        /// </summary>
        public sealed override bool Equals(object obj) {
            var other = obj as HostAgentMessage;
            if (other != null) {
                return Equals(other);
            }
            else {
                return false;
            }
        }

        /// <summary>
        /// Case 0 wraps a protocol message. The readonly field means a value never changes its
        /// payload after construction.
        /// </summary>
        [Serializable]
        [System.Runtime.CompilerServices.SpecialName]
        [System.Diagnostics.DebuggerTypeProxy(typeof(ProtocolMessageDebugView))]
        [System.Diagnostics.DebuggerDisplay("{__DebugDisplay(),nq}")]
        public class ProtocolMessage : HostAgentMessage {
            /// <summary>
            /// The raw field is hidden from the debugger; the Item property exposes the same
            /// reference in the debugger view.
            /// </summary>
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal readonly UdpKit.Protocol.Message item;

            [System.Diagnostics.DebuggerNonUserCode]
            internal ProtocolMessage(UdpKit.Protocol.Message item) {
                this.item = item;
            }

            [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Field, 0, 0)]
            [System.Diagnostics.DebuggerNonUserCode]
            public UdpKit.Protocol.Message Item {
                [System.Diagnostics.DebuggerNonUserCode]
                get { return item; }
            }
        }

        /// <summary>
        /// Case 1 holds the reply channel that the handler of a shutdown request answers with a
        /// bool.
        /// </summary>
        [Serializable]
        [System.Runtime.CompilerServices.SpecialName]
        [System.Diagnostics.DebuggerTypeProxy(typeof(ShutdownDebugView))]
        [System.Diagnostics.DebuggerDisplay("{__DebugDisplay(),nq}")]
        public class Shutdown : HostAgentMessage {
            /// <summary>
            /// The channel is stored once and never swapped, so every reply goes to the sender that
            /// created this message.
            /// </summary>
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal readonly Microsoft.FSharp.Control.FSharpAsyncReplyChannel<bool> item;

            [System.Diagnostics.DebuggerNonUserCode]
            internal Shutdown(Microsoft.FSharp.Control.FSharpAsyncReplyChannel<bool> item) {
                this.item = item;
            }

            [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Field, 1, 0)]
            [System.Diagnostics.DebuggerNonUserCode]
            public Microsoft.FSharp.Control.FSharpAsyncReplyChannel<bool> Item {
                [System.Diagnostics.DebuggerNonUserCode]
                get { return item; }
            }
        }

        /// <summary>
        /// Case 2 wraps a CallerConnectionInitiation record from the Messages namespace.
        /// </summary>
        [Serializable]
        [System.Runtime.CompilerServices.SpecialName]
        [System.Diagnostics.DebuggerTypeProxy(typeof(CallerConnectionInitiationDebugView))]
        [System.Diagnostics.DebuggerDisplay("{__DebugDisplay(),nq}")]
        public class CallerConnectionInitiation : HostAgentMessage {
            /// <summary>
            /// Equality and hashing for this case go through this field's own structural methods.
            /// </summary>
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal readonly UdpKit.Master.Messages.CallerConnectionInitiation item;

            [System.Diagnostics.DebuggerNonUserCode]
            internal CallerConnectionInitiation(UdpKit.Master.Messages.CallerConnectionInitiation item) {
                this.item = item;
            }

            [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Field, 2, 0)]
            [System.Diagnostics.DebuggerNonUserCode]
            public UdpKit.Master.Messages.CallerConnectionInitiation Item {
                [System.Diagnostics.DebuggerNonUserCode]
                get { return item; }
            }
        }

        /// <summary>
        /// The DebuggerTypeProxy on ProtocolMessage selects this view, so the debugger shows the
        /// Item property instead of the case object's internals.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        internal class ProtocolMessageDebugView {
            /// <summary>
            /// The wrapped case is kept hidden so that Item is the only entry shown in the
            /// debugger.
            /// </summary>
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal ProtocolMessage _obj;

            [System.Diagnostics.DebuggerNonUserCode]
            public ProtocolMessageDebugView(ProtocolMessage obj) {
                _obj = obj;
            }

            [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Field, 0, 0)]
            [System.Diagnostics.DebuggerNonUserCode]
            public UdpKit.Protocol.Message Item {
                [System.Diagnostics.DebuggerNonUserCode]
                get { return _obj.item; }
            }
        }

        /// <summary>
        /// This proxy is picked by the attribute on Shutdown and shows the reply channel as Item.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        internal class ShutdownDebugView {
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal Shutdown _obj;

            [System.Diagnostics.DebuggerNonUserCode]
            public ShutdownDebugView(Shutdown obj) {
                _obj = obj;
            }

            [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Field, 1, 0)]
            [System.Diagnostics.DebuggerNonUserCode]
            public Microsoft.FSharp.Control.FSharpAsyncReplyChannel<bool> Item {
                [System.Diagnostics.DebuggerNonUserCode]
                get { return _obj.item; }
            }
        }

        /// <summary>
        /// This proxy is selected for CallerConnectionInitiation cases and lists the connection
        /// payload in the debugger.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        internal class CallerConnectionInitiationDebugView {
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal CallerConnectionInitiation _obj;

            [System.Diagnostics.DebuggerNonUserCode]
            public CallerConnectionInitiationDebugView(CallerConnectionInitiation obj) {
                _obj = obj;
            }

            [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Field, 2, 0)]
            [System.Diagnostics.DebuggerNonUserCode]
            public UdpKit.Master.Messages.CallerConnectionInitiation Item {
                [System.Diagnostics.DebuggerNonUserCode]
                get { return _obj.item; }
            }
        }
    }
}
