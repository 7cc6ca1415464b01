/*
 * Defines the host record the master keeps and serializes: ten fields behind settable properties,
 * each tagged with a protobuf member number, plus value equality and hashing over all of them.
 * Equality and hashing are routed through HostEqualityHelpers, which reads the internal backing
 * fields directly. A field added to Host therefore has to be added to the constructor, the hash
 * and both equality helpers, or two hosts differing only in that field would compare equal.
 * Equals(Host) uses F# ER equality per field, while the comparer-taking overloads pass the
 * supplied IEqualityComparer to the Guid, group set and byte arrays.
 */
namespace UdpKit.Master.Models
{
    using System;
    using System.Diagnostics;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.Concurrent;

    using Microsoft.FSharp.Core;
    using Microsoft.FSharp.Collections;

    using ProtoBuf;

    using HostComparers;

    /// <summary>
    /// The protobuf tags 1 to 10 on the properties and the CompilationMapping indexes 0 to 9 fix
    /// the serialized layout and field order; renumbering a tag makes previously written data land
    /// in a different property.
    /// </summary>
    [Serializable, CLIMutable, ProtoContract, CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class Host : IEquatable<Host>, IStructuralEquatable
    {
        /// <summary>
        /// Backing fields are hidden from the debugger so only the properties show; they stay
        /// internal because HostEqualityHelpers reads them directly.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal Guid hostId;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal ulong lastSeenTicks;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal PeerGroups peerGroups;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal OnlineState onlineStatus;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal DeviceToken.DeviceOS deviceOs;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal byte[] deviceTokenBytes;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal string displayName;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal string appId;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal string appVersion;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal byte[] protocolTokenBytes;

        [ProtoMember(1), CompilationMapping(SourceConstructFlags.Field, 0)]
        public Guid Id
        {
            get => hostId;
            set => hostId = value;
        }

        [ProtoMember(2), CompilationMapping(SourceConstructFlags.Field, 1)]
        public ulong LastSeen
        {
            get => lastSeenTicks;
            set => lastSeenTicks = value;
        }

        [ProtoMember(3, OverwriteList = true), CompilationMapping(SourceConstructFlags.Field, 2)]
        public PeerGroups Groups
        {
            get => peerGroups;
            set => peerGroups = value;
        }

        [ProtoMember(4), CompilationMapping(SourceConstructFlags.Field, 3)]
        public OnlineState Status
        {
            get => onlineStatus;
            set => onlineStatus = value;
        }

        [ProtoMember(5), CompilationMapping(SourceConstructFlags.Field, 4)]
        public DeviceToken.DeviceOS DeviceOS
        {
            get => deviceOs;
            set => deviceOs = value;
        }

        [ProtoMember(6), CompilationMapping(SourceConstructFlags.Field, 5)]
        public byte[] DeviceToken
        {
            get => deviceTokenBytes;
            set => deviceTokenBytes = value;
        }

        [ProtoMember(7), CompilationMapping(SourceConstructFlags.Field, 6)]
        public string Name
        {
            get => displayName;
            set => displayName = value;
        }

        [ProtoMember(8), CompilationMapping(SourceConstructFlags.Field, 7)]
        public string ApplicationId
        {
            get => appId;
            set => appId = value;
        }

        [ProtoMember(9), CompilationMapping(SourceConstructFlags.Field, 8)]
        public string ApplicationVersion
        {
            get => appVersion;
            set => appVersion = value;
        }

        [ProtoMember(10), CompilationMapping(SourceConstructFlags.Field, 9)]
        public byte[] ProtocolToken
        {
            get => protocolTokenBytes;
            set => protocolTokenBytes = value;
        }

        /// <summary>
        /// Stores each argument as given, so the byte arrays and the PeerGroups instance are shared
        /// with the caller, and later changes to those arrays show up in this host's equality and
        /// hash.
        /// </summary>
        public Host(Guid id, ulong lastSeen, PeerGroups groups, OnlineState status, DeviceToken.DeviceOS deviceOS, byte[] deviceToken, string name, string applicationId, string applicationVersion, byte[] protocolToken)
        {
            hostId = id;
            lastSeenTicks = lastSeen;
            peerGroups = groups;
            onlineStatus = status;
            deviceOs = deviceOS;
            deviceTokenBytes = deviceToken;
            displayName = name;
            appId = applicationId;
            appVersion = applicationVersion;
            protocolTokenBytes = protocolToken;
        }

        /// <summary>
        /// Leaves every field at its default (empty Guid, zero, null) so a serializer can create
        /// the object and then fill it through the setters.
        /// </summary>
        public Host()
        {
        }

        /// <summary>
        /// Formats with the F# %+A pattern, which prints the record with field names and values.
        /// </summary>
        public override string ToString() =>
            ExtraTopLevelOperators
                .PrintFormatToString<FSharpFunc<Host, string>>(
                    new PrintfFormat<FSharpFunc<Host, string>, Unit, string, string, Host>("%+A"))
                .Invoke(this);

        public int GetHashCode(IEqualityComparer comp) =>
            HostEqualityHelpers.ComputeHashCode(comp, this, null);

        /// <summary>
        /// Uses F#'s generic equality comparer, so the byte arrays hash by their elements rather
        /// than by reference.
        /// </summary>
        public override int GetHashCode() =>
            GetHashCode(LanguagePrimitives.GenericEqualityComparer);

        /// <summary>
        /// Checks Id first with the given comparer, then hands the other nine fields to
        /// EqualsWithComparer; a non-Host object gives false.
        /// </summary>
        public bool Equals(object obj, IEqualityComparer comp) =>
            obj is Host other
                && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<Guid>(comp, hostId, other.hostId)
                && HostEqualityHelpers.EqualsWithComparer(this, other, comp, null);

        /// <summary>
        /// A null argument gives false instead of throwing; otherwise all ten fields are compared
        /// by EqualsStructural.
        /// </summary>
        public bool Equals(Host obj) =>
            obj != null
                ? HostEqualityHelpers.EqualsStructural(this, obj, null)
                : false;

        /// <summary>
        /// Routes through Equals(Host), so a Host compared as object uses ER semantics, not a
        /// custom comparer.
        /// </summary>
        public override bool Equals(object obj) =>
            obj is Host other
                ? Equals(other)
                : false;
    }
}

namespace HostComparers
{
    using System;
    using System.Collections;

