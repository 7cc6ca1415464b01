/*
 * Frames, encrypts and decrypts datagrams with one symmetric encryptor per peer Guid, and installs
 * those encryptors from RSA-decrypted key messages. Outgoing data goes through Encrypt, which puts
 * EncryptedMessageHeader and the peer Guid in front of the ciphertext. Incoming data goes through
 * Decrypt, which strips that prefix and hands the payload to the subclass's DecryptMessage. The
 * Encryptors table is shared state guarded by locking the dictionary itself, and a response
 * context keeps the encryptor that was present when it was created.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace UdpKit.Encryption
{
    public abstract class BaseEncryption : IEncryption
    {
        /// <summary>
        /// Set by subclasses (the server in its constructor, the client in Enable);
        /// ProcessKeyMessage needs it set before a key message arrives.
        /// </summary>
        protected IEncryptor RSAEncryptor { get; set; }

        protected ISymmetricEncryptorFactory SymmetricEncryptorFactory { get; }

        /// <summary>
        /// Maps each peer Guid to its symmetric encryptor; every access in this class takes
        /// lock(Encryptors), so other code that touches it should lock the same object.
        /// </summary>
        protected Dictionary<Guid, ISymmetricEncryptor> Encryptors = new Dictionary<Guid, ISymmetricEncryptor>();

        public const byte KeyMessageHeader = 0xFE;

        public const byte EncryptedMessageHeader = 0xFC;

        /// <summary>
        /// Byte width of a Guid (16), worked out once from a Guid's byte form; Decrypt and Encrypt
        /// both use this width for the identifier field.
        /// </summary>
        protected readonly int GuidLength;

        protected BaseEncryption(ISymmetricEncryptorFactory symmetricEncryptorFactory)
        {
            GuidLength = new Guid().ToByteArray().Length;

            SymmetricEncryptorFactory = symmetricEncryptorFactory;
        }

        public ISymmetricEncryptor CreateEncryptor(byte[] key)
        {
            return SymmetricEncryptorFactory.Create(key);
        }

        public ISymmetricEncryptor CreateEncryptor()
        {
            return SymmetricEncryptorFactory.Create();
        }

        protected bool ProcessKeyMessage(Guid identifier, byte[] data, int dataLength)
        {
            // Any RSA failure is logged and leaves keyMessage null, so the method reports false
            // instead of throwing.
            byte[] keyMessage = null;
            try
            {
                keyMessage = RSAEncryptor.Decrypt(data, dataLength);
            }
            catch (Exception e)
            {
                UdpLog.Warn($"Unable to Process Key Message ({dataLength} bytes) for Peer: {identifier}: {e.Message}");
            }
            
            // A valid key message is KeyMessageHeader followed by the raw symmetric key, the
            // layout the client builds in RSAEncryptedResponseContext.Send; e.g. a 33-byte
            // decrypted message yields a 32-byte key.
            if (keyMessage != null && keyMessage[0] == KeyMessageHeader)
            {
                UdpLog.Info($"Install Encryptor ({keyMessage.Length} bytes) for Peer: {identifier}");
                
                var key = keyMessage.Skip(1).ToArray();
                     
                // Replaces any encryptor already held for this peer, so a resent key message
                // re-keys that peer.
                InstallEncryptor(identifier, SymmetricEncryptorFactory.Create(key));

                return true;
            }

            return false;
        }

        public void InstallEncryptor(Guid identifier, ISymmetricEncryptor encryptor)
        {
            lock (Encryptors)
            {
                // The indexer overwrites an existing entry instead of throwing, which is what lets
                // re-keying work.
                Encryptors[identifier] = encryptor;
            }
        }

        public void RemoveEncryptor(Guid identifier)
        {
            lock (Encryptors)
            {
                // Removing an unknown peer only logs a warning; it does not throw.
                if (Encryptors.ContainsKey(identifier))
                {
                    Encryptors.Remove(identifier);
                }
                else
                {
                    UdpLog.Warn($"Attempted to remove encryptor for non-existent peer {identifier}");
                }
            }
        }

        public ISymmetricEncryptor GetEncryptor(Guid identifier)
        {
            lock (Encryptors)
            {
                if (Encryptors.ContainsKey(identifier))
                {
                    return Encryptors[identifier];
                }
            }

            // Thrown after the lock is released; CreateResponseContext and DecryptSimple let it
            // propagate to their callers.
            throw new MissingEncryptorException(identifier);
        }

        public bool HasEncryptor(Guid Identifier)
        {
            lock (Encryptors)
            {
                return Encryptors.ContainsKey(Identifier);
            }
        }

        /// <summary>
        /// Expects [header byte][Guid bytes][payload]. For a 100-byte datagram the Guid comes from
        /// bytes 1 to 16, the 83 payload bytes are shifted to the start of the same buffer, and
        /// DecryptMessage receives length 83.
        /// </summary>
        public virtual byte[] Decrypt(byte[] data, int dataLength, out Guid identifier)
        {
            // Assigned before any early return so the out value is always defined; it stays
            // Guid.Empty in the empty, short and header-only cases below.
            identifier = Guid.Empty;
            if (dataLength == 0)
            {
                return new byte[0];
            }

            if (dataLength < GuidLength + 1)
            {
                UdpLog.Info($"Too short encrypted packet discarding.");
                return new byte[0];
            }
            else if (dataLength == GuidLength + 1)
            {
                // A datagram of exactly header plus Guid, with no payload, returns empty without
                // logging and without reading the Guid.
                return new byte[0];
            }
            
            var peerIdBytes = new byte[GuidLength];
                    
            //
            // Extract channel identifier from message
            Buffer.BlockCopy(data, 1, peerIdBytes, 0, GuidLength);

            //
            // Remove header and identifier in-place
            Array.Copy(data, GuidLength + 1, data, 0, dataLength - (GuidLength + 1));
                    
            // By this point data has been overwritten from index 0 with the payload, so the
            // caller's buffer no longer holds the original framing.
            identifier = new Guid(peerIdBytes);

            return DecryptMessage(identifier, data, dataLength - (GuidLength + 1));
        }

        protected abstract byte[] DecryptMessage(Guid identifier, byte[] data, int dataLength);

        public IResponseContext CreateResponseContext(IResponseContext responseContext, Guid identifier)
        {
            // Throws MissingEncryptorException when the peer has no encryptor; the new context
            // keeps this encryptor even if the peer's entry is later replaced or removed.
            return new EncryptedResponseContext(responseContext, GetEncryptor(identifier), identifier);
        }

        protected byte[] DecryptSimple(Guid identifier, byte[] data, int dataLength)
        {
            try
            {
                return GetEncryptor(identifier).Decrypt(data, dataLength);
            }
            catch (Exception e)
            {
                UdpLog.Warn($"[{nameof(BaseEncryption)}.{nameof(DecryptSimple)}] Failed to decrypt" +
                            $" {dataLength} bytes from {identifier} with exception: {e.Message}");
                // throw; rethrows the same exception with its stack, so each subclass decides
                // whether a decrypt failure is fatal.
                throw;
            }
        }
        
        public class EncryptedResponseContext : IResponseContext
        {
            protected IResponseContext ResponseContext;

            protected ISymmetricEncryptor Encryptor { get; }

            public Guid Identifier { get; }

            public UdpEndPoint EndPoint => ResponseContext.EndPoint;

            public SocketPriority Priority => ResponseContext.Priority;

            /// <summary>
            /// Puts "Encrypted " in front of the wrapped context's protocol name.
            /// </summary>
            public string Protocol => $"Encrypted {ResponseContext.Protocol}";
            public bool PeerToPeer => ResponseContext.PeerToPeer;
            public bool PeerToServer => ResponseContext.PeerToServer;

            public EncryptedResponseContext(IResponseContext responseContext, ISymmetricEncryptor encryptor, Guid identifier)
            {
                ResponseContext = responseContext;
                Encryptor = encryptor;
                Identifier = identifier;
            }

            /// <summary>
            /// Encrypts and frames the data, then returns whatever the wrapped context's Send
            /// returns for the framed bytes, which are longer than length by at least one plus the
            /// Guid width.
            /// </summary>
            public virtual int Send(byte[] data, int length)
            {
                var outgoingData = Encrypt(Encryptor, Identifier, data, length);
                return ResponseContext.Send(outgoingData, outgoingData.Length);
            }
        }

        /// <summary>
        /// Does the reverse of Decrypt's parsing: the output is 1 + 16 + ciphertext length bytes,
        /// e.g. 40 bytes of ciphertext give a 57-byte datagram with EncryptedMessageHeader at index
        /// 0 and the Guid at indices 1 to 16.
        /// </summary>
        public static byte[] Encrypt(IEncryptor encryptor, Guid identifier, byte[] data, int dataLength)
        {
            var encryptedData = encryptor.Encrypt(data, dataLength);

            var identifierBytes = identifier.ToByteArray();
            var identifierLength = identifierBytes.Length;
            var encryptedDataLength = encryptedData.Length;

            var outgoingData = new byte[1 + identifierLength + encryptedDataLength];

            //
            // Insert Header
            outgoingData[0] = EncryptedMessageHeader;

            //
            // Insert peer guid as identifier
            Array.Copy(identifierBytes, 0, outgoingData, 1, identifierLength);

            //
            // Insert Encrypted Data
            Array.Copy(encryptedData, 0, outgoingData, identifierLength + 1, encryptedDataLength);
            return outgoingData;
        }
    }
}
