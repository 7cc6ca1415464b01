/*
 * Models the messages a peer agent can receive as a closed set of eight cases, each a nested
 * subclass carrying one payload and a fixed integer tag from 0 to 7. Callers build cases through
 * the New* factory methods, because the constructors are internal. A receiver tests the Is*
 * properties or Tag to pick a case, then casts to read Item. Equality checks the tag first and
 * hands the payload comparison to AgentWorkflows.MessageComparers, hashing goes straight to
 * MessageComparers, and ToString prints through the F# formatter.
 */
using System;
using System.Collections;
using AgentWorkflows;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;

namespace UdpKit.Master
{
    [Serializable]
    public abstract class PeerAgentMessage : IEquatable<PeerAgentMessage>, IStructuralEquatable
    {
        /// <summary>
        /// Case discriminator, set once by the constructor. The Is* properties and both equality
        /// paths compare against it, so each subclass must pass its own distinct value.
        /// </summary>
        internal readonly int _tag;

        /// <summary>
        /// Internal, so outside the assembly the factory methods are the only way to get an
        /// instance.
        /// </summary>
        internal PeerAgentMessage(int tag)
        {
            _tag = tag;
        }

        public int Tag => _tag;

        /// <summary>
        /// Each factory wraps its argument in the matching case. For example, NewHostUpdate(x)
        /// yields a HostUpdate whose Tag is 3 and whose Item is x.
        /// </summary>
        public static PeerAgentMessage NewProtocolMessage(UdpKit.Protocol.Message item) => new ProtocolMessage(item);
        public static PeerAgentMessage NewShutdown(FSharpAsyncReplyChannel<bool> item) => new Shutdown(item);
        public static PeerAgentMessage NewEndSession(UdpKit.Master.Messages.EndSession item) => new EndSession(item);
        public static PeerAgentMessage NewHostUpdate(UdpKit.Master.Messages.HostUpdate item) => new HostUpdate(item);
        public static PeerAgentMessage NewHostDisconnect(UdpKit.Master.Messages.HostDisconnect item) => new HostDisconnect(item);
        public static PeerAgentMessage NewReceivedCalleeConnectionAccept(UdpKit.Master.Messages.ReceivedCalleeConnectionAccept item) => new ReceivedCalleeConnectionAccept(item);
        public static PeerAgentMessage NewReceivedErrorTrigger(UdpKit.Master.Messages.ReceivedErrorTrigger item) => new ReceivedErrorTrigger(item);
        public static PeerAgentMessage NewICECandidateReceived(UdpKit.Master.Messages.ICECandidateReceived item) => new ICECandidateReceived(item);

        /// <summary>
        /// Each test is true for exactly one case: the one whose constructor passes that number to
        /// the base.
        /// </summary>
        public bool IsProtocolMessage => Tag == 0;
        public bool IsShutdown => Tag == 1;
        public bool IsEndSession => Tag == 2;
        public bool IsHostUpdate => Tag == 3;
        public bool IsHostDisconnect => Tag == 4;
        public bool IsReceivedCalleeConnectionAccept => Tag == 5;
        public bool IsReceivedErrorTrigger => Tag == 6;
        public bool IsICECandidateReceived => Tag == 7;

        public override string ToString()
        {
            // %+A is the F# structured format that prints the case together with its payload. The
            // format is built as a function from a message to a string, and that function is then
            // invoked on this.
            var format = new PrintfFormat<FSharpFunc<PeerAgentMessage, string>, Unit, string, string, PeerAgentMessage>("%+A");
            return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<PeerAgentMessage, string>>(format).Invoke(this);
        }

        /// <summary>
        /// Structural hash under a caller-supplied comparer, with all of the work done by
        /// MessageComparers.
        /// </summary>
        public int GetHashCode(IEqualityComparer comp)
        {
            return AgentWorkflows.MessageComparers.HashPeerAgentMessage(comp, this, null);
        }

        public sealed override int GetHashCode()
        {
            // Passes F#'s generic equality comparer, so the plain hash matches the structural hash
            // under that default.
            return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }

