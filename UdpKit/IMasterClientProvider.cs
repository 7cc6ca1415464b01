/*
 * Exposes a master client; IUdpSocket extends this, so every socket hands out its own master
 * client.
 */
namespace UdpKit {

    public interface IMasterClientProvider {
        IMasterClient MasterClient { get; }
    }
}
