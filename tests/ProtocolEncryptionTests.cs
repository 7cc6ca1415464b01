using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using UdpKit;
using UdpKit.Encryption;
using Xunit;

public class ProtocolEncryptionTests
{
	class AesFactory : ISymmetricEncryptorFactory
	{
		public ISymmetricEncryptor Create() => new AES256();
		public ISymmetricEncryptor Create(byte[] key) => new AES256(key);
	}

	static (string publicKey, ServerEncryption server) MakeServer()
	{
		using var rsa = RSA.Create(2048);
		var cert = new CertificateRequest("CN=master", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1).CreateSelfSigned(DateTimeOffset.Now, DateTimeOffset.Now.AddDays(1));
		var path = Path.GetTempFileName();
		File.WriteAllBytes(path, cert.Export(X509ContentType.Pkcs12, "pw"));
		var server = new ServerEncryption(new AesFactory(), new PrivateCertificateRSAEncryptor(path, "pw"));
		File.Delete(path);
		return (Convert.ToBase64String(cert.PublicKey.ExportSubjectPublicKeyInfo()), server);
	}

	static byte[] Read(ServerEncryption server, byte[] packet, out Guid id) => server.Decrypt((byte[])packet.Clone(), packet.Length, out id);

	[Fact]
	public void ClientPacketIsReadOnlyWithTheMatchingPrivateKey()
	{
		var (publicKey, server) = MakeServer();
		var (_, stranger) = MakeServer();
		var peer = Guid.NewGuid();
		var client = new ClientEncryption(new AesFactory(), peer);
		client.Enable(publicKey);
		var wire = new ProtocolMessageTests.FakeContext();
		var packet = new byte[] { 0xFF, 1, 2, 3 };
		client.ServerCreateResponseContext(wire, peer, Guid.Empty).Send(packet, packet.Length);

		Assert.Equal(2, wire.Sent.Count);
		Assert.All(wire.Sent, p => Assert.Equal(BaseEncryption.EncryptedMessageHeader, p[0]));
		Assert.Equal(new byte[7], Read(server, wire.Sent[0], out var id));
		Assert.Equal(peer, id);
		Assert.Equal(packet, Read(server, wire.Sent[1], out _));

		Assert.Empty(Read(stranger, wire.Sent[0], out _));
		Assert.Empty(Read(stranger, wire.Sent[1], out _));

		// Once a server reply decrypts, the key message is no longer sent.
		var reply = new ProtocolMessageTests.FakeContext();
		server.CreateResponseContext(reply, peer).Send(packet, packet.Length);
		IResponseContext context = reply;
		var buffer = new byte[2048];
		reply.Sent[0].CopyTo(buffer, 0);
		Assert.Equal(packet.Length, client.Decrypt(Guid.Empty, buffer, reply.Sent[0].Length, ref context));
		Assert.Equal(packet, buffer[..packet.Length]);
		wire.Sent.Clear();
		client.ServerCreateResponseContext(wire, peer, Guid.Empty).Send(packet, packet.Length);
		Assert.Single(wire.Sent);
	}
}
