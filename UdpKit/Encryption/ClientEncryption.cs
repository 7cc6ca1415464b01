/*
 * Runs the client side of the key exchange: it keeps its own symmetric key under the master
 * identifier and sends that key, RSA-encrypted with the server's public key, until server traffic
 * confirms it. ServerCreateResponseContext wraps outgoing sends so that, while a (network, peer)
 * pair is unconfirmed, each payload is preceded by a key message. Decrypt marks the pair confirmed
 * when a peer-to-server reply arrives. ExpireMasterEncryptor rotates the key and clears every
 * confirmation, which restarts the exchange.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace UdpKit.Encryption
{
    public class ClientEncryption : BaseEncryption, IClientEncryption
    {
        private readonly Guid MasterServerSocketIdentifier;

        public bool EncryptionEnabled { get; private set; }

        public class RSAEncryptedResponseContext : EncryptedResponseContext
        {
            private readonly IEncryptor RSAEncryptor;
            private readonly IClientEncryption encryption;
            private readonly Tuple<Guid, Guid> Id;

            public RSAEncryptedResponseContext(IResponseContext responseContext, ISymmetricEncryptor encryptor, IEncryptor rsaEncryptor, IClientEncryption encryption, Guid identifier, Guid networkId)
                : base(responseContext, encryptor, identifier)
            {
                // A null RSA encryptor, meaning Enable with a public key has not been called,
                // fails here with MissingEncryptorException.
                RSAEncryptor = rsaEncryptor ?? throw new MissingEncryptorException(identifier);
                this.encryption = encryption;
                // Ordered as (networkId, identifier), matching the tuple Decrypt builds for
                // ConfirmInstalled.
                Id = new Tuple<Guid, Guid>(networkId, identifier);
            }

            public override int Send(byte[] data, int length)
            {
                // Every send repeats the key message while the pair is pending, so a lost key
                // datagram is covered by the next payload send.
                if (encryption.IsPending(Id))
                {
                    //0xFE + symmetric key
                    var KeyMessage = new byte[] { KeyMessageHeader }.Concat(Encryptor.Key).ToArray();   // key message data
                    UdpLog.Info($"Sending Encrypted Key Message ({KeyMessage.Length} bytes) to {EndPoint}");
                    // Framed like BaseEncryption.Encrypt output but sealed with RSA instead of the
                    // symmetric key, so the receiver's Decrypt parses it like any encrypted
                    // datagram and the inner KeyMessageHeader marks it as a key.
                    var MessageData = new byte[] { EncryptedMessageHeader }.Concat(Identifier.ToByteArray()).Concat(RSAEncryptor.Encrypt(KeyMessage, KeyMessage.Length)).ToArray(); // 0xFC + id + encrypted key message
                    ResponseContext.Send(MessageData, MessageData.Length);
                }

                // Only the payload send's result is returned; the key datagram's result is
                // ignored.
                return base.Send(data, length);
            }
        }

        /// <summary>
        /// An absent entry counts as pending, the same as false.
        /// </summary>
        private Dictionary<Tuple<Guid, Guid>, bool> ConfirmedEncryptors = new Dictionary<Tuple<Guid, Guid>, bool>();

        public ClientEncryption(ISymmetricEncryptorFactory symmetricEncryptorFactory, Guid PeerId) 
            : base(symmetricEncryptorFactory)
        {
            MasterServerSocketIdentifier = PeerId;

            // Installs the first master key so GetEncryptor succeeds for the master identifier
            // right after construction.
            ExpireMasterEncryptor();
        }

        protected override byte[] DecryptMessage(Guid identifier, byte[] data, int dataLength)
        {
            //
            // Try straight decryption
            try
            {
                return DecryptSimple(identifier, data, dataLength);
            }
            catch (Exception e)
            {
                UdpLog.Warn($"[{nameof(ClientEncryption)}.{nameof(DecryptMessage)}] Failed to decrypt" +
                            $" {dataLength} bytes from {identifier} with exception: {e}");
                // Failures become an empty array, so the public Decrypt returns zero instead of
                // throwing.
                return new byte[0];
            }
        }

        public bool IsPending(Tuple<Guid, Guid> id)
        {
            if (!ConfirmedEncryptors.ContainsKey(id))
                return true;

            return !ConfirmedEncryptors[id];
        }

        private void ConfirmInstalled(Tuple<Guid, Guid> id)
        {
            ConfirmedEncryptors[id] = true;
        }

        public void ExpireMasterEncryptor()
        {
            //
            // Generate a new Master Key
            InstallEncryptor(MasterServerSocketIdentifier, SymmetricEncryptorFactory.Create());
            // Clearing makes every pair pending again, so the next send through each
            // RSAEncryptedResponseContext resends a key; contexts created earlier still hold and
            // send the previous symmetric key.
            ConfirmedEncryptors.Clear();
        }

        public void Enable(string base64PublicKey)
        {
            RSAEncryptor = new PublicCertificateRSAEncryptor(base64PublicKey);
            UdpLog.Info("BaseEncryption:Enable with public key: " + base64PublicKey);
            Enable();
        }

        public void Enable()
        {
            // Only flips the flag; keys and the RSA encryptor stay as they are.
            EncryptionEnabled = true;
        }

        public void Disable()
        {
            EncryptionEnabled = false;
        }

        public IResponseContext ServerCreateResponseContext(IResponseContext responseContext, Guid identifier, Guid networkId)
        {
            return new RSAEncryptedResponseContext(responseContext, GetEncryptor(identifier), RSAEncryptor, this, identifier, networkId);
        }

        public int Decrypt(Guid networkId, byte[] data, int datalength, ref IResponseContext responseContext)
        {
            Guid identifier;
            var decryptedData = Decrypt(data, datalength, out identifier);
            // The plaintext replaces the start of the caller's buffer; the return value, not
            // datalength, gives its valid size.
            Array.Copy(decryptedData, data, decryptedData.Length);
            responseContext = CreateResponseContext(responseContext, identifier);
            if (responseContext.PeerToServer)
            {
                // Only peer-to-server contexts confirm a key; peer-to-peer traffic leaves the pair
                // pending.
                ConfirmInstalled(new Tuple<Guid, Guid>(networkId, identifier));
            }

            return decryptedData.Length;
        }
    }
}
