/*
 * Checks the health check end to end over the encrypted channel. A self-signed certificate is
 * written to a temporary file, a test master is started with it, and the client is given the
 * matching public key. The run has to report success.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using UdpKit;
using udpkit.zeus.healthcheck;
using Xunit;

namespace UdpKit.Tests
{
    /// <summary>
    /// A self-signed PKCS#12 certificate in a temporary file, and its base64 public key as the
    /// client takes it.
    /// </summary>
    sealed class TestCertificate : IDisposable
    {
        public const string Password = "secret";
        public readonly string Path = System.IO.Path.GetTempFileName();
        public readonly string PublicKey;

        public TestCertificate()
        {
            // A 2048-bit RSA key, self-signed and valid for one day from now.
            using var rsa = RSA.Create(2048);
            using var cert = new CertificateRequest("CN=master", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
                .CreateSelfSigned(DateTimeOffset.Now, DateTimeOffset.Now.AddDays(1));
            // The file is protected with Password, so the master must be given that same password
            // to open it.
            File.WriteAllBytes(Path, cert.Export(X509ContentType.Pkcs12, Password));
            // The DER SubjectPublicKeyInfo of the certificate's key, as base64.
            PublicKey = Convert.ToBase64String(cert.PublicKey.ExportSubjectPublicKeyInfo());
        }

        public void Dispose() => File.Delete(Path);
    }

    public class EncryptionTests
    {
        [Fact]
        public void HealthCheckSucceedsOverTheEncryptedChannel()
        {
            using (var certificate = new TestCertificate())
            using (var master = new TestMaster(certificate: certificate.Path, password: TestCertificate.Password))
            {
                var server = new UdpEndPoint(UdpIPv4Address.Parse("127.0.0.1"), (ushort)master.Port);
                // Blocks on the task result, and the assertion needs it to be true.
                Assert.True(Program.RunTestAsync(certificate.PublicKey, server, 20000, false).Result);
            }
        }
    }
}
