/*
 * Wraps an immutable F# set of group Guids that protobuf reads and writes through Enumerable;
 * equality and hashing come from the set itself, so instances holding the same Guids compare
 * equal.
 */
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
                // The set is null after the parameterless constructor or when no groups were
                // deserialized, so the getter fills in an empty set first.
                if (groups is null)
                {
                    groups = SetModule.Empty<Guid>();
                }

                return groups.AsEnumerable();
            }
            // Duplicates collapse: [a, a, b] becomes {a, b}.
            set => groups = SetModule.OfSeq(value);
        }

        /// <summary>
        /// A new group set with groupId in it; this one is left as it is.
        /// </summary>
        public PeerGroups Add(Guid groupId) => new PeerGroups { groups = SetModule.Add(groupId, (FSharpSet<Guid>)Enumerable) };

        public override int GetHashCode() => Enumerable.GetHashCode();

        public override bool Equals(Object obj) =>
            obj is PeerGroups other
                ? Enumerable.Equals(other.Enumerable)
                : false;

    }
}