    using Microsoft.FSharp.Core;

    using UdpKit.Master.Models;

    internal static class HostEqualityHelpers
    {
        /// <summary>
        /// Mixes value into the running hash as constant + value + (hash &lt;&lt; 6) + (hash
        /// &gt;&gt; 2), wrapping on overflow in the default unchecked context. Example: Combine(0,
        /// 5) = -1640531527 + 5 + 0 = -1640531522.
        /// </summary>
        private static int Combine(int hash, int value) =>
            -1640531527 + (value + ((hash << 6) + (hash >> 2)));

        /// <summary>
        /// Folds the ten fields in reverse declaration order, from ProtocolToken back to Id;
        /// because each step shifts the earlier hash, reordering these lines changes the hash of
        /// every host.
        /// </summary>
        internal static int ComputeHashCode(IEqualityComparer comp, Host host, Unit unitVar)
        {
            int hash = 0;
            hash = Combine(hash, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<byte[]>(comp, host.protocolTokenBytes));
            // Null strings add zero, so a null string and one whose hash is zero mix the same way;
            // equality still tells them apart.
            hash = Combine(hash, host.appVersion?.GetHashCode() ?? 0);
            hash = Combine(hash, host.appId?.GetHashCode() ?? 0);
            hash = Combine(hash, host.displayName?.GetHashCode() ?? 0);
            hash = Combine(hash, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<byte[]>(comp, host.deviceTokenBytes));
            // Enums enter as their underlying int value.
            hash = Combine(hash, (int)host.deviceOs);
            hash = Combine(hash, (int)host.onlineStatus);
            hash = Combine(hash, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<PeerGroups>(comp, host.peerGroups));
            ulong lastSeen = host.lastSeenTicks;
            // Folds the 64-bit value into 32 bits by XORing its low and high halves; for example
            // 0x100000002 gives 2 ^ 1 = 3.
            hash = Combine(hash, (int)lastSeen ^ (int)(lastSeen >> 32));
            hash = Combine(hash, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Guid>(comp, host.hostId));
            return hash;
        }

        /// <summary>
        /// Compares every field except Id, which Equals(object, IEqualityComparer) checks before
        /// calling this. The plain value fields come first, so a mismatch there stops before the
        /// arrays are compared. Strings use ordinal string.Equals and ignore comp.
        /// </summary>
        internal static bool EqualsWithComparer(Host host, Host that, IEqualityComparer comp, Unit unitVar) =>
            host.lastSeenTicks == that.lastSeenTicks
                && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<PeerGroups>(comp, host.peerGroups, that.peerGroups)
                && host.onlineStatus == that.onlineStatus
                && host.deviceOs == that.deviceOs
                && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<byte[]>(comp, host.deviceTokenBytes, that.deviceTokenBytes)
                && string.Equals(host.displayName, that.displayName)
                && string.Equals(host.appId, that.appId)
                && string.Equals(host.appVersion, that.appVersion)
                && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<byte[]>(comp, host.protocolTokenBytes, that.protocolTokenBytes);

        /// <summary>
        /// Same field checks as EqualsWithComparer plus Id, using F# ER equality, which compares
        /// the byte arrays element by element; two hosts with equal but distinct token arrays are
        /// therefore equal.
        /// </summary>
        internal static bool EqualsStructural(Host host, Host obj, Unit unitVar) =>
            LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Guid>(host.hostId, obj.hostId)
                && host.lastSeenTicks == obj.lastSeenTicks
                && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<PeerGroups>(host.peerGroups, obj.peerGroups)
                && host.onlineStatus == obj.onlineStatus
                && host.deviceOs == obj.deviceOs
                && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<byte[]>(host.deviceTokenBytes, obj.deviceTokenBytes)
                && string.Equals(host.displayName, obj.displayName)
                && string.Equals(host.appId, obj.appId)
                && string.Equals(host.appVersion, obj.appVersion)
                && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<byte[]>(host.protocolTokenBytes, obj.protocolTokenBytes);
    }
}
