/*
 * Computes structural hash codes and equality for three tagged message unions: MasterAgentMessage,
 * PeerAgentMessage and ClientAgentMessage. Each helper switches on the value's Tag and casts it to
 * the matching case to reach its fields. Each union gets three helpers: a hash that takes an
 * IEqualityComparer, an equality that takes the same comparer, and an equality built on F#'s ER
 * (equivalence-relation) intrinsics, which take no comparer. Each hash seeds a running value with
 * the case tag and folds in every field with one shift-and-add step, so equal values hash alike as
 * long as the field hashes agree with the field equalities. Each equality checks fields in
 * declaration order and stops at the first mismatch, and no state is kept between calls.
 */
using System;
using System.Collections;
using static AsyncSocket;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using UdpKit.Master;
using UdpKit.Protocol;
using HashCompare = Microsoft.FSharp.Core.LanguagePrimitives.HashCompare;

namespace AgentWorkflows
{
        /// <summary>
        /// Holds no fields, so every helper works only from the arguments it is given.
        /// </summary>
        internal static class MessageComparers
        {
            /// <summary>
            /// Picks the case by Tag and seeds with it, then folds in fields from the last to the
            /// first. For SocketPacket the order is item3, item2, item1. Any tag other than 1 to 3
            /// falls to the Shutdown branch with seed 0. comp is handed down to every field hash,
            /// so a caller's comparer reaches nested values.
            /// </summary>
            internal static int HashMasterAgentMessage(IEqualityComparer comp, MasterAgentMessage @this, Unit unitVar)
            {
                int hash = 0;
                switch (@this.Tag)
                {
                    case 1:
                    {
                        MasterAgentMessage.SocketPacket socketPacket = (MasterAgentMessage.SocketPacket)@this;
                        hash = 1;
                        // Each step mixes with a golden-ratio constant plus shifted copies of the
                        // running value, and the int arithmetic wraps on overflow. For a seed of
                        // 1: (1 << 6) + (1 >> 2) = 64 + 0 = 64, so hash = -1640531527 + hash(item3)
                        // + 64.
                        hash = -1640531527 + (HashCompare.GenericHashWithComparerIntrinsic<ISocketSendContext>(comp, socketPacket.item3) + ((hash << 6) + (hash >> 2)));
                        // item2 is added as a plain integer and does not go through comp.
                        hash = -1640531527 + (socketPacket.item2 + ((hash << 6) + (hash >> 2)));
                        // item1 is a byte array, and F#'s generic hash hashes an array by its
                        // contents rather than by reference.
                        hash = -1640531527 + (HashCompare.GenericHashWithComparerIntrinsic<byte[]>(comp, socketPacket.item1) + ((hash << 6) + (hash >> 2)));
                        return hash;
                    }
                    // Seed 2 gives a first shift term of (2 << 6) + (2 >> 2) = 128 + 0 = 128.
                    // Fields then go in from item4 down to item1.
                    case 2:
                    {
                        MasterAgentMessage.TCPConnection tcpConnection = (MasterAgentMessage.TCPConnection)@this;
                        hash = 2;
                        hash = -1640531527 + (HashCompare.GenericHashWithComparerIntrinsic<Guid>(comp, tcpConnection.item4) + ((hash << 6) + (hash >> 2)));
                        hash = -1640531527 + (tcpConnection.item3 + ((hash << 6) + (hash >> 2)));
                        hash = -1640531527 + (HashCompare.GenericHashWithComparerIntrinsic<byte[]>(comp, tcpConnection.item2) + ((hash << 6) + (hash >> 2)));
                        // item1 is folded in last. Because each step shifts the earlier total left
                        // by 6, the same field values in another order would give a different
                        // hash.
                        hash = -1640531527 + (HashCompare.GenericHashWithComparerIntrinsic<AsyncSocket.ISocketContext>(comp, tcpConnection.item1) + ((hash << 6) + (hash >> 2)));
                        return hash;
                    }
                    // Seed 3 gives (3 << 6) + (3 >> 2) = 192 + 0, so the result is -1640531527 +
                    // hash(item) + 192.
                    case 3:
                    {
                        MasterAgentMessage.ShutDownClient shutDownClient = (MasterAgentMessage.ShutDownClient)@this;
                        hash = 3;
                        hash = -1640531527 + (HashCompare.GenericHashWithComparerIntrinsic<Guid>(comp, shutDownClient.item) + ((hash << 6) + (hash >> 2)));
                        return hash;
                    }
                    // Shutdown takes seed 0, so its shift term is 0 and the result is just
                    // -1640531527 plus the reply channel's hash.
                    default:
                    {
                        MasterAgentMessage.Shutdown shutdown = (MasterAgentMessage.Shutdown)@this;
                        hash = 0;
                        hash = -1640531527 + (HashCompare.GenericHashWithComparerIntrinsic<FSharpAsyncReplyChannel<bool>>(comp, shutdown.item) + ((hash << 6) + (hash >> 2)));
                        return hash;
                    }
                }
            }

