using UdpKit;

namespace UdpKit {
    /// <summary>
    /// The base event contract: marks the events a socket raises (IEventRaiser).
    /// </summary>
    internal interface IUdpEvent
    {
    }

    /// <summary>
    /// Adds a typed event kind on top of the base event contract.
    /// </summary>
    internal interface IUdpEvent<T> : IUdpEvent
    {
        T Type { get; }
    }
}