        public bool Equals(object obj, IEqualityComparer comp)
        {
            // Different tags mean different cases, so a tag mismatch returns false without calling
            // the payload comparer.
            if (obj is PeerAgentMessage other && _tag == other._tag)
            {
                return AgentWorkflows.MessageComparers.PeerAgentMessageEqualWith(this, other, comp, null);
            }
            return false;
        }

        public bool Equals(PeerAgentMessage obj)
        {
            // A null argument or a different case returns false before any payload comparison.
            if (obj != null && _tag == obj._tag)
            {
                return AgentWorkflows.MessageComparers.PeerAgentMessageEquals(this, obj, null);
            }
            return false;
        }

        public sealed override bool Equals(object obj)
        {
            if (obj is PeerAgentMessage other)
            {
                // Null and objects of other types fall through to false. Otherwise the typed
                // overload decides, which does not use a custom comparer.
                return Equals(other);
            }
            return false;
        }

        [Serializable]
        public class ProtocolMessage : PeerAgentMessage
        {
            /// <summary>
            /// Payload of case 0, exposed through Item.
            /// </summary>
            internal readonly UdpKit.Protocol.Message item;

            internal ProtocolMessage(UdpKit.Protocol.Message item) : base(0)
            {
                this.item = item;
            }

            public UdpKit.Protocol.Message Item => item;
        }

        [Serializable]
        public class Shutdown : PeerAgentMessage
        {
            /// <summary>
            /// Reply channel from the sender. The handler can send a bool back through it to the
            /// caller awaiting the shutdown.
            /// </summary>
            internal readonly FSharpAsyncReplyChannel<bool> item;

            internal Shutdown(FSharpAsyncReplyChannel<bool> item) : base(1)
            {
                this.item = item;
            }

            public FSharpAsyncReplyChannel<bool> Item => item;
        }

        [Serializable]
        public class EndSession : PeerAgentMessage
        {
            /// <summary>
            /// This nested class shares its name with the payload type, so the payload type is
            /// written with its full namespace.
            /// </summary>
            internal readonly UdpKit.Master.Messages.EndSession item;

            internal EndSession(UdpKit.Master.Messages.EndSession item) : base(2)
            {
                this.item = item;
            }

            public UdpKit.Master.Messages.EndSession Item => item;
        }

        [Serializable]
        public class HostUpdate : PeerAgentMessage
        {
            internal readonly UdpKit.Master.Messages.HostUpdate item;

            internal HostUpdate(UdpKit.Master.Messages.HostUpdate item) : base(3)
            {
                this.item = item;
            }

            public UdpKit.Master.Messages.HostUpdate Item => item;
        }

        [Serializable]
        public class HostDisconnect : PeerAgentMessage
        {
            internal readonly UdpKit.Master.Messages.HostDisconnect item;

            internal HostDisconnect(UdpKit.Master.Messages.HostDisconnect item) : base(4)
            {
                this.item = item;
            }

            public UdpKit.Master.Messages.HostDisconnect Item => item;
        }

        [Serializable]
        public class ReceivedCalleeConnectionAccept : PeerAgentMessage
        {
            internal readonly UdpKit.Master.Messages.ReceivedCalleeConnectionAccept item;

            internal ReceivedCalleeConnectionAccept(UdpKit.Master.Messages.ReceivedCalleeConnectionAccept item) : base(5)
            {
                this.item = item;
            }

            public UdpKit.Master.Messages.ReceivedCalleeConnectionAccept Item => item;
        }

        [Serializable]
        public class ReceivedErrorTrigger : PeerAgentMessage
        {
            internal readonly UdpKit.Master.Messages.ReceivedErrorTrigger item;

            internal ReceivedErrorTrigger(UdpKit.Master.Messages.ReceivedErrorTrigger item) : base(6)
            {
                this.item = item;
            }

            public UdpKit.Master.Messages.ReceivedErrorTrigger Item => item;
        }

        [Serializable]
        public class ICECandidateReceived : PeerAgentMessage
        {
            internal readonly UdpKit.Master.Messages.ICECandidateReceived item;

            internal ICECandidateReceived(UdpKit.Master.Messages.ICECandidateReceived item) : base(7)
            {
                this.item = item;
            }

            public UdpKit.Master.Messages.ICECandidateReceived Item => item;
        }
    }
}
