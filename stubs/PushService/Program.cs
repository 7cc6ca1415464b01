// Stand-in for the push service, an outside server that can't be had here. It subscribes to the
// master's push channel on Redis, decodes each event with the project's event-queue serializer and
// prints the push notifications it receives; it sends nothing to any device.
// Usage: PushService <push channel> [redis host:port]
using System;
using System.Net;
using System.Threading;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using UdpKit.PubSub;
using UdpKit.Redis;

static class Program
{
    static void Main(string[] args)
    {
        var redis = args.Length > 1 ? args[1].Split(':') : new[] { "127.0.0.1", "6379" };
        var endPoints = ListModule.OfArray(new[] { new DnsEndPoint(redis[0], int.Parse(redis[1])) });
        SerializationSurrogateBuilder.BuildSerializers();
        var connection = new ClientConnection(new ConnectionConfiguration(0, endPoints, null));
        var listener = ((EventQueue<EventQueueMessage>)connection.EventQueue).ConnectAsSubscriber();
        listener.Subscribe(args[0], FuncConvert.FromAction<string, EventQueueMessage>((channel, message) =>
        {
            if (message.Tag == EventQueueMessage.Tags.PushCallNotification || message.Tag == EventQueueMessage.Tags.PushCallCancelNotification)
            {
                Console.WriteLine(message);
            }
        }));
        Console.WriteLine("Listening on push channel {0}", args[0]);
        var stop = new ManualResetEvent(false);
        Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
        AppDomain.CurrentDomain.ProcessExit += (sender, e) => stop.Set();
        stop.WaitOne();
    }
}
