/*
 * Encrypts each packet with AES-GCM under one key and writes nonce, tag and ciphertext into one
 * new array; decryption reads back the same layout.
 */
using System;
using System.Security.Cryptography;

namespace UdpKit.Encryption
{
    /// <summary>
    /// AES-256 in GCM mode: a random 12-byte nonce, the 16-byte tag, then the ciphertext. A packet
    /// under another key fails to decrypt with CryptographicException.
    /// </summary>
    public class AES256 : ISymmetricEncryptor
    {
        const int NonceSize = 12;
        const int TagSize = 16;

        readonly AesGcm aes;

        public byte[] Key { get; }

        /// <summary>
        /// With no key given, 32 random bytes are drawn, which gives AES-256; Key exposes them.
        /// </summary>
        public AES256() : this(RandomNumberGenerator.GetBytes(32))
        {
        }

        public AES256(byte[] key)
        {
            Key = key;
            aes = new AesGcm(key, TagSize);
        }

        public byte[] Encrypt(byte[] buffer, int length)
        {
            // The output is 28 bytes longer than the input: a length of 100 gives 128 bytes.
            var output = new byte[NonceSize + TagSize + length];
            var nonce = output.AsSpan(0, NonceSize);
            RandomNumberGenerator.Fill(nonce);
            // Both Encrypt and Decrypt lock the one shared AesGcm instance, so calls from
            // different threads do not run it at the same time.
            lock (aes)
            {
                aes.Encrypt(nonce, buffer.AsSpan(0, length), output.AsSpan(NonceSize + TagSize), output.AsSpan(NonceSize, TagSize));
            }
            return output;
        }

        public byte[] Decrypt(byte[] buffer, int length)
        {
            // Expects at least 28 bytes of envelope; 128 bytes in gives a 100-byte plaintext, and
            // a shorter length makes the array size negative and throws.
            var output = new byte[length - NonceSize - TagSize];
            lock (aes)
            {
                // The tag check fails with a CryptographicException when the bytes were altered or
                // sealed under another key, so no plaintext is returned.
                aes.Decrypt(buffer.AsSpan(0, NonceSize), buffer.AsSpan(NonceSize + TagSize, output.Length), buffer.AsSpan(NonceSize, TagSize), output);
            }
            return output;
        }
    }
}
