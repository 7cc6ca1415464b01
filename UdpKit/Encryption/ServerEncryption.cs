/*
 * Runs the server side of the key exchange: it holds the RSA encryptor used to open key messages
 * and installs each peer's symmetric key from them. DecryptMessage returns a fixed marker array
 * when a key is installed, the plaintext when symmetric decryption works, and an empty array
 * otherwise.
 */
using System;

namespace UdpKit.Encryption
{
    public class ServerEncryption : BaseEncryption
    {
        /// <summary>
        /// One array shared by all instances, returned to tell the caller the datagram was a key
        /// message and not data.
        /// </summary>
        private static byte[] encryptKeyIndicator = new byte[UdpKit.Protocol.Constants.EncryptorFlagLength];

        public ServerEncryption(ISymmetricEncryptorFactory symmetricEncryptorFactory, IEncryptor rsaEncryptor)
            : base(symmetricEncryptorFactory)
        {
            RSAEncryptor = rsaEncryptor;
        }

        protected override byte[] DecryptMessage(Guid identifier, byte[] data, int dataLength)
        {
            // For an unknown peer a key message is tried first; if it is rejected, control falls
            // through to the decrypt attempt below.
            if (!HasEncryptor(identifier))
            {
                if (ProcessKeyMessage(identifier, data, dataLength)){
                    return encryptKeyIndicator;
                } else {
                    UdpLog.Info($"Ignoring message from peer {identifier} until key message receipt.");
                }
            }

            //
            // Try straight decryption
            try
            {
                return DecryptSimple(identifier, data, dataLength);
            }
            catch (Exception)
            {
                //
                // If we failed, try installing a key
                try
                {
                    // A key message from a peer that already has a key lands here after symmetric
                    // decryption fails, and replaces that key.
                    if (ProcessKeyMessage(identifier, data, dataLength))
                    {
                        UdpLog.Info($"[{nameof(ServerEncryption)}.{nameof(DecryptMessage)}] Received new encryption key.");
                        return encryptKeyIndicator;
                    }
                }
                catch (Exception) { }

                UdpLog.Warn($"[{nameof(ServerEncryption)}.{nameof(DecryptMessage)}] Failed decrypt in ProcessKeyMessage.");
                return new byte[0];
            }
        }
    }
}
