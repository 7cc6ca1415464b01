/*
 * One routine, Run, both writes and reads a message. The same sequence of Serialize calls packs
 * fields when _pack is set and unpacks them otherwise, so a subclass lists its fields once in
 * OnSerialize and both directions stay in the same order. Take bounds every step and throws
 * FormatException on overrun, and item counts are checked against the space left before arrays are
 * allocated. Query adds resend and timeout bookkeeping for callers that stamp send times and count
 * attempts. Result places the acked query's id right after the header.
 */
using System;
using System.Buffers.Binary;
using System.Text;

namespace UdpKit.Protocol
{
    /// <summary>
    /// A protocol message. On the wire: 0xFF, the type id, MessageId and PeerId (34 bytes), then
    /// the fields OnSerialize visits. Integers are little-endian; strings (UTF-8) and byte arrays
    /// carry an int length, -1 for null. Equality is by reference.
    /// </summary>
    public abstract class Message
    {
        public const byte MESSAGE_HEADER = 0xFF;
        public const int HEADER_SIZE = 34;

        /// <summary>
        /// Room is left under Constants.MaximumDatagramSize for the encryption envelope.
        /// </summary>
        public const int IDEAL_MESSAGE_SIZE = Constants.MaximumDatagramSize - 64;

        private readonly byte typeId;
        private Guid messageId;
        private Guid peerId;

        /// <summary>
        /// These fields hold state only during Run; _data is cleared when Run ends.
        /// </summary>
        private byte[] _data;
        private int _ptr;
        private int _size;
        protected bool _pack;

        /// <summary>
        /// Each new message gets a fresh MessageId; Read replaces it with the sender's.
        /// </summary>
        protected Message(Guid peerId, byte typeId)
        {
            this.peerId = peerId;
            this.typeId = typeId;
            messageId = Guid.NewGuid();
        }

        public Guid MessageId => messageId;
        public Guid PeerId => peerId;
        public IResponseContext Sender { get; set; }
        public bool Dropped { get; set; }

        protected virtual void OnSerialize()
        {
        }

        public virtual string ToLogString()
        {
            return $"[{GetType().Name}] MessageId={MessageId} PeerId={PeerId} ";
        }

        internal int Write(byte[] buffer)
        {
            // The whole buffer is the limit; a message that does not fit throws FormatException
            // instead of being cut short.
            Run(buffer, buffer.Length, true);
            return _ptr;
        }

        internal void Read(byte[] buffer, int size)
        {
            Run(buffer, size, false);
        }

        private void Run(byte[] buffer, int size, bool pack)
        {
            _data = buffer;
            _size = size;
            _ptr = 0;
            _pack = pack;
            try
            {
                // On read, this writes the marker and this instance's type id over the buffer's
                // first two bytes; ParseMessage picked the factory by those same bytes, so they do
                // not change.
                var header = Take(2);
                header[0] = MESSAGE_HEADER;
                header[1] = typeId;
                Serialize(ref messageId);
                Serialize(ref peerId);
                OnSerialize();
            }
            finally
            {
                // Runs even when a field throws, so the message keeps no reference to the buffer
                // between calls.
                _data = null;
            }
        }

        private Span<byte> Take(int count)
        {
            // Compares count with the space left rather than computing _ptr + count, which could
            // overflow.
            if (count < 0 || count > _size - _ptr)
            {
                throw new FormatException($"{GetType().Name} does not fit in {_size} bytes");
            }
            var span = new Span<byte>(_data, _ptr, count);
            _ptr += count;
            return span;
        }

        private int SerializeCount(int count, int minItemSize)
        {
            Serialize(ref count);
            // Every item takes at least minItemSize bytes, so with 160 bytes left a guid list may
            // claim at most 10 items; a larger or negative count fails before any allocation.
            if (count < 0 || count > (_size - _ptr) / minItemSize)
            {
                throw new FormatException($"{GetType().Name} has a bad item count {count}");
            }
            return count;
        }

        protected void Serialize(ref Guid value)
        {
            var s = Take(16);
            // TryWriteBytes and the span constructor use the same byte layout, so a guid comes
            // back unchanged.
            if (_pack) value.TryWriteBytes(s); else value = new Guid(s);
        }

        protected void Serialize(ref int value)
        {
            var s = Take(4);
            if (_pack) BinaryPrimitives.WriteInt32LittleEndian(s, value); else value = BinaryPrimitives.ReadInt32LittleEndian(s);
        }

        protected void Serialize(ref ulong value)
        {
            var s = Take(8);
            if (_pack) BinaryPrimitives.WriteUInt64LittleEndian(s, value); else value = BinaryPrimitives.ReadUInt64LittleEndian(s);
        }

        protected void Serialize(ref byte[] value)
        {
            // Length -1 marks null, so null and an empty array differ on the wire though both take
            // 4 bytes.
            int length = value == null ? -1 : value.Length;
            Serialize(ref length);
            if (length == -1)
            {
                value = null;
                return;
            }
            // On read, a negative length other than -1 fails inside Take.
            var s = Take(length);
            if (_pack) value.CopyTo(s); else value = s.ToArray();
        }

