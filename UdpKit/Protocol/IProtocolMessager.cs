namespace UdpKit.Protocol {
    /// <summary>
    /// Creates, sends and dispatches protocol messages; ProtocolClient is the one implementation.
    /// </summary>
    public interface IProtocolMessager : IProtocolMessageHandler, IProtocolMessageSender, IProtocolMessageFactory {
    }
}
