using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using StackExchange.Redis.Extensions.Core;
using UdpKit.PubSub;
using UdpKit;
using UdpKit.Master.DataAccess;
using UdpKit.Master.Models;
using UdpKit.PubSub.Messages;
using UdpKit.Redis;
using Xunit;

public class PersistenceTests
{
    /// <summary>
    /// A new connection on every call, on database 0 with no password. The tests never dispose it.
    /// </summary>
    internal static ClientConnection Connect() =>
        new ClientConnection(new ConnectionConfiguration(0, new[] { new DnsEndPoint("127.0.0.1", 6379) }, null));

    /// <summary>
    /// A random id with fixed fields, Online, an Unknown device OS and a null token.
    /// </summary>
    static Host NewHost(PeerGroups groups) =>
        new Host(Guid.NewGuid(), 42, groups, OnlineState.Online, DeviceToken.DeviceOS.Unknown, null, "name", "app", "1.0", new byte[] { 7 });

    static readonly byte[] Token = Guid.NewGuid().ToByteArray();

    [Fact]
    public void HostIsStoredAndListedByItsGroup()
    {
        var store = Connect().HostPersistence;
        Guid group = Guid.NewGuid();
        Host host = NewHost(new PeerGroups().Add(group));
        // The lock comes first: AddHost with a session that does not hold the host's lock throws,
        // as the next test shows.
        store.LockSession(1, host.Id);
        store.AddHost(1, host);

        Assert.Equal(new[] { host }, store.GetHostList.Invoke(new[] { group }));
        // Distinct leaves one element only if the record read back equals the one stored.
        Assert.Single(new[] { host, store.FindHost(host.Id).Value }.Distinct());
        Assert.Contains(host.Id, store.AllHosts());
        Assert.Contains(group, store.AllGroups());
    }

    [Fact]
    public void NewerSessionTakesTheLockAndTheOlderCannotWrite()
    {
        var store = Connect().HostPersistence;
        Host host = NewHost(new PeerGroups());
        // Session 100 takes the lock, and then 200 takes it too. A higher session number wins the
        // lock over a lower one.
        Assert.True(store.LockSession(100, host.Id).Success);
        Assert.True(store.LockSession(200, host.Id).Success);

        // Coming back with 100 now fails and reports 200 as the holder.
        var older = store.LockSession(100, host.Id);
        Assert.False(older.Success);
        Assert.Equal(200, older.ExistingSession.Value);
        // The older session can no longer write, and the error names the host id.
        var error = Assert.Throws<HostPersistenceError>(() => store.AddHost(100, host));
        Assert.Contains(host.Id.ToString(), error.Message);
        store.AddHost(200, host);
        Assert.Equal(host, store.FindHost(host.Id).Value);
    }

    [Fact]
    public void DeviceTokenIsRegisteredOwnedAndUnregistered()
    {
        var store = Connect().HostPersistence;
        Host host = NewHost(new PeerGroups());
        store.LockSession(1, host.Id);
        store.AddHost(1, host);
        // Curried: session, then host id, then token.
        store.RegisterDevice(1).Invoke(host.Id).Invoke(new DeviceToken(DeviceToken.DeviceOS.Android, Token));
        Host registered = store.FindHost(host.Id).Value;
        Assert.True(store.IsHostDeviceTokenCurrentOwner.Invoke(registered));

        store.UnregisterDevice(1).Invoke(host.Id);
        Assert.Null(store.FindHost(host.Id).Value.DeviceToken);
        // The snapshot read before unregistering still holds the token, yet it no longer counts as
        // the owner, so ownership is decided by the store and not by the record alone.
        Assert.False(store.IsHostDeviceTokenCurrentOwner.Invoke(registered));
    }

    [Fact]
    public void PushNotificationIsRecordedOncePerCallSession()
    {
        var push = Connect().PushPersistence;
        Guid call = Guid.NewGuid(), callee = Guid.NewGuid();
        Assert.False(push.HasNotificationBeenSent(call, callee));
        // Recording returns true the first time and false for a repeat. The record is per call and
        // callee, so another call for the same callee is not marked.
        Assert.True(push.NotificationSent(call, callee));
        Assert.True(push.HasNotificationBeenSent(call, callee));
        Assert.False(push.NotificationSent(call, callee));
        Assert.False(push.HasNotificationBeenSent(Guid.NewGuid(), callee));
    }

