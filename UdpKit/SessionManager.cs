/*
 * Keeps the local session and a table of remote users keyed by user identifier, where each user
 * holds one session per device. An update either creates a user, raising a new-host event, or
 * refreshes an existing user, raising a host-updated event through the event raiser. Forgetting a
 * peer, or clearing a session source, raises host-updated events for the users that lost devices.
 * The Sessions dictionary takes no lock in this class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UdpKit.Interfaces;

namespace UdpKit
{
    class SessionManager : ISessionStatus, ISessionData
    {
        private readonly UdpSession local;

        internal readonly Dictionary<string, UserSession> Sessions;

        const int SESSION_TIMEOUT_MS = 250;

        uint clearEventTime = 0;

        private readonly ITimestampProvider timestampProvider;
        private readonly IEventRaiser<ApplicationEvent> eventRaiser;

        public DeviceToken DeviceToken { get; set; }

        /// <summary>
        /// Reads go through the local session's property, but writes set its backing field
        /// directly.
        /// </summary>
        public OnlineState OnlineState
        {
            get { return local.OnlineState; }
            set { local._onlineState = value; }
        }

        public IVersion ApplicationVersion { get; private set; }

        public SessionManager(Guid localPeerId, ITimestampProvider timestampProvider, IEventRaiser<ApplicationEvent> eventRaiser, IVersion applicationVersion)
        {
            this.timestampProvider = timestampProvider;
            this.eventRaiser = eventRaiser;
            this.ApplicationVersion = applicationVersion ?? throw new ArgumentNullException("applicationVersion");

            Sessions = new Dictionary<string, UserSession>();

            clearEventTime = timestampProvider.GetPrecisionTime();

            local = new UdpSession
            {
                _id = localPeerId,
                _applicationVersion = ApplicationVersion.ToString(),
            };
        }

        /// <summary>
        /// True only when the local user identifier contains non-whitespace text, as tested by
        /// HasValue.
        /// </summary>
        public bool IsHostWithName { get { return local.UserIdentifier.HasValue(); } }

        public UdpSession GetLocalSession()
        {
            return local.Clone();
        }

        public void SetHostInfo(SessionSetHostDataEvent args)
        {
            // Copies the host's name, token and application id into the local session; the device
            // token is kept on this manager instead.
            local._userIdentifier = args.Name;
            local._protocolToken = args.Token;
            local._applicationId = args.ApplicationId;

            DeviceToken = args.DeviceToken;
        }

        public void UpdateSession(UdpSession session)
        {
            // A session without a user identifier cannot be keyed into Sessions, so it is logged
            // and dropped without raising an event.
            if (string.IsNullOrEmpty(session.UserIdentifier))
            {
                UdpLog.Warn("{0} with invalid session {1}", nameof(UpdateSession), session.ToString());
                return;
            }

            bool isNew;

            if (!Sessions.ContainsKey(session.UserIdentifier))
            {
                // A new user starts Unavailable. The device session added just below sets its real
                // state before the new-host event fires.
                Sessions.Add(session.UserIdentifier, new UserSession(session.UserIdentifier, ApplicationVersion));
                isNew = true;
            }
            else
            {
                isNew = false;
            }

            UserSession user = Sessions[session.UserIdentifier];
            user.UpdateDeviceSession(session);

            // Exactly one event is raised per keyed update, even when UpdateDeviceSession ignored
            // the session for an invalid version. In that case a first-seen user stays in Sessions
            // with no devices.
            if (isNew)
            {
                RaiseNewUser(user);
            }
            else
            {
                RaiseUserUpdate(user);
            }
        }

        public bool ForgetSession(Guid peerId)
        {
            if (Sessions.Count() == 0)
            {
                return false;
            }

            // FirstOrDefault stops at the first user whose RemoveDevice returns true, so the peer
            // is removed from at most one user, and later users are never asked.
            var user = Sessions.Values.FirstOrDefault(e => e.RemoveDevice(peerId));

            if (user != null)
            {
                RaiseUserUpdate(user);
                return true;
            }

            return false;
        }

        private void RaiseNewUser(IUserSession session)
        {
            eventRaiser.Raise(new SessionListNewHostEvent { Session = session });
        }

        private void RaiseUserUpdate(IUserSession session)
        {
            eventRaiser.Raise(new SessionListHostUpdatedEvent { Session = session });
        }

        public void Clear(UdpSessionSource source)
        {
            // Each user drops its devices from this source. Only users that lost at least one
            // device raise an update, and users left with no devices stay in the table.
            foreach (var session in Sessions.Values)
            {
                if (session.Clear(source))
                {
                    RaiseUserUpdate(session);
                }
            }
        }
    }
}