            internal static bool MasterAgentMessageEqualWith(
              MasterAgentMessage @this,
              MasterAgentMessage that,
              IEqualityComparer comp, Unit unitVar)
            {
                switch (@this.Tag)
                {
                    case 1:
                    {
                        MasterAgentMessage.SocketPacket socketPacket1 = (MasterAgentMessage.SocketPacket)@this;
                        MasterAgentMessage.SocketPacket socketPacket2 = (MasterAgentMessage.SocketPacket)that;
                        // Checks go item1, item2, item3, and the first mismatch returns false
                        // without looking at later fields. The byte arrays are compared element by
                        // element.
                        if (HashCompare.GenericEqualityWithComparerIntrinsic<byte[]>(comp, socketPacket1.item1, socketPacket2.item1))
                        {
                            // The integer item2 is compared with plain ==, not through comp.
                            if (socketPacket1.item2 == socketPacket2.item2)
                                return HashCompare.GenericEqualityWithComparerIntrinsic<ISocketSendContext>(comp, socketPacket1.item3, socketPacket2.item3);
                            return false;
                        }
                        return false;
                    }
                    case 2:
                    {
                        MasterAgentMessage.TCPConnection tcpConnection1 = (MasterAgentMessage.TCPConnection)@this;
                        MasterAgentMessage.TCPConnection tcpConnection2 = (MasterAgentMessage.TCPConnection)that;
                        // There are four nested checks: socket context, then bytes, then the
                        // integer, then the Guid. All four must pass for true.
                        if (HashCompare.GenericEqualityWithComparerIntrinsic<AsyncSocket.ISocketContext>(comp, tcpConnection1.item1, tcpConnection2.item1))
                        {
                            if (HashCompare.GenericEqualityWithComparerIntrinsic<byte[]>(comp, tcpConnection1.item2, tcpConnection2.item2))
                            {
                                if (tcpConnection1.item3 == tcpConnection2.item3)
                                    return HashCompare.GenericEqualityWithComparerIntrinsic<Guid>(comp, tcpConnection1.item4, tcpConnection2.item4);
                                return false;
                            }
                            return false;
                        }
                        return false;
                    }
                    case 3:
                    {
                        MasterAgentMessage.ShutDownClient shutDownClient1 = (MasterAgentMessage.ShutDownClient)@this;
                        MasterAgentMessage.ShutDownClient shutDownClient2 = (MasterAgentMessage.ShutDownClient)that;
                        // ShutDownClient carries only a Guid, so that comparison alone is the
                        // result.
                        return HashCompare.GenericEqualityWithComparerIntrinsic<Guid>(comp, shutDownClient1.item, shutDownClient2.item);
                    }
                    // Any tag other than 1 to 3 is treated as Shutdown, and the two reply channels
                    // are compared with generic equality.
                    default:
                    {
                        MasterAgentMessage.Shutdown shutdown1 = (MasterAgentMessage.Shutdown)@this;
                        MasterAgentMessage.Shutdown shutdown2 = (MasterAgentMessage.Shutdown)that;
                        return HashCompare.GenericEqualityWithComparerIntrinsic<FSharpAsyncReplyChannel<bool>>(comp, shutdown1.item, shutdown2.item);
                    }
                }
            }

