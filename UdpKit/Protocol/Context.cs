/*
 * Gives every message type a one-byte id, namely its position in a static factory table. Outgoing
 * messages are created with the local peer id. Incoming buffers are parsed by reading the id at
 * byte 1, building a blank message of that type and letting it read its own fields. TypeIds is
 * built once from the same table by calling each factory and recording the type it returns, so
 * type-to-id and id-to-factory always agree.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace UdpKit.Protocol
{
    /// <summary>
    /// Creates, writes and parses messages for one local peer. The type id of a message is its
    /// index in Factories, the same table on client and server.
    /// </summary>
    public class Context : IProtocolMessageFactory
    {
        /// <summary>
        /// The position in this list is the wire id, so inserting or reordering entries shifts the
        /// ids of every later type and breaks compatibility with peers that use the old order.
        /// </summary>
        static readonly Func<Guid, byte, Message>[] Factories =
        {
            Ack.Create, MultiAck.Create, NetworkChannelConnect.Create, NetworkChannelConnectResult.Create,
            PeerConnect.Create, PeerDisconnect.Create, PeerKeepAlive.Create, PeerKeepAliveAck.Create,
            GetHostList.Create, HostRegister.Create, HostInfo.Create, MultiHostInfo.Create,
            HostDisconnected.Create, HostStatusChange.Create, PeerGroupRegister.Create, HostGroupRegister.Create,
            DeviceTokenRegister.Create, UnregisterDevice.Create, CallerInitiate.Create, LanCallerInitiate.Create,
            CalleeAccept.Create, LanCalleeAccept.Create, EndSession.Create, CancelOutgoingSession.Create,
            CancelIncomingSession.Create, LanEndSession.Create, AddICECandidate.Create, RelayClientError.Create,
            RelayedClientError.Create, BroadcastSearch.Create, BroadcastSession.Create,
        };

        /// <summary>
        /// Calls each factory once at type initialization; two factories returning the same type
        /// would make ToDictionary throw there.
        /// </summary>
        static readonly Dictionary<Type, byte> TypeIds =
            Enumerable.Range(0, Factories.Length).ToDictionary(i => Factories[i](Guid.Empty, (byte)i).GetType(), i => (byte)i);

        public Guid PeerId { get; }

        public Context(Guid peerId)
        {
            PeerId = peerId;
        }

        public T CreateMessage<T>() where T : Message
        {
            // A type missing from the table throws KeyNotFoundException.
            var typeId = TypeIds[typeof(T)];
            return (T)Factories[typeId](PeerId, typeId);
        }

        public T CreateMessage<T>(Query query) where T : Result
        {
            var result = CreateMessage<T>();
            // Stores the query's MessageId so the answer can be matched to the query it acks.
            result.Query = query.MessageId;
            return result;
        }

        /// <summary>
        /// Throws FormatException for anything but a whole message of a known type.
        /// </summary>
        public Message ParseMessage(byte[] buffer, int size)
        {
            // Checks the 0xFF marker and that the 34-byte header fits before any field is read.
            if (size < Message.HEADER_SIZE || buffer[0] != Message.MESSAGE_HEADER)
            {
                throw new FormatException($"Not a protocol message ({size} bytes)");
            }
            var typeId = buffer[1];
            if (typeId >= Factories.Length)
            {
                throw new FormatException($"Unknown message type id {typeId}");
            }
            // Starts with an empty peer id; Read overwrites both the message id and the peer id
            // from the buffer.
            var message = Factories[typeId](Guid.Empty, typeId);
            message.Read(buffer, size);
            return message;
        }

        public int WriteMessage(Message message, byte[] buffer)
        {
            // Returns the number of bytes written.
            return message.Write(buffer);
        }
    }
}
