using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace UdpKit.Protocol
{
    /// <summary>
    /// Acknowledges many queries in one packet, listing their MessageIds.
    /// </summary>
    public sealed class MultiAck : Result
    {
        private List<Guid> acks = new List<Guid>();

        internal static MultiAck Create(Guid peerId, byte typeId) => new MultiAck(peerId, typeId);

        private MultiAck(Guid peerId, byte typeId) : base(peerId, typeId)
        {
        }

        public override string ToLogString()
        {
            var ack = acks.FirstOrDefault();
            
            return base.ToLogString() + $"Query={Query} AckCount={acks.Count} Ack={ack}";
        }

        public ReadOnlyCollection<Guid> Acks => acks.AsReadOnly();
        
        /// <summary>
        /// Adds the query to this ack packet as an acknowledged guid.
        /// </summary>
        /// <param name="query">query to be answered by this ack packet.</param>
        /// <returns>True if the query was added.  
        ///         False if the ack packet is full and the guid was not added.</returns>
        public bool AddAck(Query query)
        {
            // Each extra ack costs one 16-byte Guid. The first ack is always accepted regardless
            // of size.
            if (acks.Count == 0 ||
                (HEADER_SIZE + Blit.GetBytesSize(acks) + 16) < IDEAL_MESSAGE_SIZE)
            {
                acks.Add(query.MessageId);
                
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns false, leaving both acks unchanged, if the peers differ or the merged packet
        /// would not fit. The other ack is never modified.
        /// </summary>
        public bool CombineAcks(MultiAck ack)
        {
            if (PeerId != ack.PeerId)
            {
                return false;
            }
            
            var otherAcks = ack.Acks;
            if (acks.Count == 0 ||
                (HEADER_SIZE + Blit.GetBytesSize(acks) + Blit.GetBytesSize(otherAcks) + 16) < IDEAL_MESSAGE_SIZE)
            {
                acks.AddRange(otherAcks);
                
                return true;
            }

            return false;
        }
        
        protected override void OnSerialize()
        {
            base.OnSerialize();
            
            // The placeholder is filled when unpacking. The received array then replaces acks
            // wholesale.
            var ackArray = new Guid[0];
            
            if (_pack)
            {
                // we're packing outbound message from acks list
                ackArray = acks.ToArray();
            }

            SerializeGuidList(ref ackArray);

            if (_pack == false)
            {
                // we're unpacking inbound message into acks list
                acks = new List<Guid>(ackArray);
            }
        }
    }
}
