using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;
using Microsoft.FSharp.Core;
using UdpKit;
using UdpKit.Interfaces;
using UdpKit.PubSub;
using UdpKit.Redis;
using udpkit.zeus.healthcheck;
using Xunit;

namespace UdpKit.Tests
{
	/// <summary>
	/// A host and a caller on one master, a second caller on another master over the same Redis,
	/// all in one group; the first master publishes push notifications on its own channel, which
	/// the fixture listens to.
	/// </summary>
	public sealed class CallsFixture : IDisposable
	{
		public readonly string PushChannel = "push-" + Guid.NewGuid();
		internal readonly TestMaster First, Second;
		public readonly UdpSocket Host, Caller, FarCaller;
		public readonly Guid HostId = Guid.NewGuid(), CallerId = Guid.NewGuid(), FarCallerId = Guid.NewGuid();
		public IUserSession HostSession, FarHostSession;
		public readonly BlockingCollection<EventQueueMessage> Pushed = new BlockingCollection<EventQueueMessage>();
		public readonly ClientConnection Store = new ClientConnection(TestMaster.Store);

		public CallsFixture()
		{
			First = new TestMaster(pushChannel: PushChannel);
			Second = new TestMaster();
			((EventQueue<EventQueueMessage>)Store.EventQueue).ConnectAsSubscriber().Subscribe(PushChannel, FuncConvert.FromAction<string, EventQueueMessage>((channel, message) => Pushed.Add(message)));
			var group = Guid.NewGuid();
			Host = Connect(First, HostId, group);
			Caller = Connect(First, CallerId, group);
			FarCaller = Connect(Second, FarCallerId, group);
			Calls.WaitFor<ApplicationEvent>(Host, e => e.Type == ApplicationEventType.MasterServerPeerConnected, 15000);
			Host.SetHostInfo("calls test", "host " + HostId, new byte[0], "1.0", new DeviceToken());
			Calls.WaitFor<ApplicationEvent>(Host, e => e.Type == ApplicationEventType.MasterServerHostRegistered);
			HostSession = Calls.WaitFor<SessionListNewHostEvent>(Caller, e => e.Session.UserIdentifier == "host " + HostId, 15000).Session;
			FarHostSession = Calls.WaitFor<SessionListNewHostEvent>(FarCaller, e => e.Session.UserIdentifier == "host " + HostId, 15000).Session;
		}

		static UdpSocket Connect(TestMaster master, Guid id, Guid group)
		{
			var socket = new UdpSocket(new MinimalDotNetPlatform(false), new UserDetails("calls test", id), HealthCheckVersion.Current);
			socket.Start(new UdpEndPoint(UdpIPv4Address.Any, 0), null);
			socket.MasterServerConnect(new UdpEndPoint(UdpIPv4Address.Parse("127.0.0.1"), (ushort)master.Port), new[] { group }, false);
			return socket;
		}

		public void Dispose()
		{
			Host.Close();
			Caller.Close();
			FarCaller.Close();
			First.Dispose();
			Second.Dispose();
			((IDisposable)Store).Dispose();
		}
	}

	public class Calls : IClassFixture<CallsFixture>
	{
		readonly CallsFixture f;

		public Calls(CallsFixture fixture)
		{
			f = fixture;
		}

		/// <summary>
		/// The first event of type T on the socket that matches; other events are dropped.
		/// </summary>
		internal static T WaitFor<T>(UdpSocket socket, Func<T, bool> match, int milliseconds = 8000) where T : ApplicationEvent
		{
			var clock = Stopwatch.StartNew();
			while (clock.ElapsedMilliseconds < milliseconds)
			{
				if (!socket.Poll(out ApplicationEvent ev))
					Thread.Sleep(5);
				else if (ev is T t && match(t))
					return t;
			}
			throw new TimeoutException("no " + typeof(T).Name);
		}

		SessionConnectRequestEvent Offer(UdpSocket caller, Guid callerId, IUserSession host, Guid call)
		{
			caller.Connect(host, call, new byte[] { 7 }, "offer " + call);
			var request = WaitFor<SessionConnectRequestEvent>(f.Host, e => e.CallSessionId == call);
			Assert.Equal(callerId, request.RemotePeerId);
			Assert.Equal("offer " + call, request.RemoteSDP);
			return request;
		}

		void FullCall(UdpSocket caller, Guid callerId, IUserSession host)
		{
			var call = Guid.NewGuid();
			Offer(caller, callerId, host, call);
			caller.SendICECandidate(call, f.HostId, "caller candidate", 1, "audio");
			Assert.Equal("caller candidate", WaitFor<SessionReceivedICECandidateEvent>(f.Host, e => e.CallSessionId == call && e.RemotePeerId == callerId).ICECandidate);
			f.Host.SendICECandidate(call, callerId, "host candidate", 2, "video");
			Assert.Equal("video", WaitFor<SessionReceivedICECandidateEvent>(caller, e => e.CallSessionId == call && e.RemotePeerId == f.HostId).SDPMid);
			f.Host.Accept(call, callerId, "answer");
			Assert.Equal("answer", WaitFor<AcceptedEvent>(caller, e => e.CallSessionId == call && e.RemotePeerId == f.HostId).SDP);
			caller.End(call, f.HostId);
			WaitFor<SessionEndedEvent>(f.Host, e => e.CallSessionId == call && e.RemotePeerId == callerId);
		}

		[Fact]
		public void CallIsOfferedExchangesCandidatesIsAcceptedAndEnded() => FullCall(f.Caller, f.CallerId, f.HostSession);

