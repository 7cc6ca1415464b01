/*
 * Checks that messages written by one Context parse back in another Context as the same type, with
 * the same id and the writer's peer id. RoundTrip is the shared path: write into a 2048-byte
 * buffer, parse with a fresh Context, then compare the header fields. Other tests cover field
 * encodings, refused inputs, version comparison, and QueryManager's resend, timeout, uniqueness
 * and MultiAck handling.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UdpKit;
using UdpKit.Protocol;
using Xunit;

public class ProtocolMessageTests
{
	/// <summary>
	/// Stands in for a socket by keeping a copy of each sent packet in Sent.
	/// </summary>
	internal class FakeContext : IResponseContext
	{
		public UdpEndPoint EndPoint { get; set; }
		public readonly List<byte[]> Sent = new List<byte[]>();
		/// <summary>
		/// data[..length] copies the prefix, so a caller that reuses its buffer does not change
		/// what was recorded.
		/// </summary>
		public int Send(byte[] data, int length) { Sent.Add(data[..length]); return length; }
		public SocketPriority Priority => SocketPriority.LOW;
		public string Protocol => "UDP";
		public bool PeerToPeer => false;
		public bool PeerToServer => true;
	}

	static readonly Guid Peer = Guid.NewGuid();
	/// <summary>
	/// Every message is written by this Context, so RoundTrip can expect Peer in the parsed header
	/// even though the parser has another id.
	/// </summary>
	readonly Context ctx = new Context(Peer);
	static readonly UdpSession Session = new UdpSession(Guid.NewGuid(), 42UL, new byte[] { 1, 2 }, "user", OnlineState.Busy, "app", "1.0");

	T RoundTrip<T>(T message) where T : Message
	{
		var buffer = new byte[2048];
		var size = ctx.WriteMessage(message, buffer);
		var back = new Context(Guid.NewGuid()).ParseMessage(buffer, size);
		Assert.Equal(message.MessageId, back.MessageId);
		Assert.Equal(Peer, back.PeerId);
		return Assert.IsType<T>(back);
	}

	[Fact]
	public void EveryMessageKindParsesBackAsItsType()
	{
		// Counts every concrete Message subclass in the assembly, so adding or removing a message
		// kind changes the expected 31.
		var kinds = typeof(Message).Assembly.GetTypes().Where(t => t.IsSubclassOf(typeof(Message)) && !t.IsAbstract).ToList();
		Assert.Equal(31, kinds.Count);
		// Finds the parameterless generic CreateMessage overload, so it can be instantiated for
		// each kind found by reflection.
		var create = typeof(Context).GetMethod("CreateMessage", Type.EmptyTypes);
		foreach (var kind in kinds)
		{
			var message = (Message)create.MakeGenericMethod(kind).Invoke(ctx, null);
			// Kinds that have a public Host field get the shared session, so they are written with
			// a session and not null.
			kind.GetField("Host")?.SetValue(message, Session);
			// RoundTrip is a private instance generic method, so it is found with NonPublic and
			// Instance flags and then bound to each kind.
			var rt = typeof(ProtocolMessageTests).GetMethod(nameof(RoundTrip), System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
			rt.MakeGenericMethod(kind).Invoke(this, new object[] { message });
		}
	}

	[Fact]
	public void GuidIntAndStringFieldsParseBack()
	{
		var m = ctx.CreateMessage<AddICECandidate>();
		m.CallSessionId = Guid.NewGuid(); m.RemotePeerId = Guid.NewGuid(); m.SDPMlineIndex = -7; m.SDPMid = "audio"; m.ICECandidate = null;
		var back = RoundTrip(m);
		// The negative index and the null string must both come back as they were sent.
		Assert.Equal((m.CallSessionId, m.RemotePeerId, -7, "audio", (string)null), (back.CallSessionId, back.RemotePeerId, back.SDPMlineIndex, back.SDPMid, back.ICECandidate));
		var connect = ctx.CreateMessage<PeerConnect>();
		// A non-ASCII character checks that strings keep their characters when written and parsed.
		connect.UserFullName = "Zoë";
		Assert.Equal("Zoë", RoundTrip(connect).UserFullName);
	}

	[Fact]
	public void SdpBytesAndDeviceTokenFieldsParseBack()
	{
		var call = ctx.CreateMessage<CallerInitiate>();
		call.SDP = new SDP("v=0"); call.Token = new byte[] { 9, 8, 7 }; call.ApplicationVersion = "2.1";
		var back = RoundTrip(call);
		Assert.Equal(("v=0", "2.1"), (back.SDP.String, back.ApplicationVersion));
		Assert.Equal(call.Token, back.Token);

		var reg = ctx.CreateMessage<HostRegister>();
		// A session number just below ulong.MaxValue checks that the full unsigned range is kept.
		reg.Host = Session; reg.DeviceToken = new DeviceToken(DeviceToken.DeviceOS.Android, new byte[] { 0xAB }); reg.SessionNumber = ulong.MaxValue - 1;
		var r = RoundTrip(reg);
		Assert.Equal((reg.DeviceToken, reg.SessionNumber), (r.DeviceToken, r.SessionNumber));
	}

	[Fact]
	public void EnumAndResultFieldsParseBack()
	{
		var end = ctx.CreateMessage<CancelIncomingSession>();
		end.Reason = CallSessionTermination.Rejected;
		Assert.Equal(CallSessionTermination.Rejected, RoundTrip(end).Reason);
		var status = ctx.CreateMessage<HostStatusChange>();
		status.OnlineState = OnlineState.Away;
		Assert.Equal(OnlineState.Away, RoundTrip(status).OnlineState);
		// Creating the result from end makes its Query equal to end's MessageId, as the assertion
		// below checks.
		var result = ctx.CreateMessage<NetworkChannelConnectResult>(end);
		result.Version = "3";
		var res = RoundTrip(result);
		Assert.Equal((end.MessageId, "3"), (res.Query, res.Version));
	}

	[Fact]
	public void SessionFieldsParseBackWithSizeBlitCounts()
	{
		var multi = ctx.CreateMessage<MultiHostInfo>();
		Assert.True(multi.AddHost(Session));
		Assert.True(multi.AddHost(new UdpSession()));
		var buffer = new byte[2048];
		// The written size is exactly the header plus Blit's size for the host list, so no other
		// bytes go into this message.
		Assert.Equal(Message.HEADER_SIZE + Blit.GetBytesSize(multi.Hosts.ToList()), ctx.WriteMessage(multi, buffer));
		var hosts = RoundTrip(multi).Hosts;
		Assert.Equal(Session.ToString(), hosts[0].ToString());
		Assert.Equal(new byte[] { 1, 2 }, hosts[0].ProtocolToken);
		// A default UdpSession comes back with a null user identifier.
		Assert.Null(hosts[1].UserIdentifier);

		var lan = ctx.CreateMessage<BroadcastSession>();
		lan.Host = Session; lan.Port = 24000;
		var l = RoundTrip(lan);
		Assert.Equal((24000, "user"), (l.Port, l.Host.UserIdentifier));
	}

	[Fact]
	public void UnknownTypeAndShortBufferAreRefused()
	{
		var buffer = new byte[2048];
		var call = ctx.CreateMessage<CallerInitiate>();
		call.ApplicationVersion = "1";
		var size = ctx.WriteMessage(call, buffer);
		// Both a buffer one byte short of the written size and a 20-byte buffer are refused.
		Assert.Throws<FormatException>(() => ctx.ParseMessage(buffer, size - 1));
		Assert.Throws<FormatException>(() => ctx.ParseMessage(buffer, 20));
		// An out-of-range value at byte 1 is refused, and so is a changed byte 0 below.
		buffer[1] = 250;
		Assert.Throws<FormatException>(() => ctx.ParseMessage(buffer, size));
		buffer[0] = 0xFC;
		Assert.Throws<FormatException>(() => ctx.ParseMessage(buffer, size));
	}

	[Fact]
	public void VersionsCompareWithOrWithoutAnAppName()
	{
		var unnamed = new VersionBase("", 3, 2, 12);
		// == ignores the app name, so "" and "beta" at 3.2.12 compare equal.
		Assert.True(unnamed == new VersionBase("beta", 3, 2, 12));
		Assert.False(unnamed.Equals(UdpKit.Version.Current));
		Assert.True(unnamed.CompareTo(new VersionBase("", 3, 1, 0)) > 0);
		// Version.Current compares equal to 3.2.0, and comparing it with a VersionBase built from
		// appName and an empty string throws.
		Assert.Equal(0, UdpKit.Version.Current.CompareTo((object)new UdpKit.Version(3, 2, 0)));
		Assert.Throws<InvalidOperationException>(() => UdpKit.Version.Current.CompareTo((object)new VersionBase(UdpKit.Version.appName, "", 9, 0, 0)));
	}

	[Fact]
	public void QueryIsResentThenTimesOutUnlessAcked()
	{
		var resent = new List<Message>();
		var failed = new List<Query>();
		// The first callback receives each resent message and the second receives each query that
		// fails.
		var qm = new QueryManager((m, c) => resent.Add(m), failed.Add);
		var target = new FakeContext();
		var lost = ctx.CreateMessage<GetHostList>();
		var acked = ctx.CreateMessage<PeerConnect>();
		qm.ProcessSend(lost, target, 1000);
		qm.ProcessSend(acked, target, 1000);
		// The Ack returns the acked query and marks it as succeeded, so it is never resent below.
		Assert.Equal(acked, Assert.Single(qm.ProcessResult(ctx.CreateMessage<Ack>(acked))));
		Assert.True(acked.Succeeded);

		// Sent at 1000, the lost query is first resent at 1500 (500 later) and again at 2500 (1000
		// after that), but not at 2400.
		qm.Update(1499);
		Assert.Empty(resent);
		qm.Update(1500);
		qm.Update(2400);
		Assert.Equal(new Message[] { lost }, resent);
		qm.Update(2500);
		Assert.Equal(2, resent.Count);
		// By 16000 the query has failed and been reported once. Later updates do not report it
		// again.
		qm.Update(16000);
		Assert.Equal(new Query[] { lost }, failed);
		Assert.True(lost.Failed);
		qm.Update(40000);
		Assert.Single(failed);
	}

	[Fact]
	public void UniqueQueryFailsTheOlderOneToTheSameTarget()
	{
		var qm = new QueryManager((m, c) => { }, q => { });
		var target = new FakeContext();
		var older = ctx.CreateMessage<DeviceTokenRegister>();
		qm.ProcessSend(older, target, 0);
		// A second DeviceTokenRegister to the same target fails the older one, and a late Ack for
		// it returns nothing.
		qm.ProcessSend(ctx.CreateMessage<DeviceTokenRegister>(), target, 10);
		Assert.True(older.Failed);
		Assert.Empty(qm.ProcessResult(ctx.CreateMessage<Ack>(older)));
	}

	[Fact]
	public void MultiAckCombinesUpToTheSizeLimit()
	{
		var full = ctx.CreateMessage<MultiAck>();
		var queries = new List<Query>();
		// Adds fresh queries until AddAck refuses one. The refused query is not kept in queries.
		for (var q = ctx.CreateMessage<GetHostList>(); full.AddAck(q); q = ctx.CreateMessage<GetHostList>())
			queries.Add(q);
		Assert.True(queries.Count > 10);
		Assert.True(ctx.WriteMessage(full, new byte[2048]) <= Constants.MaximumDatagramSize);
		Assert.Equal(queries.Select(q => q.MessageId), RoundTrip(full).Acks);

		var one = ctx.CreateMessage<MultiAck>();
		one.AddAck(queries[0]);
		// A full MultiAck takes no more acks, an empty one from the same Context does, and one
		// from a Context with another peer id does not.
		Assert.False(full.CombineAcks(one));
		var other = ctx.CreateMessage<MultiAck>();
		Assert.True(other.CombineAcks(one));
		Assert.False(new Context(Guid.NewGuid()).CreateMessage<MultiAck>().CombineAcks(one));

		var qm = new QueryManager((m, c) => { }, q => { });
		qm.ProcessSend(queries[0], new FakeContext(), 0);
		qm.ProcessSend(queries[1], new FakeContext(), 0);
		// Of all the acks in full, only the two queries registered with this manager are returned.
		Assert.Equal(2, qm.ProcessResult(full).Count());
	}
}
