/*
 * Read-only view of a user session: last-seen value, identifier, online state, token bytes and
 * device count.
 */
using UdpKit.Collections;

namespace UdpKit.Interfaces
{
  public interface IUserSession
  {
    ulong LastSeen { get; }

    string UserIdentifier { get; }
    OnlineState OnlineState { get; }
    byte[] Token { get; }
    int DeviceCount { get; }
  }
}
