/*
 * Defines the messages a client agent accepts as a closed union of six cases, each identified by
 * an integer tag from 0 to 5. The static New* factories build the five cases that carry data. Each
 * of those is a nested subclass that passes its fixed tag to the base constructor. Timeout carries
 * nothing and is served as one shared instance. The Is* properties test the tag so callers can
 * branch without type checks, equality and hashing are handed to AgentWorkflows.MessageComparers,
 * and text output uses FSharp.Core structured formatting.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using static AsyncSocket;
using UdpKit.Protocol;

namespace UdpKit.Master
{
    /// <summary>
    /// The attributes mark this type as a sum type for FSharp.Core reflection and send the
    /// debugger's summary through __DebugDisplay. Instances never change after construction because
    /// every field is readonly and is set only in a constructor.
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    [DebuggerDisplay("{__DebugDisplay(),nq}")]
    [CompilationMapping(SourceConstructFlags.SumType)]
    public class ClientAgentMessage : IEquatable<ClientAgentMessage>, IStructuralEquatable
    {
        /// <summary>
        /// Case 0. The number in CompilationMapping matches the tag that the Shutdown constructor
        /// passes to the base.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
        public static ClientAgentMessage NewShutdown(FSharpAsyncReplyChannel<Boolean> item)
        {
            // The reply channel is stored as given. Whoever handles this message answers the
            // sender through it with a Boolean.
            return new Shutdown(item);
        }

        [DebuggerNonUserCode]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public bool IsShutdown
        {
            // Testing the tag here is the same as testing for the Shutdown subclass, because only
            // that subclass passes 0 to the base constructor.
            [DebuggerNonUserCode]
            get { return _tag == 0; }
        }

        /// <summary>
        /// Case 1 pairs a socket context with a Message, stored in that order as Item1 and Item2.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
        public static ClientAgentMessage NewTCPConnect(AsyncSocket.ISocketContext item1, Message item2)
        {
            return new TCPConnect(item1, item2);
        }

        [DebuggerNonUserCode]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public bool IsTCPConnect
        {
            [DebuggerNonUserCode]
            get { return _tag == 1; }
        }

        /// <summary>
        /// Case 2 carries the ITCPClientAgent the message refers to.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.UnionCase, 2)]
        public static ClientAgentMessage NewTCPDisconnect(ITCPClientAgent item)
        {
            return new TCPDisconnect(item);
        }

        [DebuggerNonUserCode]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public bool IsTCPDisconnect
        {
            [DebuggerNonUserCode]
            get { return _tag == 2; }
        }

        /// <summary>
        /// Argument order differs from TCPConnect. Here the Message comes first and the send
        /// context second, and Item1 and Item2 keep that order.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.UnionCase, 3)]
        public static ClientAgentMessage NewProtocolMessage(Message item1, ISocketSendContext item2)
        {
            return new ProtocolMessage(item1, item2);
        }

        [DebuggerNonUserCode]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public bool IsProtocolMessage
        {
            [DebuggerNonUserCode]
            get { return _tag == 3; }
        }

        /// <summary>
        /// Case 4 carries only a Message, with no socket or send context attached.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.UnionCase, 4)]
        public static ClientAgentMessage NewSendProtocolMessage(Message item)
        {
            return new SendProtocolMessage(item);
        }

        [DebuggerNonUserCode]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public bool IsSendProtocolMessage
        {
            [DebuggerNonUserCode]
            get { return _tag == 4; }
        }

        /// <summary>
        /// Case 5 has no fields, so there is no subclass for it. Every read returns the same
        /// _unique_Timeout object, so comparing a reference with Timeout gives the same answer as
        /// IsTimeout.
        /// </summary>
        [DebuggerNonUserCode]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public static ClientAgentMessage Timeout
        {
            [CompilationMapping(SourceConstructFlags.UnionCase, 5)]
            get { return _unique_Timeout; }
        }

        /// <summary>
        /// The case number, from 0 to 5, fixed at construction. Tag, every Is* property and the tag
        /// check in Equals(object, IEqualityComparer) all read this value.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly int _tag;

        /// <summary>
        /// The constructor is internal, so only the nested cases and the Timeout singleton choose a
        /// tag. Outside code must go through the factories or the Timeout property.
        /// </summary>
        [DebuggerNonUserCode]
        internal ClientAgentMessage(int _tag)
        {
            this._tag = _tag;
        }

        [DebuggerNonUserCode]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public int Tag
        {
            [DebuggerNonUserCode]
            get { return _tag; }
        }

        [SpecialName]
        [DebuggerNonUserCode]
        internal object __DebugDisplay()
        {
            // Builds an F# format from "%+0.8A" and applies it to this instance. The
            // DebuggerDisplay attributes show this text rather than ToString.
            return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<ClientAgentMessage, string>>(new PrintfFormat<FSharpFunc<ClientAgentMessage, string>, Unit, string, string, string>("%+0.8A")).Invoke(this);
        }

        public override string ToString()
        {
            // Uses the same structured %+A formatting as __DebugDisplay, but without the 0.8
            // modifiers used for the debugger summary.
            return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<ClientAgentMessage, string>>(new PrintfFormat<FSharpFunc<ClientAgentMessage, string>, Unit, string, string, ClientAgentMessage>("%+A")).Invoke(this);
        }

        public sealed override int GetHashCode()
        {
            // Passes FSharp.Core's generic equality comparer. The plain hash therefore equals the
            // result of calling the comparer overload with that same comparer.
            return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }

        public int GetHashCode(IEqualityComparer comp)
        {
            // The hash comes from MessageComparers.HashClientAgentMessage, which receives the
            // caller's comparer. A null receiver hashes to 0.
            if (this != null)
            {
                return AgentWorkflows.MessageComparers.HashClientAgentMessage(comp, this, null);
            }
            else
            {
                return 0;
            }
        }

        public override sealed bool Equals(object obj)
        {
            // A null argument, or one that is not a ClientAgentMessage, yields false before any
            // field comparison.
            ClientAgentMessage other = obj as ClientAgentMessage;
            if (other != null)
            {
                // Forwards to the typed overload, so both equality entry points end in
                // MessageComparers.ClientAgentMessageEquals.
                return Equals(other);
            }
            else
            {
                return false;
            }
        }

        public bool Equals(object obj, IEqualityComparer comp)
        {
            if (this != null)
            {
                ClientAgentMessage other = obj as ClientAgentMessage;
                if (other != null)
                {
                    // The tags are compared first, so different cases are rejected cheaply. For
                    // example, a Shutdown (tag 0) against a TCPConnect (tag 1) returns false
                    // without calling ClientAgentMessageEqualWith.
                    if (_tag == other._tag)
                    {
                        return AgentWorkflows.MessageComparers.ClientAgentMessageEqualWith(this, other, comp, null);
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
            else
            {
                // A null receiver equals only a null argument.
                return !(obj != null);
            }
        }

        public bool Equals(ClientAgentMessage obj)
        {
            if (this != null)
            {
                if (obj != null)
                {
                    // Unlike the comparer overload, this overload does no tag check of its own.
                    // Telling the cases apart is left to ClientAgentMessageEquals.
                    return AgentWorkflows.MessageComparers.ClientAgentMessageEquals(this, obj, null);
                }
                else
                {
                    return false;
                }
            }
            else
            {
                // The same null rule applies here: null equals only null.
                return !(obj != null);
            }
        }

        /// <summary>
        /// Tag 0 case. Outside the assembly its single field is readable only through Item, and the
        /// debugger shows it through ShutdownDebugView.
        /// </summary>
        [Serializable]
        [SpecialName, DebuggerTypeProxy(typeof(ShutdownDebugView)), DebuggerDisplay("{__DebugDisplay(),nq}")]
        public class Shutdown : ClientAgentMessage
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly FSharpAsyncReplyChannel<Boolean> item;

            [DebuggerNonUserCode]
            internal Shutdown(FSharpAsyncReplyChannel<Boolean> item)
                : base(0)
            {
                // The channel must be kept as passed in, since replying on a different channel
                // object would not reach the waiting sender.
                this.item = item;
            }

            [CompilationMapping(SourceConstructFlags.Field, 0, 0)]
            [DebuggerNonUserCode]
            public FSharpAsyncReplyChannel<Boolean> Item
            {
                [DebuggerNonUserCode]
                get { return item; }
            }
        }

        /// <summary>
        /// Tag 1 case. The socket context and the Message stay paired in constructor order.
        /// </summary>
        [Serializable]
        [SpecialName, DebuggerTypeProxy(typeof(TCPConnectDebugView)), DebuggerDisplay("{__DebugDisplay(),nq}")]
        public class TCPConnect : ClientAgentMessage
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly AsyncSocket.ISocketContext item1;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly Message item2;

            [DebuggerNonUserCode]
            internal TCPConnect(AsyncSocket.ISocketContext item1, Message item2)
                : base(1)
            {
                // Both values are stored exactly as passed in. Nothing here checks either one for
                // null.
                this.item1 = item1;
                this.item2 = item2;
            }

            [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
            [DebuggerNonUserCode]
            public AsyncSocket.ISocketContext Item1
            {
                [DebuggerNonUserCode]
                get { return item1; }
            }

            [CompilationMapping(SourceConstructFlags.Field, 1, 1)]
            [DebuggerNonUserCode]
            public Message Item2
            {
                [DebuggerNonUserCode]
                get { return item2; }
            }
        }

        /// <summary>
        /// Tag 2 case, holding one agent reference.
        /// </summary>
        [Serializable]
        [SpecialName, DebuggerTypeProxy(typeof(TCPDisconnectDebugView)), DebuggerDisplay("{__DebugDisplay(),nq}")]
        public class TCPDisconnect : ClientAgentMessage
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly ITCPClientAgent item;

            [DebuggerNonUserCode]
            internal TCPDisconnect(ITCPClientAgent item)
                : base(2)
            {
                this.item = item;
            }

            [CompilationMapping(SourceConstructFlags.Field, 2, 0)]
            [DebuggerNonUserCode]
            public ITCPClientAgent Item
            {
                [DebuggerNonUserCode]
                get { return item; }
            }
        }

        /// <summary>
        /// Tag 3 case. Item1 is the Message and Item2 is the send context.
        /// </summary>
        [Serializable]
        [SpecialName, DebuggerTypeProxy(typeof(ProtocolMessageDebugView)), DebuggerDisplay("{__DebugDisplay(),nq}")]
        public class ProtocolMessage : ClientAgentMessage
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly Message item1;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly ISocketSendContext item2;

            [DebuggerNonUserCode]
            internal ProtocolMessage(Message item1, ISocketSendContext item2)
                : base(3)
            {
                this.item1 = item1;
                this.item2 = item2;
            }

            [CompilationMapping(SourceConstructFlags.Field, 3, 0)]
            [DebuggerNonUserCode]
            public Message Item1
            {
                [DebuggerNonUserCode]
                get { return item1; }
            }

            [CompilationMapping(SourceConstructFlags.Field, 3, 1)]
            [DebuggerNonUserCode]
            public ISocketSendContext Item2
            {
                [DebuggerNonUserCode]
                get { return item2; }
            }
        }

        /// <summary>
        /// Tag 4 case, holding a single Message.
        /// </summary>
        [Serializable]
        [SpecialName, DebuggerTypeProxy(typeof(SendProtocolMessageDebugView)), DebuggerDisplay("{__DebugDisplay(),nq}")]
        public class SendProtocolMessage : ClientAgentMessage
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly Message item;

            [DebuggerNonUserCode]
            internal SendProtocolMessage(Message item)
                : base(4)
            {
                this.item = item;
            }

            [CompilationMapping(SourceConstructFlags.Field, 4, 0)]
            [DebuggerNonUserCode]
            public Message Item
            {
                [DebuggerNonUserCode]
                get { return item; }
            }
        }

        /// <summary>
        /// Built directly on the base class with tag 5 when the type is initialized. This single
        /// object is shared by every read of Timeout.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly ClientAgentMessage _unique_Timeout = new ClientAgentMessage(5);

        [DebuggerNonUserCode]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public bool IsTimeout
        {
            // Reads Tag rather than _tag. Both return the same stored value, so the result matches
            // the other Is* properties.
            [DebuggerNonUserCode]
            get { return Tag == 5; }
        }

        /// <summary>
        /// Debugger proxy named in each case's DebuggerTypeProxy attribute. It reads the internal
        /// field directly and shows it under the same name as the public property.
        /// </summary>
        [SpecialName]
        internal class ShutdownDebugView
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal ClientAgentMessage.Shutdown _obj;

            [DebuggerNonUserCode]
            public ShutdownDebugView(ClientAgentMessage.Shutdown obj)
            {
                _obj = obj;
            }

            [CompilationMapping(SourceConstructFlags.Field, 0, 0)]
            [DebuggerNonUserCode]
            public FSharpAsyncReplyChannel<Boolean> Item
            {
                [DebuggerNonUserCode]
                get { return _obj.item; }
            }
        }

        /// <summary>
        /// Proxy for TCPConnect. It shows both fields in constructor order, socket context first.
        /// </summary>
        [SpecialName]
        internal class TCPConnectDebugView
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal ClientAgentMessage.TCPConnect _obj;

            [DebuggerNonUserCode]
            public TCPConnectDebugView(ClientAgentMessage.TCPConnect obj)
            {
                _obj = obj;
            }

            [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
            [DebuggerNonUserCode]
            public AsyncSocket.ISocketContext Item1
            {
                [DebuggerNonUserCode]
                get { return _obj.item1; }
            }

            [CompilationMapping(SourceConstructFlags.Field, 1, 1)]
            [DebuggerNonUserCode]
            public Message Item2
            {
                [DebuggerNonUserCode]
                get { return _obj.item2; }
            }
        }

        /// <summary>
        /// Proxy for TCPDisconnect. It shows the stored agent reference.
        /// </summary>
        [SpecialName]
        internal class TCPDisconnectDebugView
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal ClientAgentMessage.TCPDisconnect _obj;

            [DebuggerNonUserCode]
            public TCPDisconnectDebugView(ClientAgentMessage.TCPDisconnect obj)
            {
                _obj = obj;
            }

            [CompilationMapping(SourceConstructFlags.Field, 2, 0)]
            [DebuggerNonUserCode]
            public ITCPClientAgent Item
            {
                [DebuggerNonUserCode]
                get { return _obj.item; }
            }
        }

        /// <summary>
        /// Proxy for ProtocolMessage. It shows the Message as Item1 and the send context as Item2.
        /// </summary>
        [SpecialName]
        internal class ProtocolMessageDebugView
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal ClientAgentMessage.ProtocolMessage _obj;

            [DebuggerNonUserCode]
            public ProtocolMessageDebugView(ClientAgentMessage.ProtocolMessage obj)
            {
                _obj = obj;
            }

            [CompilationMapping(SourceConstructFlags.Field, 3, 0)]
            [DebuggerNonUserCode]
            public Message Item1
            {
                [DebuggerNonUserCode]
                get { return _obj.item1; }
            }

            [CompilationMapping(SourceConstructFlags.Field, 3, 1)]
            [DebuggerNonUserCode]
            public ISocketSendContext Item2
            {
                [DebuggerNonUserCode]
                get { return _obj.item2; }
            }
        }

        /// <summary>
        /// Proxy for SendProtocolMessage. It shows its one Message field.
        /// </summary>
        [SpecialName]
        internal class SendProtocolMessageDebugView
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal ClientAgentMessage.SendProtocolMessage _obj;

            [DebuggerNonUserCode]
            public SendProtocolMessageDebugView(ClientAgentMessage.SendProtocolMessage obj)
            {
                _obj = obj;
            }

            [CompilationMapping(SourceConstructFlags.Field, 4, 0)]
            [DebuggerNonUserCode]
            public Message Item
            {
                [DebuggerNonUserCode]
                get { return _obj.item; }
            }
        }
    }
}
