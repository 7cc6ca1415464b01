/*
 * Tracks local session bookkeeping (online state, device token, application version) and lets
 * callers clear, update or forget sessions.
 */
using UdpKit;
using UdpKit.Interfaces;

namespace UdpKit {
    public interface ISessionStatus {
        void Clear(UdpSessionSource source);
        void UpdateSession(UdpSession session);
        bool ForgetSession(System.Guid peerId);
        UdpSession GetLocalSession();

        OnlineState OnlineState { get; set; }
        bool IsHostWithName { get; }
        DeviceToken DeviceToken { get; }
        UdpKit.Interfaces.IVersion ApplicationVersion { get; }
    }
}
