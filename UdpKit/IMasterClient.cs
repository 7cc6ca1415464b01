/*
 * Defines the master server client contract that host and peer share: connection state queries,
 * connecting to the server and to call sessions, exchanging SDP and ICE candidates, cancelling or
 * ending sessions, device token registration and update hooks.
 */
using System;
using UdpKit.Interfaces;
using UdpKit.Interfaces.Socket;
using UdpKit.Protocol;

namespace UdpKit {
    /// <summary>
    /// Contains the methods which are shared between the Host's and Peer's MasterClients
    /// </summary>
    public interface IMasterClient {
        bool IsConnected { get; }
        bool IsConnectedPeer { get; }
        bool IsConnectedHost { get; }

        string Protocol { get; }

        // Session Data
        IResponseContext ConnectedContext { get; }

        // Access                
        void Accept(Guid callSessionId, Guid remotePeerId, string SDP);

        void Connect(UdpEndPoint endPoint, Guid[] groups);

        /// <summary>
        /// Identifies the target by a session object, while ReconnectToPeer below takes only a peer
        /// id.
        /// </summary>
        void ConnectToSession(Guid callSessionId, string SDP, byte[] token, IConnectableUserSession RemoteSession);
        void ReconnectToPeer(Guid callSessionId, string SDP, byte[] token, Guid remotePeerId);

        /// <summary>
        /// sdpMlineIndex and sdpMid name the SDP media section that the ICE candidate belongs to.
        /// </summary>
        void SendICECandidate(Guid callSessionId, Guid remotePeerId, string iceCandidate, int sdpMlineIndex, string sdpMid);

        void Disconnect();

        // Requests
        void RelayClientError(Guid peerid, Guid errorId);
        void RequestSessionList();

        // Status
        void SetDeviceToken(DeviceToken token);
        void UnregisterDevice();

        /// <summary>
        /// The current time comes in as an unsigned value from the caller.
        /// </summary>
        void Update(uint now);
        void NetworkReadersUpdate();
        void UpdateStatus(OnlineState state);
        /// <summary>
        /// Incoming and outgoing cancellation are separate calls, and each carries a termination
        /// reason.
        /// </summary>
        void CancelIncomingSession(Guid callSessionId, Guid remotePeerId, CallSessionTermination reason);
        void CancelOutgoingSession(Guid callSessionId, Guid remotePeerId, CallSessionTermination reason);
        void EndSession(Guid callSessionId, Guid RemotePeerId, CallSessionTermination reason);
        void SetDeviceToken();
        void RegisterHost();
    }
}
