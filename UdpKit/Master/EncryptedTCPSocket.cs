/*
 * Wraps an inner socket so packets are decrypted as they arrive and encrypted before they leave. A
 * receive reads a raw packet from the inner socket and decrypts it. A send looks up the encryptor
 * for the given identifier and hands the ciphertext to the inner socket.
 */
using UdpKit.Encryption;
using static AsyncSocket;
using System;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Control;
using System.Net.Sockets;
using UdpKit;
using System.Threading.Tasks;

namespace UdpKit.Master
{
    partial class EncryptedTCPSocket
    {
        internal async Task<Tuple<byte[], int, Guid>> ReceivePacketAsync() {
            Tuple<byte[], int, Guid> received = await FSharpAsync.StartAsTask(this.socket.ReceivePacket(), null, null);
            byte[] packet = received.Item1;
            int size = received.Item2;
            Guid peerId = received.Item3;
            try {
                Guid id = Guid.Empty;
                // The returned id comes from decryption, not from the inner socket's Item3.
                byte[] decrypted = this.encryption.Decrypt(packet, size, out id);
                return Tuple.Create(decrypted, decrypted.Length, id);
            }
            catch(Exception e) {
                UdpLog.Warn("[EncryptedTCPSocket.ReceivePacket] Failed to decrypt on channel EncryptedTCP with exception: {0}", e);
                // If decryption fails, an empty packet of size 0 is returned that keeps the inner
                // socket's peer id.
                return Tuple.Create(new byte[0], 0, peerId);
            }
        }
        internal async Task<int> SendPacketAsync(byte[] buffer, int size, FSharpOption<Guid> identifier) {
            // F# None arrives as null, so a missing identifier skips encryption and reports 0
            // bytes sent.
            if(identifier != null) {
                Guid id = identifier.Value;
                byte[] encrypted = BaseEncryption.Encrypt(this.encryption.GetEncryptor(id), id, buffer, size);
                return await FSharpAsync.StartAsTask(this.socket.SendPacket(encrypted, encrypted.Length, null), null, null);
            }
            else {
                UdpLog.Warn("[EncryptedTCPSocket.SendPacket] Failed to encrypt on channel EncryptedTCP no encryptor identifier supplied");
                return 0;
            }
        }
    }
}