            internal static bool MasterAgentMessageEquals(MasterAgentMessage @this, MasterAgentMessage obj, Unit unitVar)
            {
                switch (@this.Tag)
                {
                    case 1:
                    {
                        MasterAgentMessage.SocketPacket socketPacket1 = (MasterAgentMessage.SocketPacket)@this;
                        MasterAgentMessage.SocketPacket socketPacket2 = (MasterAgentMessage.SocketPacket)obj;
                        // Byte arrays are compared by content. A mismatch here ends the check
                        // before item2 and item3 are read.
                        if (HashCompare.GenericEqualityERIntrinsic<byte[]>(socketPacket1.item1, socketPacket2.item1))
                        {
                            if (socketPacket1.item2 == socketPacket2.item2)
                                return HashCompare.GenericEqualityERIntrinsic<ISocketSendContext>(socketPacket1.item3, socketPacket2.item3);
                            return false;
                        }
                        return false;
                    }
                    case 2:
                    {
                        MasterAgentMessage.TCPConnection tcpConnection1 = (MasterAgentMessage.TCPConnection)@this;
                        MasterAgentMessage.TCPConnection tcpConnection2 = (MasterAgentMessage.TCPConnection)obj;
                        // The checks follow the same order as the comparer version (context,
                        // bytes, integer, Guid), so both versions reject a pair at the same field.
                        if (HashCompare.GenericEqualityERIntrinsic<AsyncSocket.ISocketContext>(tcpConnection1.item1, tcpConnection2.item1))
                        {
                            if (HashCompare.GenericEqualityERIntrinsic<byte[]>(tcpConnection1.item2, tcpConnection2.item2))
                            {
                                if (tcpConnection1.item3 == tcpConnection2.item3)
                                    return HashCompare.GenericEqualityERIntrinsic<Guid>(tcpConnection1.item4, tcpConnection2.item4);
                                return false;
                            }
                            return false;
                        }
                        return false;
                    }
                    case 3:
                    {
                        MasterAgentMessage.ShutDownClient shutDownClient1 = (MasterAgentMessage.ShutDownClient)@this;
                        MasterAgentMessage.ShutDownClient shutDownClient2 = (MasterAgentMessage.ShutDownClient)obj;
                        // A single Guid decides equality for ShutDownClient.
                        return HashCompare.GenericEqualityERIntrinsic<Guid>(shutDownClient1.item, shutDownClient2.item);
                    }
                    default:
                    {
                        // This is the Shutdown fallback for any other tag, comparing the reply
                        // channels.
                        MasterAgentMessage.Shutdown shutdown1 = (MasterAgentMessage.Shutdown)@this;
                        MasterAgentMessage.Shutdown shutdown2 = (MasterAgentMessage.Shutdown)obj;
                        return HashCompare.GenericEqualityERIntrinsic<FSharpAsyncReplyChannel<bool>>(shutdown1.item, shutdown2.item);
                    }
                }
            }

