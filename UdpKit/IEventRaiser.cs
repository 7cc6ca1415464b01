/*
 * Raises one event of type T, where T is a UDP event.
 */
namespace UdpKit
{
    interface IEventRaiser<T> where T : IUdpEvent
    {
        void Raise(T ev);
    }
}