		[Fact]
		public void CallPassesBetweenTwoMastersSharingTheStore() => FullCall(f.FarCaller, f.FarCallerId, f.FarHostSession);

		[Fact]
		public void ReconnectOffersTheCallAgain()
		{
			var call = Guid.NewGuid();
			f.Caller.Reconnect(f.HostId, call, new byte[0], "again");
			Assert.Equal("again", WaitFor<SessionConnectRequestEvent>(f.Host, e => e.CallSessionId == call).RemoteSDP);
		}

		[Fact]
		public void CallCancelledByTheCallerEndsAtTheHost()
		{
			var call = Guid.NewGuid();
			Offer(f.Caller, f.CallerId, f.HostSession, call);
			f.Caller.Cancel(call, f.HostId);
			WaitFor<SessionEndedEvent>(f.Host, e => e.CallSessionId == call && e.RemotePeerId == f.CallerId);
		}

		[Fact]
		public void CallRejectedByTheHostEndsAtTheCaller()
		{
			var call = Guid.NewGuid();
			Offer(f.Caller, f.CallerId, f.HostSession, call);
			f.Host.Reject(call, f.CallerId);
			WaitFor<SessionEndedEvent>(f.Caller, e => e.CallSessionId == call && e.RemotePeerId == f.HostId);
		}

		[Fact]
		public void RejectFromAHostThatIsNoPeerReachesTheCaller()
		{
			using (var caller = new RawClient(f.First))
			using (var host = new RawClient(f.First))
			{
				caller.RegisterPeer(Guid.NewGuid());
				Assert.NotNull(host.RegisterHost(Guid.NewGuid(), (ulong)DateTime.UtcNow.Ticks));
				var call = Guid.NewGuid();
				host.Send<UdpKit.Protocol.CancelIncomingSession>(m => { m.CallSessionId = call; m.RemotePeerId = caller.Id; });
				Assert.NotNull(caller.Receive<UdpKit.Protocol.EndSession>(m => m.CallSessionId == call && m.RemotePeerId == host.Id));
			}
		}

		void SetStatus(OnlineState state, UdpSocket seenBy)
		{
			f.Host.MasterServerUpdateStatus(state);
			WaitFor<SessionListHostUpdatedEvent>(seenBy, e => e.Session.UserIdentifier == f.HostSession.UserIdentifier && e.Session.OnlineState == state);
		}

		[Fact]
		public void StatusChangeIsSeenByAPeerInTheGroup()
		{
			SetStatus(OnlineState.Busy, f.FarCaller);
			SetStatus(OnlineState.Online, f.FarCaller);
		}

		[Fact]
		public void SessionListIsAnswered()
		{
			f.Caller.MasterServerRequestSessionList();
			WaitFor<SessionListHostUpdatedEvent>(f.Caller, e => e.Session.UserIdentifier == f.HostSession.UserIdentifier);
		}

		[Fact]
		public void ErrorIsRelayedToTheOtherClient()
		{
			var error = Guid.NewGuid();
			f.Caller.MasterServerRelayClientError(f.HostSession, error);
			WaitFor<MasterServerRelayedClientErrorEvent>(f.Host, e => e.ErrorId == error);
		}

		bool OwnsToken(DeviceToken token)
		{
			var clock = Stopwatch.StartNew();
			while (clock.ElapsedMilliseconds < 5000)
			{
				var host = f.Store.HostPersistence.FindHost(f.HostId);
				if (host != null && host.Value.DeviceOS == token.OS && f.Store.HostPersistence.IsHostDeviceTokenCurrentOwner.Invoke(host.Value))
					return true;
				Thread.Sleep(50);
			}
			return false;
		}

		static DeviceToken NewToken() => new DeviceToken(DeviceToken.DeviceOS.iOS, Guid.NewGuid().ToByteArray());

		[Fact]
		public void DeviceTokenIsRegisteredAndUnregistered()
		{
			var token = NewToken();
			f.Host.MasterClient.SetDeviceToken(token);
			Assert.True(OwnsToken(token));
			f.Host.MasterClient.UnregisterDevice();
			Thread.Sleep(1000);
			Assert.False(OwnsToken(token));
		}

		[Fact]
		public void CallToAnAwayHostWithADeviceTokenIsPushedOnceAndItsCancelToo()
		{
			var token = NewToken();
			f.Host.MasterClient.SetDeviceToken(token);
			Assert.True(OwnsToken(token));
			// Away on iOS: pushed although not Online, so the cancel must follow too.
			SetStatus(OnlineState.Away, f.Caller);
			while (f.Pushed.TryTake(out _)) { }
			var call = Guid.NewGuid();
			Offer(f.Caller, f.CallerId, f.HostSession, call);
			f.Caller.Reconnect(f.HostId, call, new byte[0], "again");
			WaitFor<SessionConnectRequestEvent>(f.Host, e => e.CallSessionId == call);
			f.Caller.Cancel(call, f.HostId);
			WaitFor<SessionEndedEvent>(f.Host, e => e.CallSessionId == call);
			Assert.True(f.Pushed.TryTake(out var push, 2000));
			var notification = Assert.IsType<EventQueueMessage.PushCallNotification>(push).Item;
			Assert.Equal(call, notification.CallSessionId);
			Assert.Equal(token.Bytes, notification.DeviceToken);
			Assert.True(f.Pushed.TryTake(out var cancel, 2000));
			Assert.Equal(call, Assert.IsType<EventQueueMessage.PushCallCancelNotification>(cancel).Item.CallSessionId);
			Assert.False(f.Pushed.TryTake(out _, 500));
			SetStatus(OnlineState.Online, f.Caller);
		}
	}
}