    [Fact]
    public void RegisteringATokenAgainKeepsTheHostAndAnotherHostReplacesIt()
    {
        var store = Connect().HostPersistence;
        Host first = NewHost(new PeerGroups()), second = NewHost(new PeerGroups());
        var token = new DeviceToken(DeviceToken.DeviceOS.iOS, Guid.NewGuid().ToByteArray());
        foreach (Host host in new[] { first, second })
        {
            store.LockSession(1, host.Id);
            store.AddHost(1, host);
        }
        store.RegisterDevice(1).Invoke(first.Id).Invoke(token);
        // Registering the same token again for the same host keeps that host the owner.
        store.RegisterDevice(1).Invoke(first.Id).Invoke(token);
        Assert.True(store.IsHostDeviceTokenCurrentOwner.Invoke(store.FindHost(first.Id).Value));

        store.RegisterDevice(1).Invoke(second.Id).Invoke(token);
        Assert.True(store.IsHostDeviceTokenCurrentOwner.Invoke(store.FindHost(second.Id).Value));
        // Once the second host takes the token, the first host's record is gone and FindHost gives
        // null.
        Assert.Null(store.FindHost(first.Id));
    }

    [Fact]
    public void InvalidTokensGetNoDeviceKey()
    {
        // These cases yield no key: an Unknown OS, four zero bytes, and no bytes at all. The
        // 16-byte iOS token does yield one.
        Assert.Null(KeyBuilder.DeviceKey(DeviceToken.DeviceOS.Unknown, Token));
        Assert.Null(KeyBuilder.DeviceKey(DeviceToken.DeviceOS.iOS, new byte[4]));
        Assert.Null(KeyBuilder.DeviceKey(DeviceToken.DeviceOS.iOS, new byte[0]));
        Assert.NotNull(KeyBuilder.DeviceKey(DeviceToken.DeviceOS.iOS, Token));
    }

    [Fact]
    public void RecordsPrintTheirFieldsButNotThePassword()
    {
        Assert.Contains("Name = \"name\"", NewHost(new PeerGroups()).ToString());
        string text = new ConnectionConfiguration(3, new[] { new DnsEndPoint("localhost", 6379) }, "secret").ToString();
        Assert.Contains("Database = 3", text);
        // The connection record prints its database but not its password.
        Assert.DoesNotContain("secret", text);
    }

    [Fact]
    public void NullableStringsSurviveThePushMessageLayout()
    {
        // Two of the string fields are null. The message must still equal itself after a round
        // trip through its own Serialize and Deserialize.
        var message = new PushCallNotification(null, DeviceToken.DeviceOS.iOS, Token, "caller", Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid(), null, "sdp", "2.0");
        Assert.Equal(message, PushCallNotification.Deserialize(message.Serialize));
    }

    [Fact]
    public void ErrorsAreLoggedWithReportingOffWhenNoDsnIsSet()
    {
        // Needs SENTRY_DSN to be unset. Logging an error must then go through without throwing.
        Assert.Null(Environment.GetEnvironmentVariable("SENTRY_DSN"));
        Assert.NotNull(SentryReporting.InitializeSentry);
        SentryReporting.LogAndReportError("summary", "detail {0}", 1);
    }

    [Fact]
    public async Task EventPublishedOnOneConnectionIsReceivedDecodedOnAnother()
    {
        // The serializers are built before any event is encoded or decoded.
        SerializationSurrogateBuilder.BuildSerializers();
        EventQueueListener<EventQueueMessage> listener = ((EventQueue<EventQueueMessage>)Connect().EventQueue).ConnectAsSubscriber();
        EventQueueBroadcaster<EventQueueMessage> publisher = ((EventQueue<EventQueueMessage>)Connect().EventQueue).ConnectAsPublisher();
        string channel = ChannelBuilder.PeerChannel(Guid.NewGuid());
        var received = new TaskCompletionSource<EventQueueMessage>();
        // The subscription is made before publishing, since Redis pub/sub keeps no messages for
        // later subscribers. TrySetResult ignores any further messages.
        listener.Subscribe(channel, FuncConvert.FromAction<string, EventQueueMessage>((_, message) => received.TrySetResult(message)));

        var sent = EventQueueMessage.NewPushCallNotification(new PushCallNotification("app", DeviceToken.DeviceOS.iOS, Token, "caller", Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid(), null, "sdp", null));
        publisher.Publish(channel, sent);
        // Fails after 5 s if nothing has arrived.
        Assert.Equal(sent, await received.Task.WaitAsync(TimeSpan.FromSeconds(5)));
    }

    [Fact]
    public void EventsGoOnTheWireAsTypeAndPayload()
    {
        SerializationSurrogateBuilder.BuildSerializers();
        Guid host = Guid.NewGuid();
        byte[] bytes = new ProtobufSerializer().Serialize(EventQueueMessage.NewHostDisconnect(new HostDisconnect(host)));
        // In protobuf wire format, 0x08 is field 1 as a varint, holding the event type 2. 0x12 is
        // field 2, length-delimited, and its length of 16 is followed by the Guid's bytes.
        Assert.Equal(new byte[] { 0x08, 2, 0x12, 16 }.Concat(host.ToByteArray()), bytes);
    }
}
