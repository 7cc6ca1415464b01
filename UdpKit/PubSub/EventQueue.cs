namespace UdpKit.PubSub
{
    using Microsoft.FSharp.Core;

    /// <summary>
    /// A queue of events between masters; each agent gets its own publisher and subscriber.
    /// </summary>
    public interface EventQueue<T>
    {
        EventQueueBroadcaster<T> ConnectAsPublisher();

        EventQueueListener<T> ConnectAsSubscriber();
    }

    public interface EventQueueBroadcaster<T>
    {
        void Publish(string channel, T message);
    }

    /// <summary>
    /// The handler gets the channel name, then the decoded event.
    /// </summary>
    public interface EventQueueListener<T>
    {
        void Subscribe(string channel, FSharpFunc<string, FSharpFunc<T, Unit>> onEvent);

        void Unsubscribe(string channel);
    }
}
