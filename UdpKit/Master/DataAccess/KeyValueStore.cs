/*
 * Declares a generic key/value store abstraction that covers single values, batch lookups, pattern
 * search and sets, and a data-access class that uses it to index devices. HostDataAccess maps a
 * device (OS plus token) to the owning host's id. Each of its methods first derives the storage
 * key with KeyBuilder.DeviceKey. When that yields None, the method returns false without calling
 * the store.
 */
namespace UdpKit.Master.DataAccess
{
    using System;
    using System.Collections.Generic;
    using Microsoft.FSharp.Core;

    [CompilationMapping(SourceConstructFlags.ObjectType)]
    public interface KeyValueStore
    {
        [CompilationArgumentCounts(new int[]
        { 
            1, 
            1
        })]
        bool Add<T_>(string key, T_ value);

        FSharpOption<T_> Get<T_>(string key);

        /// <summary>
        /// Returns one pair per requested key: the key and its optional value, with None where
        /// nothing is stored.
        /// </summary>
        IEnumerable<Tuple<string, FSharpOption<T_>>> GetAll<T_>(IEnumerable<string> keys);

        bool Remove(string key);

        bool Exists(string key);

        IEnumerable<string> Search(string pattern);

        [CompilationArgumentCounts(new int[]
        { 
            1, 
            1
        })]
        bool AddToSet<T_>(string setKey, T_ value) where T_ : class;

        [CompilationArgumentCounts(new int[]
        { 
            1, 
            1
        })]
        bool RemoveFromSet<T_>(string setKey, T_ value) where T_ : class;

        IEnumerable<T_> GetAllFromSet<T_>(string setKey);
    }

    [CompilationMapping(SourceConstructFlags.ObjectType)]
    [Serializable]
    public class HostDataAccess
    {
        /// <summary>
        /// Has no initializer, so it must be assigned before any method runs; otherwise the store
        /// calls throw NullReferenceException.
        /// </summary>
        internal UdpKit.Master.DataAccess.KeyValueStore storage;

        /// <summary>
        /// The device index maps KeyBuilder.DeviceKey to the owning host id, stored as its string.
        /// An invalid token has no key: it never exists and cannot be added or removed.
        /// </summary>
        public bool DeviceTokenExists(UdpKit.DeviceToken.DeviceOS os, byte[] token)
        {
            FSharpOption<string> key = KeyBuilder.DeviceKey(os, token);
            // The && short-circuits, so a null option (None) never reaches storage and reads as
            // "not present".
            return key != null && storage.Exists(key.Value);
        }

        public bool AddDeviceHostReference(UdpKit.DeviceToken.DeviceOS os, byte[] token, Guid hostId)
        {
            FSharpOption<string> key = KeyBuilder.DeviceKey(os, token);
            // The host id is stored in its default Guid string form, not as a Guid value.
            return key != null && storage.Add(key.Value, hostId.ToString());
        }

        public bool RemoveDeviceHostReference(UdpKit.DeviceToken.DeviceOS os, byte[] token)
        {
            FSharpOption<string> key = KeyBuilder.DeviceKey(os, token);
            return key != null && storage.Remove(key.Value);
        }

        /// <summary>
        /// Removes the entry built from the OS and token currently recorded on the host, so it
        /// finds the key only if those still match what was added.
        /// </summary>
        public bool RemoveDeviceHostReference(UdpKit.Master.Models.Host host) => RemoveDeviceHostReference(host.DeviceOS, host.DeviceToken);
    }
}
