/*
 * A thread handle with an integer ID, run by calling Start.
 */
namespace UdpKit.Threads {
  public interface IUdpThread {
    int ID { get; }
    void Start();
  }
}