            /// <summary>
            /// Each of tags 1 to 7 carries one field, and anything else is hashed as
            /// ProtocolMessage with seed 0. Cases 2 to 7 call the field's own GetHashCode(comp), so
            /// those item types supply their own comparer-aware hash. Cases 1 and the default
            /// instead use F#'s generic hash.
            /// </summary>
            internal static int HashPeerAgentMessage(IEqualityComparer comp, PeerAgentMessage @this, Unit unitVar)
            {
                int hash = 0;
                switch (@this.Tag)
                {
                    // Seed 1 gives (1 << 6) + (1 >> 2) = 64, so Shutdown hashes to -1640531527 +
                    // hash(channel) + 64.
                    case 1:
                        hash = 1;
                        hash = -1640531527 + (HashCompare.GenericHashWithComparerIntrinsic<FSharpAsyncReplyChannel<bool>>(comp, ((PeerAgentMessage.Shutdown)@this).item) + ((hash << 6) + (hash >> 2)));
                        return hash;
                    // Seed 2 adds 128 on top of the item's own comparer-aware hash.
                    case 2:
                        hash = 2;
                        hash = -1640531527 + (((PeerAgentMessage.EndSession)@this).item.GetHashCode(comp) + ((hash << 6) + (hash >> 2)));
                        return hash;
                    case 3:
                        hash = 3;
                        hash = -1640531527 + (((PeerAgentMessage.HostUpdate)@this).item.GetHashCode(comp) + ((hash << 6) + (hash >> 2)));
                        return hash;
                    // Seed 4 gives (4 << 6) + (4 >> 2) = 256 + 1 = 257.
                    case 4:
                        hash = 4;
                        hash = -1640531527 + (((PeerAgentMessage.HostDisconnect)@this).item.GetHashCode(comp) + ((hash << 6) + (hash >> 2)));
                        return hash;
                    case 5:
                        hash = 5;
                        hash = -1640531527 + (((PeerAgentMessage.ReceivedCalleeConnectionAccept)@this).item.GetHashCode(comp) + ((hash << 6) + (hash >> 2)));
                        return hash;
                    // Seed 6 gives 384 + 1 = 385.
                    case 6:
                        hash = 6;
                        hash = -1640531527 + (((PeerAgentMessage.ReceivedErrorTrigger)@this).item.GetHashCode(comp) + ((hash << 6) + (hash >> 2)));
                        return hash;
                    // Seed 7 gives 448 + 1 = 449.
                    case 7:
                        hash = 7;
                        hash = -1640531527 + (((PeerAgentMessage.ICECandidateReceived)@this).item.GetHashCode(comp) + ((hash << 6) + (hash >> 2)));
                        return hash;
                    // Seed 0 adds nothing, so ProtocolMessage hashes to -1640531527 plus the
                    // Message hash.
                    default:
                        hash = 0;
                        hash = -1640531527 + (HashCompare.GenericHashWithComparerIntrinsic<Message>(comp, ((PeerAgentMessage.ProtocolMessage)@this).item) + ((hash << 6) + (hash >> 2)));
                        return hash;
                }
            }

            /// <summary>
            /// Every case has a single field, so each result is that field's comparison alone. As
            /// with the other comparer-based helpers, the cast of that assumes the caller has
            /// already matched the tags.
            /// </summary>
            internal static bool PeerAgentMessageEqualWith(
              PeerAgentMessage @this,
              PeerAgentMessage that,
              IEqualityComparer comp, Unit unitVar)
            {
                switch (@this.Tag)
                {
                    case 1:
                        // The Shutdown reply channels go through F#'s generic equality with comp.
                        return HashCompare.GenericEqualityWithComparerIntrinsic<FSharpAsyncReplyChannel<bool>>(comp, ((PeerAgentMessage.Shutdown)@this).item, ((PeerAgentMessage.Shutdown)that).item);
                    case 2:
                        // Cases 2 to 7 pass the other item as object to the Equals(object,
                        // IEqualityComparer) overload, which lets the item type compare itself
                        // using comp.
                        return ((PeerAgentMessage.EndSession)@this).item.Equals((object)((PeerAgentMessage.EndSession)that).item, comp);
                    case 3:
                        return ((PeerAgentMessage.HostUpdate)@this).item.Equals((object)((PeerAgentMessage.HostUpdate)that).item, comp);
                    case 4:
                        return ((PeerAgentMessage.HostDisconnect)@this).item.Equals((object)((PeerAgentMessage.HostDisconnect)that).item, comp);
                    case 5:
                        return ((PeerAgentMessage.ReceivedCalleeConnectionAccept)@this).item.Equals((object)((PeerAgentMessage.ReceivedCalleeConnectionAccept)that).item, comp);
                    case 6:
                        return ((PeerAgentMessage.ReceivedErrorTrigger)@this).item.Equals((object)((PeerAgentMessage.ReceivedErrorTrigger)that).item, comp);
                    case 7:
                        return ((PeerAgentMessage.ICECandidateReceived)@this).item.Equals((object)((PeerAgentMessage.ICECandidateReceived)that).item, comp);
                    default:
                        // This is the fallback for any other tag, treated as ProtocolMessage and
                        // compared as a Message through comp.
                        return HashCompare.GenericEqualityWithComparerIntrinsic<Message>(comp, ((PeerAgentMessage.ProtocolMessage)@this).item, ((PeerAgentMessage.ProtocolMessage)that).item);
                }
            }

