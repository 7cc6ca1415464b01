namespace UdpKit.Master.Models
{
    using System;
    using System.Linq;
    using System.Collections.Generic;
    using ProtoBuf;
    using Microsoft.FSharp.Core;
    using Microsoft.FSharp.Collections;

    [Serializable, ProtoContract]
    public class PeerGroups
    {
        internal FSharpSet<Guid> groups;

        [ProtoMember(1, OverwriteList=true)]
        public IEnumerable<Guid> Enumerable
        {
            get
            {
                // The set is created lazily because deserialization and the empty constructor can
                // leave it null.
                if (groups is null)
                {
                    groups = SetModule.Empty<Guid>();
                }

                return groups.AsEnumerable();
            }
        }

        /// <summary>
        /// Compares the two Enumerable values with Equals, which for sets is decided by the set
        /// type, not by iterating the elements here.
        /// </summary>
        public override bool Equals(Object b) =>
            b is PeerGroups g
                ? Enumerable.Equals(g.Enumerable)
                : false;

    }
}
