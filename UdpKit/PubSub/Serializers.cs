/*
 * Registers protobuf-net surrogates so network endpoints and the F# EventQueueMessage union can be
 * serialized. BuildSerializers runs its two registration steps under a lock, guarded by the shared
 * SerializerState flag. The endpoint step routes EndPoint and UdpEndPoint through
 * EndPointSurrogate. The union step routes each case through EventQueueMessageSurrogate. That
 * surrogate turns a case into an integer code plus a byte payload, and turns a code back into a
 * message with a matching decoder. ChannelBuilder separately derives channel names from Guids.
 */
namespace UdpKit.PubSub
{
    using System;
    using System.Linq;
    using System.Text;
    using System.Net;
    using Microsoft.FSharp.Core;
    using ProtoBuf.Meta;
    using UdpKit.PubSub.Messages;
    using EventQueueHelpers;


    [ProtoBuf.ProtoContract]
    [Serializable]
    public class EventQueueMessageSurrogate
    {
        /// <summary>
        /// The conversion operators read and write these backing fields directly, and the public
        /// properties expose them as protobuf fields 1 and 2.
        /// </summary>
        internal int MessageTypeValue;

        internal byte[] DataBytes;

        [ProtoBuf.ProtoMember(1)]
        public int MessageType
        {
            get { return MessageTypeValue; }
            set { MessageTypeValue = value; }
        }

        [ProtoBuf.ProtoMember(2)]
        public byte[] Data
        {
            get { return DataBytes; }
            set { DataBytes = value; }
        }

        /// <summary>
        /// Encodes a union case as a code and a payload. The host cases carry the host Guid's 16
        /// bytes, the health check carries the UTF-8 channel name, and the health result carries
        /// BitConverter bytes of its flag. All other cases carry the case's own Serialize bytes. A
        /// null message yields a null surrogate, and an unmatched case throws ArgumentException.
        /// </summary>
        public static implicit operator EventQueueMessageSurrogate(EventQueueMessage eventQueueMessage)
        {
            if (eventQueueMessage is null)
            {
                return null;
            }

            Tuple<int, byte[]> encoded;
            switch (eventQueueMessage)
            {
                case EventQueueMessage.HostUpdated host:
                    // For example, a HostUpdated message becomes code 1 with Data set to the
                    // 16-byte array of its hostId.
                    encoded = Tuple.Create(1, host.Item.hostId.ToByteArray());
                    break;
                case EventQueueMessage.HostDisconnect host:
                    encoded = Tuple.Create(2, host.Item.hostId.ToByteArray());
                    break;
                case EventQueueMessage.CallerConnectionInitiation data:
                    encoded = Tuple.Create(3, data.Item.Serialize);
                    break;
                case EventQueueMessage.CalleeConnectionAccept data:
                    encoded = Tuple.Create(4, data.Item.Serialize);
                    break;
                case EventQueueMessage.ICECandidateSend data:
                    encoded = Tuple.Create(5, data.Item.Serialize);
                    break;
                case EventQueueMessage.RelayClientError data:
                    encoded = Tuple.Create(6, data.Item.Serialize);
                    break;
                case EventQueueMessage.EndSession data:
                    encoded = Tuple.Create(8, data.Item.Serialize);
                    break;
                case EventQueueMessage.PushCallNotification data:
                    encoded = Tuple.Create(9, data.Item.Serialize);
                    break;
                case EventQueueMessage.PushCallCancelNotification data:
                    encoded = Tuple.Create(10, data.Item.Serialize);
                    break;
                case EventQueueMessage.PushServiceHealthCheck data:
                    encoded = Tuple.Create(11, Encoding.UTF8.GetBytes(data.Item.ChannelName));
                    break;
                case EventQueueMessage.PushServiceHealthCheckResult data:
                    encoded = Tuple.Create(12, BitConverter.GetBytes(data.Item.SuccessFlag));
                    break;
                default:
                    throw new ArgumentException("Invalid EventQueueMessage type");
            }

            var surrogate = new EventQueueMessageSurrogate();
            surrogate.MessageTypeValue = encoded.Item1;
            surrogate.DataBytes = encoded.Item2;
            return surrogate;
        }