            /// <summary>
            /// Cases 2 to 7 call the item's one-argument Equals with no comparer, so those item
            /// types decide equality by their own default rules. Cases 1 and the default use the ER
            /// intrinsics. Tags must match beforehand.
            /// </summary>
            internal static bool PeerAgentMessageEquals(PeerAgentMessage @this, PeerAgentMessage obj, Unit unitVar)
            {
                switch (@this.Tag)
                {
                    case 1:
                        return HashCompare.GenericEqualityERIntrinsic<FSharpAsyncReplyChannel<bool>>(((PeerAgentMessage.Shutdown)@this).item, ((PeerAgentMessage.Shutdown)obj).item);
                    case 2:
                        return ((PeerAgentMessage.EndSession)@this).item.Equals(((PeerAgentMessage.EndSession)obj).item);
                    case 3:
                        return ((PeerAgentMessage.HostUpdate)@this).item.Equals(((PeerAgentMessage.HostUpdate)obj).item);
                    case 4:
                        return ((PeerAgentMessage.HostDisconnect)@this).item.Equals(((PeerAgentMessage.HostDisconnect)obj).item);
                    case 5:
                        return ((PeerAgentMessage.ReceivedCalleeConnectionAccept)@this).item.Equals(((PeerAgentMessage.ReceivedCalleeConnectionAccept)obj).item);
                    case 6:
                        return ((PeerAgentMessage.ReceivedErrorTrigger)@this).item.Equals(((PeerAgentMessage.ReceivedErrorTrigger)obj).item);
                    case 7:
                        return ((PeerAgentMessage.ICECandidateReceived)@this).item.Equals(((PeerAgentMessage.ICECandidateReceived)obj).item);
                    default:
                        // The fallback ProtocolMessage compares its Message with ER equality.
                        return HashCompare.GenericEqualityERIntrinsic<Message>(((PeerAgentMessage.ProtocolMessage)@this).item, ((PeerAgentMessage.ProtocolMessage)obj).item);
                }
            }

            /// <summary>
            /// Unlike the other two hashes, Shutdown is matched here as tag 0, and tags 1 to 4 are
            /// the other cases that carry fields. Any remaining tag belongs to a case with no
            /// fields and hashes to the tag itself.
            /// </summary>
            internal static int HashClientAgentMessage(IEqualityComparer comp, ClientAgentMessage @this, Unit unitVar)
            {
                int hash = 0;
                switch (@this.Tag)
                {
                    // Seed 0 makes the shift term 0, so Shutdown hashes to -1640531527 plus the
                    // reply channel's hash.
                    case 0:
                    {
                        ClientAgentMessage.Shutdown shutdown = (ClientAgentMessage.Shutdown)@this;
                        hash = 0;
                        hash = -1640531527 + (HashCompare.GenericHashWithComparerIntrinsic<FSharpAsyncReplyChannel<bool>>(comp, shutdown.item) + ((hash << 6) + (hash >> 2)));
                        return hash;
                    }
                    // Seed 1 gives a first shift term of 64. item2 (the Message) goes in first,
                    // then item1 (the socket context).
                    case 1:
                    {
                        ClientAgentMessage.TCPConnect tcpConnect = (ClientAgentMessage.TCPConnect)@this;
                        hash = 1;
                        hash = -1640531527 + (HashCompare.GenericHashWithComparerIntrinsic<Message>(comp, tcpConnect.item2) + ((hash << 6) + (hash >> 2)));
                        hash = -1640531527 + (HashCompare.GenericHashWithComparerIntrinsic<AsyncSocket.ISocketContext>(comp, tcpConnect.item1) + ((hash << 6) + (hash >> 2)));
                        return hash;
                    }
                    case 2:
                    {
                        ClientAgentMessage.TCPDisconnect tcpDisconnect = (ClientAgentMessage.TCPDisconnect)@this;
                        hash = 2;
                        hash = -1640531527 + (HashCompare.GenericHashWithComparerIntrinsic<ITCPClientAgent>(comp, tcpDisconnect.item) + ((hash << 6) + (hash >> 2)));
                        return hash;
                    }
                    // Seed 3 gives 192 for the first step. The send context is folded in before
                    // the Message.
                    case 3:
                    {
                        ClientAgentMessage.ProtocolMessage protocolMessage = (ClientAgentMessage.ProtocolMessage)@this;
                        hash = 3;
                        hash = -1640531527 + (HashCompare.GenericHashWithComparerIntrinsic<ISocketSendContext>(comp, protocolMessage.item2) + ((hash << 6) + (hash >> 2)));
                        hash = -1640531527 + (HashCompare.GenericHashWithComparerIntrinsic<Message>(comp, protocolMessage.item1) + ((hash << 6) + (hash >> 2)));
                        return hash;
                    }
                    // Seed 4 gives (4 << 6) + (4 >> 2) = 257.
                    case 4:
                    {
                        ClientAgentMessage.SendProtocolMessage sendProtocolMessage = (ClientAgentMessage.SendProtocolMessage)@this;
                        hash = 4;
                        hash = -1640531527 + (HashCompare.GenericHashWithComparerIntrinsic<Message>(comp, sendProtocolMessage.item) + ((hash << 6) + (hash >> 2)));
                        return hash;
                    }
                    // There are no fields to mix, so the raw tag is returned without the
                    // golden-ratio step. This keeps fieldless cases with different tags apart, and
                    // fieldless values with the same tag hash alike.
                    default:
                        return @this._tag;
                }
            }

