/*
 * Lets a token write itself to a UdpPacket and read itself back from one.
 */
namespace UdpKit.Token {
    public interface IProtocolToken {
        void Read(UdpPacket packet);
        void Write(UdpPacket packet);
    }
}