        protected void Serialize(ref string value)
        {
            // On read, bytes starts null and the byte-array read fills it from the buffer.
            var bytes = _pack && value != null ? Encoding.UTF8.GetBytes(value) : null;
            Serialize(ref bytes);
            if (!_pack) value = bytes == null ? null : Encoding.UTF8.GetString(bytes);
        }

        protected void Serialize(ref SDP value)
        {
            var text = value?.String;
            Serialize(ref text);
            if (!_pack) value = text == null ? null : new SDP(text);
        }

        protected void Serialize(ref DeviceToken value)
        {
            // A null token is written as Unknown with null bytes; on read a token object is always
            // created, even in that case.
            int os = (int)(value?.OS ?? DeviceToken.DeviceOS.Unknown);
            var bytes = value?.Bytes;
            Serialize(ref os);
            Serialize(ref bytes);
            if (!_pack) value = new DeviceToken((DeviceToken.DeviceOS)os, bytes);
        }

        protected void Serialize(ref CallSessionTermination value)
        {
            // On read, the int from the buffer is cast to the enum without a range check.
            int i = (int)value;
            Serialize(ref i);
            value = (CallSessionTermination)i;
        }

        protected void Serialize(ref OnlineState value)
        {
            int i = (int)value;
            Serialize(ref i);
            value = (OnlineState)i;
        }

        /// <summary>
        /// The fields Blit.GetBytesSize(UdpSession) counts; Source and the LAN endpoint stay local.
        /// </summary>
        protected void Serialize(ref UdpSession value)
        {
            // Reads straight into a new session's fields by reference, in the order
            // Blit.GetBytesSize counts them.
            if (!_pack) value = new UdpSession();
            Serialize(ref value._id);
            Serialize(ref value._userIdentifier);
            Serialize(ref value._protocolToken);
            Serialize(ref value._applicationId);
            Serialize(ref value._applicationVersion);
            Serialize(ref value._onlineState);
            Serialize(ref value._lastSeen);
        }

        protected void Serialize(ref UdpSession[] value)
        {
            // On write, the count is the array's length; on read, it comes from the buffer and a
            // new array of that size is filled.
            int count = SerializeCount(value.Length, 1);
            if (!_pack) value = new UdpSession[count];
            for (int i = 0; i < count; ++i) Serialize(ref value[i]);
        }

        protected void SerializeGuidList(ref Guid[] value)
        {
            int count = SerializeCount(value.Length, 16);
            if (!_pack) value = new Guid[count];
            for (int i = 0; i < count; ++i) Serialize(ref value[i]);
        }
    }

    /// <summary>
    /// A message the receiver acks. Sent again every resend interval, doubled after each try,
    /// until acked, and failed once the timeout passes since the last send.
    /// </summary>
    public abstract class Query : Message
    {
        private readonly uint timeoutMs;
        private readonly uint resendMs;
        private uint sendTime;

        protected Query(Guid peerId, byte typeId, uint timeoutMs, uint resendMs) : base(peerId, typeId)
        {
            this.timeoutMs = timeoutMs;
            this.resendMs = resendMs;
        }

        /// <summary>
        /// Defaults: a 15-second timeout and a 500 ms first resend interval.
        /// </summary>
        protected Query(Guid peerId, byte typeId) : this(peerId, typeId, 15000, 500)
        {
        }

        public IResponseContext Target { get; set; }
        public bool Succeeded { get; set; }
        public bool Failed { get; set; }
        public Result Result { get; set; }
        public int Attempts { get; private set; }
        public bool IsFirstAttempt => Attempts == 1;
        public virtual bool IsUnique => false;

        public void IterateAttempts()
        {
            Attempts++;
        }

        public void SetSendTime(uint now)
        {
            sendTime = now;
        }

        public bool IsTimedOut(uint now)
        {
            // Subtracting as uint and then casting to int keeps the elapsed time right when the
            // millisecond clock wraps: now 5 and sendTime 4294967291 give 10.
            return (int)(now - sendTime) >= timeoutMs;
        }

        public bool ShouldResend(uint now)
        {
            // The threshold is resendMs times (2^Attempts − 1), with at most 16 doublings: at 500
            // ms, 0 attempts gives 0, 1 gives 500, 2 gives 1500, 3 gives 3500.
            return (int)(now - sendTime) >= resendMs * ((1u << Math.Min(Attempts, 16)) - 1);
        }

        public bool SendTo(UdpEndPoint endPoint)
        {
            // False when no target is set; otherwise compares by endpoint.
            return Target != null && Target.EndPoint == endPoint;
        }
    }

    public abstract class Query<TResult> : Query where TResult : Result
    {
        protected Query(Guid peerId, byte typeId) : base(peerId, typeId)
        {
        }

        /// <summary>
        /// Null when there is no stored result or it is of another type.
        /// </summary>
        public new TResult Result => base.Result as TResult;
    }

    /// <summary>
    /// The answer to a query; Query is the MessageId it acks.
    /// </summary>
    public abstract class Result : Message
    {
        private Guid query;

        protected Result(Guid peerId, byte typeId) : base(peerId, typeId)
        {
        }

        public Guid Query
        {
            get => query;
            set => query = value;
        }

        protected override void OnSerialize()
        {
            // The query id follows the 34-byte header; a subclass override that does not call this
            // leaves the id off the wire.
            Serialize(ref query);
        }
    }
}
