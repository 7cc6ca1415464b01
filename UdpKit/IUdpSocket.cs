/*
 * Defines the socket the application uses. It is started on an endpoint and then polled for
 * application events. Commands cover LAN broadcast, the master server connection and host info,
 * and call sessions: connect, reconnect, accept, cancel, reject, end and ICE exchange. Through
 * IMasterClientProvider it also exposes its master client.
 */
using System;
using System.Threading;
using UdpKit.Interfaces;
using UdpKit.Interfaces.Socket;

namespace UdpKit {
    public interface IUdpSocket : IMasterClientProvider {
        Guid PeerId { get; }
        UdpSocketState State { get; }
        ISocketErrors NativeSocketErrors { get; }

        void Start(UdpEndPoint endpoint, ManualResetEvent resetEvent);
        /// <summary>
        /// Returns a bool and passes the event out through ev.
        /// </summary>
        bool Poll(out ApplicationEvent ev);
        void Close();

        void LanBroadcastHostEnable(ushort broadcastPort);
        void LanBroadcastPeerEnable(ushort broadcastPort);
        void LanBroadcastDisable();

        void MasterServerConnect(UdpEndPoint endpoint, Guid[] groups, bool enableTCP, string base64PublicKey);
        void MasterServerDisconnect();
        void SetHostInfo(string applicationId, string name, byte[] protocolToken, string applicationVersion, DeviceToken deviceToken);
        /// <summary>
        /// Names the remote side by its user session; the overload below takes the peer id
        /// directly.
        /// </summary>
        void MasterServerRelayClientError(IUserSession session, Guid errorId);
        void MasterServerRelayClientError(Guid remotePeerId, Guid errorId);

        /// <summary>
        /// Connect targets a session, while Reconnect targets a known peer id; both send the
        /// caller's token and local SDP.
        /// </summary>
        void Connect(IUserSession session, Guid callSessionId, byte[] token, string selfSDP);
        void Reconnect(Guid remotePeerId, Guid callSessionId, byte[] token, string selfSDP);
        void Accept(Guid callSessionId, Guid remotePeerId, string SDP);
        void Cancel(Guid callSessionId, Guid remotePeerId);
        void Reject(Guid callSessionId, Guid remotePeerId);
        void End(Guid callSessionId, Guid remotePeerId);

        void SendICECandidate(Guid callSessionId, Guid remotePeerId, string candidate, int SDPMlineIndex, string SDPMid);

        void MasterServerRequestSessionList();
    }
}
