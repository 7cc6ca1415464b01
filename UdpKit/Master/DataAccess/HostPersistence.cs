/*
 * Stores, updates and deletes host records through lookup and storage functions passed in by the
 * caller, keeping each host's group memberships and device-token references in step with the host
 * itself. Writes of a host and its groups go through AddOrUpdateHost, whose results are folded
 * into one flag by the allTrue field. Device-token references go through the hostDataAccess field
 * instead. Failed writes are logged as warnings and raised as HostPersistenceError. RegisterDevice
 * and UnregisterDevice build on FindAndUpdateHost and RemoveDevice to move a token onto a host or
 * strip it off.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using UdpKit.Master.Models;
using UdpKit.Master.Support;

namespace UdpKit.Master.DataAccess
{
    /// <summary>
    /// Exception carrying one message, with structural equality and hashing based only on that
    /// message text.
    /// </summary>
    [Serializable]
    public class HostPersistenceError : Exception, IStructuralEquatable
    {
        /// <summary>
        /// Set only by the string constructor, so Data0 stays null after either of the other
        /// constructors.
        /// </summary>
        internal string errorText;

        public string Data0 => errorText;

        public HostPersistenceError(string data0) : base(data0)
        {
            this.errorText = data0;
        }

        public HostPersistenceError()
        {
        }

        protected HostPersistenceError(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        public int GetHashCode(IEqualityComparer comp)
        {
            string text = Data0;
            // A null message hashes as 0, so its hash is just the constant; the sum wraps on
            // overflow in the default unchecked context.
            int textHash = text != null ? text.GetHashCode() : 0;
            return -1640531527 + textHash;
        }

        public override int GetHashCode()
        {
            return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }

        public bool Equals(object obj, IEqualityComparer comp)
        {
            if (obj is Exception other)
            {
                // Only another HostPersistenceError can be equal, and only with an identical
                // message; two null messages count as equal.
                if (!(other is HostPersistenceError error))
                {
                    return false;
                }
                return string.Equals(Data0, error.Data0);
            }
            return false;
        }

        public bool Equals(Exception obj)
        {
            if (obj != null)
            {
                if (!(obj is HostPersistenceError error))
                {
                    return false;
                }
                return string.Equals(Data0, error.Data0);
            }
            return false;
        }

        public override bool Equals(object obj)
        {
            if (obj is Exception other)
            {
                return Equals(other);
            }
            return false;
        }
    }

    [Serializable]
    public class HostPersistence
    {
        /// <summary>
        /// Store used for device-token-to-host references, separate from the host and group
        /// functions passed into each method.
        /// </summary>
        internal HostDataAccess hostDataAccess;
        /// <summary>
        /// Folds a sequence of per-write success flags into the single result returned by
        /// AddOrUpdateHost and RemoveHost.
        /// </summary>
        internal FSharpFunc<IEnumerable<bool>, bool> allTrue;

        /// <summary>
        /// Gathers the host ids of every given group, reads those hosts and returns only the
        /// records that were found.
        /// </summary>
        public Host[] GetHostList(
            FSharpFunc<Guid, IEnumerable<string>> getHostIdsInGroup,
            FSharpFunc<IEnumerable<Guid>, IEnumerable<Tuple<string, FSharpOption<Host>>>> getHosts,
            IEnumerable<Guid> groupIds)
        {
            IEnumerable<string> idsAsText = SeqModule.Map(FSharpFunc<Guid, string>.FromConverter(groupId => groupId.ToString()), groupIds);
            
            UdpLog.Debug("[GetHostList] Getting hosts with group(s): [{0}]", string.Join(", ", idsAsText));

            // Duplicates are dropped by comparing text before parsing; e.g. groups yielding
            // ["a","b"] and ["b"] give two ids. Guid.Parse throws FormatException on text that is
            // not a GUID.
            Guid[] hostIds = SeqModule.ToArray(SeqModule.Map(FSharpFunc<string, Guid>.FromConverter(id => Guid.Parse(id)), SeqModule.Distinct(SeqModule.Concat<IEnumerable<string>, string>(SeqModule.Map(getHostIdsInGroup, groupIds)))));

            UdpLog.Debug("[GetHostList] Found {0} hosts", hostIds.Length);

            IEnumerable<Tuple<string, FSharpOption<Host>>> entries = getHosts.Invoke(hostIds);
            // F# represents None as null, so the null filter drops ids with no stored host, and
            // the count logged next can be lower than the one above.
            Host[] list = SeqModule.ToArray(SeqModule.Map(FSharpFunc<FSharpOption<Host>, Host>.FromConverter(r => r.Value), SeqModule.Filter(FSharpFunc<FSharpOption<Host>, bool>.FromConverter(x => x != null), SeqModule.Map(FSharpFunc<Tuple<string, FSharpOption<Host>>, FSharpOption<Host>>.FromConverter(t => t.Item2), entries))));

            UdpLog.Debug("[GetHostList] Found {0} non-nil host records", SeqModule.Length(list));

            return list;
        }

        /// <summary>
        /// Gives an empty array rather than null for an invalid token, so callers always get an
        /// array.
        /// </summary>
        internal byte[] DeviceTokenBytesOrEmpty(DeviceToken deviceToken) => deviceToken.IsValid ? deviceToken.Bytes : new byte[0];

        /// <summary>
        /// Writes the host first and then adds it to each of its groups; addGroup is curried with
        /// the host id first and the group id second.
        /// </summary>
        internal bool AddOrUpdateHost(
            FSharpFunc<Host, bool> addHost,
            FSharpFunc<Guid, FSharpFunc<Guid, bool>> addGroup,
            Host host)
        {
            bool hostStored = addHost.Invoke(host);
            FSharpFunc<Guid, bool> addToGroup = addGroup.Invoke(host.Id);
            // Seq.Map is lazy, so these group writes run only as allTrue enumerates the sequence.
            IEnumerable<bool> groupsStored = SeqModule.Map(addToGroup, host.Groups.Enumerable);

            return allTrue.Invoke(SeqModule.Append(FSharpList<bool>.Cons(hostStored, FSharpList<bool>.Empty), groupsStored));
        }

        /// <summary>
        /// Rewrites the host with the default OS and a null token while keeping every other field.
        /// </summary>
        internal bool RemoveDevice(FSharpFunc<Host, bool> addHost,
            FSharpFunc<Guid, FSharpFunc<Guid, bool>> addGroup,
            Host host)
        {
            bool isValidToken = Validation.IsValidDeviceToken(host.DeviceOS, host.DeviceToken);
            Host updated = new Host(host.Id, host.LastSeen, host.Groups, host.Status, default(DeviceToken.DeviceOS), null, host.Name, host.ApplicationId, host.ApplicationVersion, host.ProtocolToken);

            // When a stored reference exists it must be removed first; if that fails the method
            // returns false and leaves the host record unchanged.
            if (isValidToken && hostDataAccess.DeviceTokenExists(host.DeviceOS, host.DeviceToken))
            {
                bool removed = hostDataAccess.RemoveDeviceHostReference(host);
                return removed ? AddOrUpdateHost(addHost, addGroup, updated) : false;
            }
            else
            {
                return AddOrUpdateHost(addHost, addGroup, updated);
            }
        }

        public void RegisterDevice(
            FSharpFunc<Guid, FSharpOption<Host>> findHost,
            FSharpFunc<Host, bool> addHost,
            FSharpFunc<Guid, FSharpFunc<Guid, bool>> addGroup,
            FSharpFunc<DeviceToken.DeviceOS, FSharpFunc<byte[], FSharpOption<Guid>>> findDeviceHost,
            FSharpFunc<Guid, bool> deleteHost,
            Guid hostId,
            DeviceToken deviceToken)
        {
            // The empty-array fallback is used only by the updater below; the owner lookup reads
            // deviceToken.Bytes directly.
            byte[] deviceTokenBytes = DeviceTokenBytesOrEmpty(deviceToken);
            // The lookup finds whichever host currently owns this token. Another host owning it is
            // deleted below so the token ends up referenced by one host only.
            FSharpOption<Guid> optionHostId = findDeviceHost.Invoke(deviceToken.OS).Invoke(deviceToken.Bytes);

            // Deletion runs only when a different host owns the token; no owner, or this host as
            // owner, skips it.
            if (optionHostId != null && optionHostId.Value != hostId)
            {
                Guid dhostId = optionHostId.Value;

                // A failed delete, whether it returns false or throws HostPersistenceError, is
                // only logged, so registration still goes ahead. Other exception types propagate.
                try
                {
                    bool ok = deleteHost.Invoke(dhostId);

                    if (!ok)
                    {
                        string err = PrintfModule.PrintFormatToStringThen<FSharpFunc<string, string>>(new PrintfFormat<FSharpFunc<string, string>, Unit, string, string, string>("failed to remove previous device host entry %s")).Invoke(dhostId.ToString());
                        UdpLog.Warn("[HostPersistence.RegisterDevice] {0}", err);
                    }
                    else
                    {
                    }
                }
                catch(Exception err) when (err is HostPersistenceError)
                {
                    string e = PrintfModule.PrintFormatToStringThen<FSharpFunc<string, string>>(new PrintfFormat<FSharpFunc<string, string>, Unit, string, string, string>("failed to remove previous device host entry %s")).Invoke(dhostId.ToString());
                    UdpLog.Warn("[HostPersistence.RegisterDevice] {0}", e);
                }
            }
            else
            {
            }

            // Throws HostPersistenceError when hostId is not found, possibly after the previous
            // owner has already been deleted.
            FSharpOption<Host> _ = FindAndUpdateHost(findHost, addHost, addGroup, hostId, new FunctionCombinators.HostDeviceTokenUpdater(deviceToken, deviceTokenBytes));
        }


        /// <summary>
        /// Returns the supplied function unchanged.
        /// </summary>
        public FSharpFunc<Guid, FSharpOption<Host>> FindHost(
            FSharpFunc<Guid, FSharpOption<Host>> findHost) => findHost;

        /// <summary>
        /// Hosts with an invalid token are still stored; the token is only logged, as Base64 or
        /// "&lt;null&gt;".
        /// </summary>
        public void AddHost(
            FSharpFunc<Host, bool> addHost,
            FSharpFunc<Guid, FSharpFunc<Guid, bool>> addGroup,
            Host host)
        {
            bool isValidToken = Validation.IsValidDeviceToken(host.DeviceOS, host.DeviceToken);

            if (!isValidToken)
            {
                byte[] token = host.DeviceToken;
                string tokenText = (token != null)
                    ? Convert.ToBase64String(token)
                    : "<null>";
                UdpLog.Debug("[HostDataAccess]: Storing invalid device token (OS = {0}; Token = {1}; Host ID = {2})", host.DeviceOS, tokenText, host.Id);
            }
            else
            {
            }

            bool subordinatesStoredSuccessfully = AddOrUpdateHost(addHost, addGroup, host);

            if (!subordinatesStoredSuccessfully)
            {
                string err = PrintfModule.PrintFormatToStringThen<FSharpFunc<string, string>>(new PrintfFormat<FSharpFunc<string, string>, Unit, string, string, string>("failed to store host %s")).Invoke(host.Id.ToString());
                UdpLog.Warn("[HostPersistence.AddHost] {0}", err);
                // Throwing here means the device reference below is never written for a host that
                // failed to store.
                throw new HostPersistenceError(err);
            }
            else
            {
                if (isValidToken)
                {
                    // The reference is added only after the host and all its groups were stored,
                    // and only for a valid token.
                    AddDeviceReference(host.Id, host.DeviceOS, host.DeviceToken);
                }
                else
                {
                }
            }
        }

        internal void AddDeviceReference(Guid hostId, DeviceToken.DeviceOS os, byte[] tokenBytes)
        {
            bool ok = hostDataAccess.AddDeviceHostReference(os, tokenBytes, hostId);
            if (!ok)
            {
                // The token bytes are decoded as UTF-8 text for the message.
                string err = PrintfModule.PrintFormatToStringThen<FSharpFunc<string, FSharpFunc<string, string>>>(new PrintfFormat<FSharpFunc<string, FSharpFunc<string, string>>, Unit, string, string, Tuple<string, string>>("failed to set host %s device token to %s")).Invoke(hostId.ToString()).Invoke(Encoding.UTF8.GetString(tokenBytes));
                UdpLog.Warn("[HostPersistence.AddHost] {0}", err);
                
                throw new HostPersistenceError(err);
            }
            else
            {

            }
        }

        /// <summary>
        /// A host that does not exist counts as removed and returns true.
        /// </summary>
        internal bool RemoveHost(
            FSharpFunc<Guid, FSharpOption<Host>> findHost,
            FSharpFunc<Guid, bool> removeHost,
            FSharpFunc<Guid, FSharpFunc<Guid, bool>> removeFromGroup,
            Guid hostId)
        {
            FSharpOption<Host> o = findHost.Invoke(hostId);

            if (o != null)
            {
                Host host = o.Value;
                FSharpFunc<Guid, bool> removeFromResourceGroup = removeFromGroup.Invoke(hostId);

                // ToArray forces every group removal to run before the host itself is removed,
                // unlike the lazy group writes in AddOrUpdateHost.
                bool[] removedFromGroups = SeqModule.ToArray(SeqModule.Map(removeFromResourceGroup, host.Groups.Enumerable));
                bool removedHost = removeHost.Invoke(hostId);

                return allTrue.Invoke(SeqModule.Append(FSharpList<bool>.Cons(removedHost, FSharpList<bool>.Empty), removedFromGroups));
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Identical to AddHost, including adding a device reference when the token is valid.
        /// </summary>
        public void UpdateHost(
            FSharpFunc<Host, bool> addHost,
            FSharpFunc<Guid, FSharpFunc<Guid, bool>> addGroup,
            Host updatedHost)
        {
            AddHost(addHost, addGroup, updatedHost);
        }

        /// <summary>
        /// Applies hostUpdater to the stored host, saves the result through AddHost and returns it.
        /// A missing host throws instead of returning None.
        /// </summary>
        public FSharpOption<Host> FindAndUpdateHost(
            FSharpFunc<Guid, FSharpOption<Host>> findHost,
            FSharpFunc<Host, bool> addHost,
            FSharpFunc<Guid, FSharpFunc<Guid, bool>> addGroup,
            Guid hostId,
            FSharpFunc<Host, Host> hostUpdater)
        {
            FSharpOption<Host> op = findHost.Invoke(hostId);

            if (op != null)
            {
                Host host = op.Value;

                Host updated = hostUpdater.Invoke(host);
                AddHost(addHost, addGroup, updated);
                return FSharpOption<Host>.Some(updated);
            }
            else
            {
                throw new HostPersistenceError(PrintfModule.PrintFormatToStringThen<FSharpFunc<string, string>>(new PrintfFormat<FSharpFunc<string, string>, Unit, string, string, string>("Host {%s} not found")).Invoke(hostId.ToString()));
            }
        }

        /// <summary>
        /// Returns true or throws HostPersistenceError; a missing host yields true through
        /// RemoveHost.
        /// </summary>
        public bool DeleteHost(FSharpFunc<Guid, FSharpOption<Host>> findHost,
            FSharpFunc<Guid, bool> removeHost,
            FSharpFunc<Guid, FSharpFunc<Guid, bool>> removeFromGroup,
            Guid id)
        {
            bool ok = RemoveHost(findHost, removeHost, removeFromGroup, id);

            if (!ok)
            {
                string err = PrintfModule.PrintFormatToStringThen<FSharpFunc<string, string>>(new PrintfFormat<FSharpFunc<string, string>, Unit, string, string, string>("failed to delete host %s")).Invoke(id.ToString());
                UdpLog.Warn("[HostPersistence.DeleteHost] {0}", err);
                throw new HostPersistenceError(err);
            }
            else
            {
                return ok;
            }
        }

        public void UnregisterDevice(FSharpFunc<Guid, FSharpOption<Host>> findHost,
             FSharpFunc<Host, bool> addHost,
             FSharpFunc<Guid, FSharpFunc<Guid, bool>> addGroup,
             Guid hostId)
        {
            FSharpOption<Host> host = findHost.Invoke(hostId);

            // A missing host throws from inside the conditional expression, before any write
            // happens.
            bool ok =
                host != null
                ? RemoveDevice(addHost, addGroup, host.Value)
                : throw new HostPersistenceError(PrintfModule.PrintFormatToStringThen<FSharpFunc<string, string>>(new PrintfFormat<FSharpFunc<string, string>, Unit, string, string, string>("Host {%s} not found")).Invoke(hostId.ToString()));
            if (!ok)
            {
                string err = PrintfModule.PrintFormatToStringThen<FSharpFunc<string, string>>(new PrintfFormat<FSharpFunc<string, string>, Unit, string, string, string>("failed to remove device token from host %s")).Invoke(hostId.ToString());
                UdpLog.Warn("[HostPersistence.UnregisterDevice] {0}", err);
                throw new HostPersistenceError(err);
            }
            else
            {

            }
        }

        /// <summary>
        /// True only when the token's stored owner is this host's id; when no owner is recorded it
        /// returns false.
        /// </summary>
        public bool IsHostDeviceTokenCurrentOwner(FSharpFunc<DeviceToken.DeviceOS, FSharpFunc<byte[], FSharpOption<Guid>>> findDeviceHost, Host host)
        {
            FSharpOption<Guid> o = findDeviceHost.Invoke(host.DeviceOS).Invoke(host.DeviceToken);

            return o != null
                ? o.Value == host.Id
                : false;
        }
    }
}
