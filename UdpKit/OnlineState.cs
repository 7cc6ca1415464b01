namespace UdpKit
{
  /// <summary>
  /// Presence states; Online is zero, so a default value reads as Online.
  /// </summary>
  public enum OnlineState
  {
    Online = 0,
    Background,
    Busy,
    Invisible,

    Offline,
    Incompatible,
    Away,
    Unavailable,
    UpdateAvailable,

    // The server's name for a host whose client went away: it stays listed in the background.
    OnlineDisconnected = Background
  }
}