            /// <summary>
            /// Tag agreement is the caller's job here, as with the other comparer-based helpers.
            /// Fieldless cases reach the default branch and compare as equal.
            /// </summary>
            internal static bool ClientAgentMessageEqualWith(
              ClientAgentMessage @this,
              ClientAgentMessage that,
              IEqualityComparer comp, Unit unitVar)
            {
                switch (@this.Tag)
                {
                    case 0:
                    {
                        ClientAgentMessage.Shutdown shutdown1 = (ClientAgentMessage.Shutdown)@this;
                        ClientAgentMessage.Shutdown shutdown2 = (ClientAgentMessage.Shutdown)that;
                        return HashCompare.GenericEqualityWithComparerIntrinsic<FSharpAsyncReplyChannel<bool>>(comp, shutdown1.item, shutdown2.item);
                    }
                    case 1:
                    {
                        ClientAgentMessage.TCPConnect tcpConnect1 = (ClientAgentMessage.TCPConnect)@this;
                        ClientAgentMessage.TCPConnect tcpConnect2 = (ClientAgentMessage.TCPConnect)that;
                        // The socket context is checked first, and the Message is compared only
                        // when the contexts match.
                        if (HashCompare.GenericEqualityWithComparerIntrinsic<AsyncSocket.ISocketContext>(comp, tcpConnect1.item1, tcpConnect2.item1))
                            return HashCompare.GenericEqualityWithComparerIntrinsic<Message>(comp, tcpConnect1.item2, tcpConnect2.item2);
                        return false;
                    }
                    case 2:
                    {
                        ClientAgentMessage.TCPDisconnect tcpDisconnect1 = (ClientAgentMessage.TCPDisconnect)@this;
                        ClientAgentMessage.TCPDisconnect tcpDisconnect2 = (ClientAgentMessage.TCPDisconnect)that;
                        return HashCompare.GenericEqualityWithComparerIntrinsic<ITCPClientAgent>(comp, tcpDisconnect1.item, tcpDisconnect2.item);
                    }
                    case 3:
                    {
                        ClientAgentMessage.ProtocolMessage protocolMessage1 = (ClientAgentMessage.ProtocolMessage)@this;
                        ClientAgentMessage.ProtocolMessage protocolMessage2 = (ClientAgentMessage.ProtocolMessage)that;
                        // The Message comes first and the send context second, which is the
                        // reverse of the order in which the hash folds them in. Either way, both
                        // fields must agree.
                        if (HashCompare.GenericEqualityWithComparerIntrinsic<Message>(comp, protocolMessage1.item1, protocolMessage2.item1))
                            return HashCompare.GenericEqualityWithComparerIntrinsic<ISocketSendContext>(comp, protocolMessage1.item2, protocolMessage2.item2);
                        return false;
                    }
                    case 4:
                    {
                        ClientAgentMessage.SendProtocolMessage sendProtocolMessage1 = (ClientAgentMessage.SendProtocolMessage)@this;
                        ClientAgentMessage.SendProtocolMessage sendProtocolMessage2 = (ClientAgentMessage.SendProtocolMessage)that;
                        return HashCompare.GenericEqualityWithComparerIntrinsic<Message>(comp, sendProtocolMessage1.item, sendProtocolMessage2.item);
                    }
                    // Cases with no fields have nothing left to compare once the tags match, so
                    // the result is true.
                    default:
                        return true;
                }
            }