        /// <summary>
        /// Picks a decoder by the code written by the operator above and invokes it on Data. The
        /// codes in both switches must pair one to one, so changing a number in only one of them
        /// breaks round trips for messages encoded earlier. An unrecognized code throws
        /// ArgumentException.
        /// </summary>
        public static implicit operator EventQueueMessage(EventQueueMessageSurrogate messageSurrogate)
        {
            FSharpFunc<byte[], EventQueueMessage> decoder;
            switch (messageSurrogate.MessageTypeValue)
            {
                case 1: decoder = new EventQueueComparers.HostUpdatedDecoder(); break;
                case 2: decoder = new EventQueueComparers.HostDisconnectDecoder(); break;
                case 3: decoder = new EventQueueComparers.CallerConnectionInitiationDecoder(); break;
                case 4: decoder = new EventQueueComparers.CalleeConnectionAcceptDecoder(); break;
                case 5: decoder = new EventQueueComparers.ICECandidateSendDecoder(); break;
                case 6: decoder = new EventQueueComparers.RelayClientErrorDecoder(); break;
                case 8: decoder = new EventQueueComparers.EndSessionDecoder(); break;
                case 9: decoder = new EventQueueComparers.PushCallNotificationDecoder(); break;
                case 10: decoder = new EventQueueComparers.PushCallCancelNotificationDecoder(); break;
                case 11: decoder = new EventQueueComparers.PushServiceHealthCheckDecoder(); break;
                case 12: decoder = new EventQueueComparers.PushServiceHealthCheckResultDecoder(); break;
                default: throw new ArgumentException("Invalid EventQueueMessage type");
            }
            return decoder.Invoke(messageSurrogate.DataBytes);
        }

    }

    ///<summary> Creates well-known channel names from peer and group identifiers </summary>
    public static class ChannelBuilder
    {
        /// <summary>
        /// Both methods return the Guid's default string form, so a peer and a group with the same
        /// Guid get the same channel name.
        /// </summary>
        public static string PeerChannel(Guid peer) => peer.ToString();

        public static string GroupChannel(Guid group) => group.ToString();
    }

    public static class SerializationSurrogateBuilder
    {
        /// <summary>
        /// Wraps the shared SerializerState flag. Setting it to false makes the next
        /// BuildSerializers call run both registration steps again.
        /// </summary>
        public static bool initialized
        {
            get { return SerializerState.Initialized; }
            set { SerializerState.Initialized = value; }
        }

        static readonly object buildLock = new object();

        /// <summary>
        /// Registers the surrogates with protobuf-net once per process; later calls do nothing.
        /// </summary>
        public static void BuildSerializers()
        {
            // The lock makes concurrent first calls wait, so only one of them performs
            // registration.
            lock (buildLock)
            {
                if (!initialized)
                {
                    buildEndPointSerializers();
                    buildEventQueueMessageSerializer();
                    // The flag is set only after both steps return. If either step throws, the
                    // flag stays false and a later call retries both steps.
                    initialized = true;
                }
            }
        }

        ///<summary>
        /// Create ProtoBuf type surrogates for the EndPoint type as it is not supported by protobuf-net
        ///</summary>
        internal static void buildEndPointSerializers()
        {
            // Registers EndPoint with default behaviour and has protobuf-net serialize its values
            // through EndPointSurrogate; the same is then done for UdpEndPoint.
            RuntimeTypeModel.Default.Add(typeof(System.Net.EndPoint), true)
                                    .SetSurrogate(typeof(EndPointSurrogate));
            RuntimeTypeModel.Default.Add(typeof(UdpKit.UdpEndPoint), true)
                                    .SetSurrogate(typeof(EndPointSurrogate));

            // The surrogate is added without defaults, so its members are mapped by hand: Port as
            // field 2 and Bytes as field 1. OverwriteList makes deserialization replace Bytes
            // rather than append to it.
            var surrogateType = RuntimeTypeModel.Default.Add(typeof(EndPointSurrogate), false);
            surrogateType.Add(2, "Port")
                         .AddField(1, "Bytes").OverwriteList = true;
            // Instances are created without running a constructor during deserialization.
            surrogateType.UseConstructor = false;

            // Declares IPEndPoint as subtype field 1 of EndPoint.
            RuntimeTypeModel.Default.Add(typeof(System.Net.EndPoint), true)
                                    .AddSubType(1, typeof(IPEndPoint));
        }

        internal static void buildEventQueueMessageSerializer()
        {
            var metaType = RuntimeTypeModel.Default.Add(typeof(EventQueueMessage), true);

            // for each case in the union, generate a canonical serializer
            foreach (var unionCase in Microsoft.FSharp.Reflection.FSharpType.GetUnionCases(typeof(EventQueueMessage), null))
            {
                // Offsets each case tag by 1000; for example, the case with Tag 0 gets subtype
                // field 1000 and the case with Tag 3 gets 1003.
                var tag = 1000 + unionCase.Tag;
                var name = unionCase.Name;
                // Finds the case's nested class by the case name, then has values of that subtype
                // go through EventQueueMessageSurrogate.
                var caseType = unionCase.DeclaringType.GetNestedType(name);
                metaType.AddSubType(tag, caseType).SetSurrogate(typeof(EventQueueMessageSurrogate));
            }
        }
    }
}
