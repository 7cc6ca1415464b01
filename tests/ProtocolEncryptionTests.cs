/*
 * Checks that a client enabled with a server's public key produces packets that only the matching
 * server can read. The first send also carries a key message with the client's id, and that key
 * message stops once a reply from the server decrypts. MakeServer builds a fresh certificate for
 * each server, so two calls give unrelated keys.
 */
using System;
using UdpKit;
using UdpKit.Encryption;
using UdpKit.Tests;
using udpkit.zeus.healthcheck;
using Xunit;

public class ProtocolEncryptionTests
{
	// The health check's AES factory, as its platform hands it to the socket.
	static readonly ISymmetricEncryptorFactory Aes = new MinimalDotNetPlatform(false).EncryptorFactory;

	static (string publicKey, ServerEncryption server) MakeServer()
	{
		using var certificate = new TestCertificate();
		return (certificate.PublicKey, new ServerEncryption(Aes, new PrivateCertificateRSAEncryptor(certificate.Path, TestCertificate.Password)));
	}

	/// <summary>
	/// Decrypts a copy, so the captured packet bytes stay unchanged for the later read by the other
	/// server.
	/// </summary>
	static byte[] Read(ServerEncryption server, byte[] packet, out Guid id) => server.Decrypt((byte[])packet.Clone(), packet.Length, out id);

	[Fact]
	public void ClientPacketIsReadOnlyWithTheMatchingPrivateKey()
	{
		var (publicKey, server) = MakeServer();
		var (_, stranger) = MakeServer();
		var peer = Guid.NewGuid();
		var client = new ClientEncryption(Aes, peer);
		client.Enable(publicKey);
		var wire = new ProtocolMessageTests.FakeContext();
		var packet = new byte[] { 0xFF, 1, 2, 3 };
		// The first send after Enable produces two packets: a key message followed by the
		// encrypted data.
		client.ServerCreateResponseContext(wire, peer, Guid.Empty).Send(packet, packet.Length);

		Assert.Equal(2, wire.Sent.Count);
		Assert.All(wire.Sent, p => Assert.Equal(BaseEncryption.EncryptedMessageHeader, p[0]));
		// The key message decrypts to seven zero bytes and yields the client's peer id through the
		// out parameter.
		Assert.Equal(new byte[7], Read(server, wire.Sent[0], out var id));
		Assert.Equal(peer, id);
		Assert.Equal(packet, Read(server, wire.Sent[1], out _));

		// A server holding a different private key gets an empty result for both packets.
		Assert.Empty(Read(stranger, wire.Sent[0], out _));
		Assert.Empty(Read(stranger, wire.Sent[1], out _));

		// Once a server reply decrypts, the key message is no longer sent.
		var reply = new ProtocolMessageTests.FakeContext();
		server.CreateResponseContext(reply, peer).Send(packet, packet.Length);
		IResponseContext context = reply;
		var buffer = new byte[2048];
		// The reply is copied into a larger buffer because the client decrypts into that buffer
		// and returns the plaintext length.
		reply.Sent[0].CopyTo(buffer, 0);
		Assert.Equal(packet.Length, client.Decrypt(Guid.Empty, buffer, reply.Sent[0].Length, ref context));
		Assert.Equal(packet, buffer[..packet.Length]);
		wire.Sent.Clear();
		client.ServerCreateResponseContext(wire, peer, Guid.Empty).Send(packet, packet.Length);
		// With the key already accepted, only the data packet goes out.
		Assert.Single(wire.Sent);
	}
}