            /// <summary>
            /// Unlike every other equality helper here, this one checks the case itself before
            /// casting.
            /// </summary>
            internal static bool ClientAgentMessageEquals(ClientAgentMessage @this, ClientAgentMessage obj, Unit unitVar)
            {
                // Reads the raw _tag fields of both values. When they differ, the method returns
                // false without reaching any cast.
                int thisTag = @this._tag;
                int objTag = obj._tag;
                if (thisTag == objTag)
                {
                    // The branch is chosen from @this alone, and obj is safe to cast to the same
                    // case because the guard above has already matched the tags.
                    switch (@this.Tag)
                    {
                        case 0:
                        {
                            ClientAgentMessage.Shutdown shutdown1 = (ClientAgentMessage.Shutdown)@this;
                            ClientAgentMessage.Shutdown shutdown2 = (ClientAgentMessage.Shutdown)obj;
                            return HashCompare.GenericEqualityERIntrinsic<FSharpAsyncReplyChannel<bool>>(shutdown1.item, shutdown2.item);
                        }
                        case 1:
                        {
                            ClientAgentMessage.TCPConnect tcpConnect1 = (ClientAgentMessage.TCPConnect)@this;
                            ClientAgentMessage.TCPConnect tcpConnect2 = (ClientAgentMessage.TCPConnect)obj;
                            if (HashCompare.GenericEqualityERIntrinsic<AsyncSocket.ISocketContext>(tcpConnect1.item1, tcpConnect2.item1))
                                return HashCompare.GenericEqualityERIntrinsic<Message>(tcpConnect1.item2, tcpConnect2.item2);
                            return false;
                        }
                        case 2:
                        {
                            ClientAgentMessage.TCPDisconnect tcpDisconnect1 = (ClientAgentMessage.TCPDisconnect)@this;
                            ClientAgentMessage.TCPDisconnect tcpDisconnect2 = (ClientAgentMessage.TCPDisconnect)obj;
                            return HashCompare.GenericEqualityERIntrinsic<ITCPClientAgent>(tcpDisconnect1.item, tcpDisconnect2.item);
                        }
                        case 3:
                        {
                            ClientAgentMessage.ProtocolMessage protocolMessage1 = (ClientAgentMessage.ProtocolMessage)@this;
                            ClientAgentMessage.ProtocolMessage protocolMessage2 = (ClientAgentMessage.ProtocolMessage)obj;
                            if (HashCompare.GenericEqualityERIntrinsic<Message>(protocolMessage1.item1, protocolMessage2.item1))
                                return HashCompare.GenericEqualityERIntrinsic<ISocketSendContext>(protocolMessage1.item2, protocolMessage2.item2);
                            return false;
                        }
                        case 4:
                        {
                            ClientAgentMessage.SendProtocolMessage sendProtocolMessage1 = (ClientAgentMessage.SendProtocolMessage)@this;
                            ClientAgentMessage.SendProtocolMessage sendProtocolMessage2 = (ClientAgentMessage.SendProtocolMessage)obj;
                            return HashCompare.GenericEqualityERIntrinsic<Message>(sendProtocolMessage1.item, sendProtocolMessage2.item);
                        }
                        // A matching fieldless case counts as equal.
                        default:
                            return true;
                    }
                }
                // Reached only when the two tags differ.
                return false;
            }
        }
}
