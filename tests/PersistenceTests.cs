using System;
using System.Linq;
using System.Net;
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
    internal static ClientConnection Connect() =>
        new ClientConnection(new ConnectionConfiguration(0, new[] { new DnsEndPoint("127.0.0.1", 6379) }, null));

    static Host NewHost() =>
        new Host(Guid.NewGuid(), 42, new PeerGroups(), OnlineState.Online, DeviceToken.DeviceOS.Unknown, null, "name", "app", "1.0", new byte[] { 7 });

    static readonly byte[] Token = Guid.NewGuid().ToByteArray();

    [Fact]
    public void NewerSessionTakesTheLockAndTheOlderCannotWrite()
    {
        var store = Connect().HostPersistence;
        Host host = NewHost();
        Assert.True(store.LockSession(100, host.Id).Success);
        Assert.True(store.LockSession(200, host.Id).Success);

        var error = Assert.Throws<HostPersistenceError>(() => store.AddHost(100, host));
        Assert.Contains(host.Id.ToString(), error.Message);
        store.AddHost(200, host);
        Assert.Equal(host, store.FindHost(host.Id).Value);
    }

    [Fact]
    public void RegisteringATokenAgainKeepsTheHostAndAnotherHostReplacesIt()
    {
        var store = Connect().HostPersistence;
        Host first = NewHost(), second = NewHost();
        var token = new DeviceToken(DeviceToken.DeviceOS.iOS, Guid.NewGuid().ToByteArray());
        foreach (Host host in new[] { first, second })
        {
            store.LockSession(1, host.Id);
            store.AddHost(1, host);
        }
        store.RegisterDevice(1).Invoke(first.Id).Invoke(token);
        store.RegisterDevice(1).Invoke(first.Id).Invoke(token);
        Assert.True(store.IsHostDeviceTokenCurrentOwner.Invoke(store.FindHost(first.Id).Value));

        store.RegisterDevice(1).Invoke(second.Id).Invoke(token);
        Assert.True(store.IsHostDeviceTokenCurrentOwner.Invoke(store.FindHost(second.Id).Value));
        Assert.Null(store.FindHost(first.Id));
    }

    [Fact]
    public void InvalidTokensGetNoDeviceKey()
    {
        Assert.Null(KeyBuilder.DeviceKey(DeviceToken.DeviceOS.Unknown, Token));
        Assert.Null(KeyBuilder.DeviceKey(DeviceToken.DeviceOS.iOS, new byte[4]));
        Assert.Null(KeyBuilder.DeviceKey(DeviceToken.DeviceOS.iOS, new byte[0]));
        Assert.NotNull(KeyBuilder.DeviceKey(DeviceToken.DeviceOS.iOS, Token));
    }

    [Fact]
    public void RecordsPrintTheirFieldsButNotThePassword()
    {
        Assert.Contains("Name = \"name\"", NewHost().ToString());
        string text = new ConnectionConfiguration(3, new[] { new DnsEndPoint("localhost", 6379) }, "secret").ToString();
        Assert.Contains("Database = 3", text);
        Assert.DoesNotContain("secret", text);
    }

    [Fact]
    public void NullableStringsSurviveThePushMessageLayout()
    {
        var message = new PushCallNotification(null, DeviceToken.DeviceOS.iOS, Token, "caller", Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid(), null, "sdp", "2.0");
        Assert.Equal(message, PushCallNotification.Deserialize(message.Serialize));
    }

    [Fact]
    public void ErrorsAreLoggedWithReportingOffWhenNoDsnIsSet()
    {
        Assert.Null(Environment.GetEnvironmentVariable("SENTRY_DSN"));
        Assert.NotNull(SentryReporting.InitializeSentry);
        SentryReporting.LogAndReportError("summary", "detail {0}", 1);
    }

    [Fact]
    public void EventsGoOnTheWireAsTypeAndPayload()
    {
        SerializationSurrogateBuilder.BuildSerializers();
        Guid host = Guid.NewGuid();
        byte[] bytes = new ProtobufSerializer().Serialize(EventQueueMessage.NewHostDisconnect(new HostDisconnect(host)));
        Assert.Equal(new byte[] { 0x08, 2, 0x12, 16 }.Concat(host.ToByteArray()), bytes);
    }
}
