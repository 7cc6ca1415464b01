/*
 * Declares the shared enumerations: numbered event codes for the UDP layer, socket lifecycle
 * states, reasons a master server connection ends, and the outcome of a network channel
 * connection. Only the event type has explicit numbers; the other enums take implicit values
 * counting up from zero in declaration order.
 */
namespace UdpKit {
    /// <summary>
    /// Native events that can come in from the UDP layer
    /// </summary>
    public enum UdpKitEventType {
        /// <summary>
        /// Every member has a fixed odd value with gaps between them, so inserting or reordering
        /// members leaves existing codes unchanged; an integer cast to this type must match these
        /// numbers exactly.
        /// </summary>
        Start                               = 1,

        SessionSendEnd                      = 5,
        SessionAccept                       = 7,
        SessionReject                       = 9,
        Close                               = 13,
        LanBroadcastEnable                  = 17,
        LanBroadcastDisable                 = 19,
        SessionReconnect                    = 21,
        SessionSendICECandidate             = 23,
        SessionConnect                      = 31,
        SessionSetHostInfo                  = 33,
        MasterServerConnect                 = 35,
        MasterServerDisconnect              = 37,
        MasterServerSessionListRequest      = 39,
        OnlineStateUpdateStatus             = 47,
        MasterServerSetDeviceToken          = 57,
        MasterServerRelayClientError        = 59,
        SessionTerminated                   = 65, // i.e. SessionEnd
        SessionCancel                       = 69,
        SessionAccepted                     = 71,
        EnableEncryption                    = 75,
        DisableEncryption                   = 77,
        SocketNoRouteToHost                 = 83,
    }

    /// <summary>
    /// Signifies the current state of a UdpSocket
    /// </summary>
    public enum UdpSocketState {
        /// <summary>
        /// Created is the implicit value 0, so an unassigned UdpSocketState field reads as Created.
        /// </summary>
        Created,
        Running,
        Shutdown
    }

    public enum MasterDisconnectReason {
        /// <summary>
        /// Default is 0 and is therefore the value of any unassigned reason.
        /// </summary>
        Default,
        ConnectionTimeout,
        FailedToConnect,
        Error,
        Incompatible
    }

    internal enum NetworkChannelConnectionStatus {
        /// <summary>
        /// Pending is 0, the value a new status starts with.
        /// </summary>
        Pending,
        Deferred,
        Failed,
        Succeeded
    }
}
