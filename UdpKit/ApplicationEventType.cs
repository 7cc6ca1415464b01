/*
 * Lists the kinds of application event, each pinned to an explicit even numeric code and grouped
 * by area: sessions, socket start-up, master server, session list, encryption and fatal errors.
 */
namespace UdpKit
{
    public enum ApplicationEventType
    {
        ConnectRequest = 2,
        ReceivedICECandidate = 4,
        SessionEnded = 6,

        SocketStartupDone = 22,
        SocketStartupFailed = 24,

        MasterServerPeerConnected = 26,
        MasterServerDisconnected = 28,
        MasterServerNetworkChannelConnected = 30,

        MasterServerHostRegistered = 38,

        SessionListHostUpdated = 52,
        SessionListNewHost = 54,

        MasterServerRelayedClientError = 68,
        Accepted = 72,

        EncryptionEnabled = 74,
        EncryptionDisabled = 76,

        SocketFatalError = 84
    }
}
