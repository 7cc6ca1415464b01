using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace UdpKit.Encryption
{
    /// <summary>
    /// RSA with OAEP-SHA256, from the server's public key: the base64 of its DER
    /// SubjectPublicKeyInfo (the body of the PEM that `openssl x509 -pubkey -noout` prints).
    /// Only the holder of the private key can decrypt.
    /// </summary>
    public class PublicCertificateRSAEncryptor : IEncryptor
    {
        static readonly RSAEncryptionPadding Padding = RSAEncryptionPadding.OaepSHA256;

        readonly RSA rsa;

        public PublicCertificateRSAEncryptor(string base64PublicKey)
        {
            rsa = RSA.Create();
            rsa.ImportSubjectPublicKeyInfo(Convert.FromBase64String(base64PublicKey), out _);
        }

        protected PublicCertificateRSAEncryptor(RSA rsa)
        {
            this.rsa = rsa;
        }

        public byte[] Encrypt(byte[] buffer, int length)
        {
            return rsa.Encrypt(buffer.AsSpan(0, length).ToArray(), Padding);
        }

        public byte[] Decrypt(byte[] buffer, int length)
        {
            return rsa.Decrypt(buffer.AsSpan(0, length).ToArray(), Padding);
        }
    }

    /// <summary>
    /// The server's side: the certificate with its private key, from a PKCS#12 (.pfx) file.
    /// </summary>
    public class PrivateCertificateRSAEncryptor : PublicCertificateRSAEncryptor
    {
        public PrivateCertificateRSAEncryptor(string certificatePath, string password)
            : base(X509CertificateLoader.LoadPkcs12FromFile(certificatePath, password).GetRSAPrivateKey())
        {
        }
    }
}
