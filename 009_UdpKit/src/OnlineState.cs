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
    Incompatible
  }
}
