using UdpKit;

namespace UdpKit {
    /// <summary>
    /// Adds a typed event kind on top of the base event contract.
    /// </summary>
    internal interface IUdpEvent<T> : IUdpEvent
    {
        T Type { get; }
    }
}
