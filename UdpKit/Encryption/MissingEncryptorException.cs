/*
 * Signals that no symmetric encryptor is registered for a peer Guid, and names that Guid in its
 * message.
 */
using System;

namespace UdpKit.Encryption
{
    public class MissingEncryptorException : Exception
    {
        public MissingEncryptorException(Guid identifier)
            : base($"Missing Encryptor for Peer: {identifier}")
        {

        }
    }
}
