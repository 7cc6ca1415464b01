/*
 * Gives read-only access to a session's online state.
 */
using UdpKit;

namespace UdpKit {
    public interface ISessionData {
        OnlineState OnlineState { get; }
    }
}
