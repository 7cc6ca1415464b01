/*
 * Tracks one user across devices. Each device session is stored by peer id, and the user's overall
 * online state is folded from all device states and judged against the local application version.
 * Reads and writes of the device table, LastSeen and the token go through one mutex. Queries pick
 * out devices by source, by whether they could be connected, or by LAN endpoint.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UdpKit.Interfaces;

namespace UdpKit
{
    public class UserSession : IUserSession, IConnectableUserSession, IOnlineConnectableUserSession, IOfflineConnectableUserSession
    {
        public string UserIdentifier { get; private set; }
        private IVersion ApplicationVersion { get; }
        private byte[] token;

        public ulong LastSeen { get; private set; }

        private readonly object mutex = new object();

        /// <summary>
        /// Keyed by the device session's Id. An update for a known Id replaces the stored session.
        /// </summary>
        Dictionary<Guid, UdpSession> DeviceSessions = new Dictionary<Guid, UdpSession>();

        public UserSession(string userIdentifier, IVersion applicationVersion)
        {
            UserIdentifier = userIdentifier;
            ApplicationVersion = applicationVersion;
            OnlineState = OnlineState.Unavailable;
        }

        public OnlineState OnlineState { get; private set; }

        /// <summary>
        /// Folds one device's state into the running state. Busy on either side wins. An Online
        /// device with a compatible version gives Online; with an incompatible version it gives
        /// UpdateAvailable only if the running state is Unavailable. An Away device turns
        /// Unavailable or UpdateAvailable into Away if its version could be compatible, otherwise
        /// into UpdateAvailable. Anything else keeps the running state. Example: devices Away and
        /// then Online, both compatible, give Unavailable, then Away, then Online.
        /// </summary>
        public OnlineState CalculateOnlineState(OnlineState currentState, OnlineState sessionState, string sessionApplicationVersion)
        {
            if (currentState == OnlineState.Busy || sessionState == OnlineState.Busy)
            {
                return OnlineState.Busy;
            }

            if (sessionState == OnlineState.Online)
            {
                if (IsSessionApplicationCompatible(sessionApplicationVersion))
                {
                    return OnlineState.Online;
                }
                else
                {
                    if (currentState == OnlineState.Unavailable)
                    {
                        return OnlineState.UpdateAvailable;
                    }
                }
            }

            if (currentState == OnlineState.Unavailable || currentState == OnlineState.UpdateAvailable)
            {
                if (sessionState == OnlineState.Away)
                {
                    if (CouldSessionApplicationBeCompatible(sessionApplicationVersion))
                    {
                        return OnlineState.Away;
                    }
                    else
                    {
                        return OnlineState.UpdateAvailable;
                    }
                }
            }

            return currentState;
        }

        private bool IsSessionApplicationCompatible(string sessionApplicationVersion)
        {
            return ApplicationVersion.IsCompatible(sessionApplicationVersion);
        }

        /// <summary>
        /// True when the versions are compatible, or otherwise when ApplicationVersion.CompareTo of
        /// the session version is zero or more.
        /// </summary>
        private bool CouldSessionApplicationBeCompatible(string sessionApplicationVersion)
        {
            if (ApplicationVersion.IsCompatible(sessionApplicationVersion))
            {
                return true;
            }

            return ApplicationVersion.CompareTo(sessionApplicationVersion) >= 0;
        }

        /// <summary>
        /// Online and Busy devices need a compatible version, and Away devices need one that could
        /// be compatible. Every other state returns false.
        /// </summary>
        public bool CouldSessionBeConnected(OnlineState onlineState, string sessionApplicationVersion)
        {
            if (onlineState == OnlineState.Online || onlineState == OnlineState.Busy)
            {
                return IsSessionApplicationCompatible(sessionApplicationVersion);
            }

            if (onlineState == OnlineState.Away)
            {
                return CouldSessionApplicationBeCompatible(sessionApplicationVersion);
            }

            return false;
        }
        /// <summary>
        /// Holds the protocol token of whichever device session was updated most recently.
        /// </summary>
        public byte[] Token
        {
            get
            {
                lock (mutex)
                {
                    return token;
                }
            }
            private set
            {
                lock (mutex)
                {
                    token = value;
                }
            }
        }

        public int DeviceCount
        {
            get
            {
                lock (mutex)
                {
                    return DeviceSessions.Count();
                }
            }
        }

        public void UpdateDeviceSession(UdpSession session)
        {
            // A session for another user throws, unlike the version check below, which only logs
            // and returns.
            if (!session.UserIdentifier.Equals(UserIdentifier))
            {
                throw new ArgumentException("UserIdentifier does not match", "session");
            }

            // Attempt to test the application version. If the version number is invalid, ignore it.
            try
            {
                // Only an exception from this call matters: it is logged and the session is not
                // stored; the result is discarded.
                ApplicationVersion.CompareTo(session.ApplicationVersion);
            }
            catch (Exception )
            {
                UdpLog.Error(string.Format("{0}: Ignoring Session with invalid ApplicationVersion {1} ", ApplicationVersion, session.ApplicationVersion));
                return;
            }

            lock (mutex)
            {
                // A device seen for the first time always counts as a change; a known device
                // counts only if its online state differs.
                var stateChanged = true;

                UdpSession currentSession; 
                if (DeviceSessions.TryGetValue(session.Id, out currentSession))
                {
                    stateChanged = currentSession.OnlineState != session.OnlineState;
                }

                DeviceSessions[session.Id] = session;
                Token = session.ProtocolToken;

                // The fold over all devices is redone only on a state change, so an update that
                // changes only the version of a known device keeps the previous overall state.
                if (stateChanged)
                {
                    OnlineState = CalculateOnlineState();
                }
                
                // LastSeen only moves forward on update: an older session timestamp never lowers
                // it.
                LastSeen = Math.Max(LastSeen, session.LastSeen);
            }
        }

        public bool HasDeviceSession(Guid PeerId)
        {
            lock (mutex)
            {
                return DeviceSessions.Values.Any(e => e.Id.Equals(PeerId));
            }
        }

        public bool RemoveDevice(Guid PeerId)
        {
            lock (mutex)
            {
                if (DeviceSessions.Remove(PeerId))
                {
                    // Removal always recomputes the state. With no devices left the fold returns
                    // its Unavailable seed, and LastSeen keeps its old value.
                    OnlineState = CalculateOnlineState();
                    if (DeviceSessions.Count > 0)
                    {
                        // Unlike an update, removal can lower LastSeen to the newest remaining
                        // device's value.
                        LastSeen = DeviceSessions.Values.Max(e => e.LastSeen);
                    }
                    return true;
                }
            }
            return false;
        }

        private OnlineState CalculateOnlineState()
        {
            // Callers already hold mutex. Monitor locks are reentrant on the same thread, so
            // taking it again here does not block.
            lock (mutex)
            {
                return DeviceSessions.Aggregate(OnlineState.Unavailable, (current, e) => CalculateOnlineState(current, e.Value.OnlineState, e.Value.ApplicationVersion));
            }
        }

        public bool HasSource(UdpSessionSource source)
        {
            lock (mutex)
            {
                return DeviceSessions.Values.Any(e => e.Source == source);
            }
        }

        public Guid[] RemotePeerIds(UdpSessionSource source)
        {
            lock (mutex)
            {
                // Returns only devices from the given source whose state and version pass
                // CouldSessionBeConnected.
                return DeviceSessions.Values.Where(e => e.Source == source && CouldSessionBeConnected(e.OnlineState, e.ApplicationVersion)).Select(e => e.Id).ToArray();
            }
        }

        public UdpEndPoint[] LanEndPoints()
        {
            lock (mutex)
            {
				return DeviceSessions.Values.Where(e => e.Source == UdpSessionSource.Lan).Select(e => e._lanEndPoint).ToArray();
            }
        }

        public UdpEndPoint[] LanEndPoints(Guid exclude)
        {
            lock (mutex)
            {
				return DeviceSessions.Values.Where(e => e.Source == UdpSessionSource.Lan && !e.Id.Equals(exclude)).Select(e => e._lanEndPoint).ToArray();
            }
        }

        /// <summary>
        /// Clear removes devices but does not recompute OnlineState or LastSeen, so both keep their
        /// values from before the removal.
        /// </summary>
        public bool Clear(UdpSessionSource sessionSource)
        {
            var cleared = false;

            lock (mutex)
            {
                // The keys are copied to an array first, so removing entries does not disturb the
                // enumeration of the dictionary.
                foreach (var peerId in DeviceSessions.Where(e => e.Value.Source == sessionSource).Select(e => e.Key).ToArray())
                {
                    cleared = true;
                    DeviceSessions.Remove(peerId);
                }
            }

            return cleared;
        }
    }
}
