/*
 * Pairs a settable integer id with a settable name string.
 */
namespace UdpKit.Interfaces
{
  public interface IChannelName
  {
    int Id { get; set; }
    string Name { get; set; }
  }
}
