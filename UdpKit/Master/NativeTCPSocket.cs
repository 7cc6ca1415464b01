/*
 * Frames packets over a connected TCP socket with a short length prefix, and accepts new
 * connections. A receive reads the prefix into readFrameSize and then reads the body, retrying
 * partial reads. A send writes the prefix through writeFrameSize and then the body. The listener
 * accepts sockets in an endless loop and wraps each one into a context. It then reads that
 * context's first packet in a background task before posting the connection to the master agent.
 */
using static AsyncSocket;
using System;
using System.Net.Sockets;
using UdpKit;
using UdpKit.Master;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Control;
using System.Threading.Tasks;

namespace UdpKit.Master
{
    partial class NativeTCPSocket
    {
        /// <summary>
        /// Fills buffer from offset onward for size bytes by repeated receives, where count is the
        /// number of reads left. Each short read waits 300 ms and recurses with the remainder. For
        /// example, with size 10 and 4 bytes received, the next call starts at offset+4 with size 6
        /// and count-1. Returns false when count is used up, when size is 0, or when a receive
        /// returns zero bytes.
        /// </summary>
        internal async Task<bool> ReceiveExactly(byte[] buffer, int offset, int size, int count) {
            if(count <= 0) {
                UdpLog.Error("[NativeTCPSocket] ReceiveExactly exhausted count: {0} from {1}", count, this.connectedTcpSocket.RemoteEndPoint.ToString());
                return false;
            }
            else {
                switch(size) {
                    case 0:
                        UdpLog.Warn("[NativeTCPSocket] from endpoint: {0} ReceiveExactly size argument is zero", this.connectedTcpSocket.RemoteEndPoint.ToString());
                        return false;
                    default:
                        int received = await FSharpAsync.StartAsTask(AsyncSocket.AsyncReceive(this.connectedTcpSocket, buffer, FSharpOption<int>.Some(offset), FSharpOption<int>.Some(size)), null, null);
                        switch(received) {
                            case 0:
                                UdpLog.Warn("[NativeTCPSocket] received: zero from {0}.", this.connectedTcpSocket.RemoteEndPoint.ToString());
                                return false;
                            default:
                                if(received < size) {
                                    UdpLog.Info("[NativeTCPSocket] received: {0}. expected: {1}. Gather next from {2} count:{3}", received, size, this.connectedTcpSocket.RemoteEndPoint.ToString(), count);
                                    await Task.Delay(300);
                                    return await this.ReceiveExactly(buffer, offset + received, size - received, count - 1);
                                }
                                else {
                                    return true;
                                }
                        }
                }
            }
        }

        internal async Task<Tuple<byte[], int, Guid>> ReceiveUnsafeAsync() {
            byte[] buffer;
            // The header gets up to 100 read attempts and the body up to 1000.
            if(await this.ReceiveExactly(this.readFrameSize, 0, this.readFrameSize.Length, 100)) {
                // A decoded size of zero or less is rejected below.
                int uncheckedFrameSize = UdpMath.ShortFromBytes(this.readFrameSize);
                if(uncheckedFrameSize > 0) {
                    buffer = new byte[uncheckedFrameSize];
                    if(await this.ReceiveExactly(buffer, 0, uncheckedFrameSize, 1000)) {
                        return Tuple.Create(buffer, uncheckedFrameSize, Guid.Empty);
                    }
                    else {
                        UdpLog.Error("[NativeTCPSocket] Expected frame data of size {0}. ReceiveExactly failed from {1}", uncheckedFrameSize, this.connectedTcpSocket.RemoteEndPoint.ToString());
                        // A size of 0 tells callers to ignore the partly filled buffer.
                        return Tuple.Create(buffer, 0, Guid.Empty);
                    }
                }
                else {
                    UdpLog.Error("[NativeTCPSocket] Incorrect frame size {0} from {1}", uncheckedFrameSize, this.connectedTcpSocket.RemoteEndPoint.ToString());
                    return Tuple.Create(this.readFrameSize, 0, Guid.Empty);
                }
            }
            else {
                // The failure paths return the shared header array itself with size 0, so callers
                // must check the size before using the bytes.
                return Tuple.Create(this.readFrameSize, 0, Guid.Empty);
            }
        }

        internal async Task<int> SendPacketAsync(byte[] buffer, int size, FSharpOption<Guid> identifier) {
            if(buffer.Length < size) {
                UdpKit.UdpLog.Warn("[NativeTCPSocket] Buffer Overrun! from {0}", this.connectedTcpSocket.RemoteEndPoint.ToString());
            }

            // The prefix carries the smaller of the buffer length and size, cast to 16 bits.
            int frameSize = Math.Min(buffer.Length, size);
            UdpMath.CopyShortTo((ushort)frameSize, this.writeFrameSize);
            int headerSent = await FSharpAsync.StartAsTask(AsyncSocket.AsyncSend(this.connectedTcpSocket, this.writeFrameSize, FSharpOption<int>.Some(0), FSharpOption<int>.Some(this.writeFrameSize.Length)), null, null);
            // If the header is sent short, the method stops before any body bytes go out and
            // reports 0.
            if(headerSent != this.writeFrameSize.Length) {
                UdpLog.Error("[NativeTCPSocket] Send Failed! from {0}", this.connectedTcpSocket.RemoteEndPoint.ToString());
                return 0;
            }

            return await this.SendExactlyAsync(buffer, size);
        }

        internal async Task<int> SendExactlyAsync(byte[] buffer, int size) {
            int sent = await FSharpAsync.StartAsTask(AsyncSocket.AsyncSend(this.connectedTcpSocket, buffer, FSharpOption<int>.Some(0), FSharpOption<int>.Some(size)), null, null);
            // Returns 0 when every byte went out, and the partial count otherwise.
            if(sent != size) {
                UdpLog.Error("[NativeTCPSocket] Send Failed! from {0}", this.connectedTcpSocket.RemoteEndPoint.ToString());
                return sent;
            }
            return 0;
        }
    }

    partial class NativeTCPSocketListener {
        internal async Task<T> loop<T>() {
            // The loop goes on after every accept and only ends if AcceptAsync throws.
            while(true) {
                Socket connectedSocket = await FSharpAsync.StartAsTask(AsyncSocket.AcceptAsync(this.listenSocket), null, null);
                // The wrapper turns the raw socket into the context that the first-packet read and
                // the master agent work with.
                AsyncSocket.ISocketContext context = this.wrapper.Invoke(new NativeTCPSocket(connectedSocket));
                // The first-packet read is not awaited, so a slow client does not hold up further
                // accepts. The token only stops tasks that have not yet started.
                Task.Run(() => this.firstPacket(context, 0), this.cts.Token);
            }
        }

        internal async Task<Tuple<byte[], int, Guid>> FirstPacketReceiveAsync(AsyncSocket.ISocketContext socket) {
            try {
                // Any receive exception becomes an empty packet of size 0 with an empty id.
                return await FSharpAsync.StartAsTask(socket.ReceivePacket(), null, null);
            }
            catch(Exception e) {
                UdpLog.Warn("[NativeTCPSocketListener] TCPSocket error before first patch received: {0}", e);
                return Tuple.Create(new byte[0], 0, Guid.Empty);
            }
        }

        internal async Task firstPacket(AsyncSocket.ISocketContext socket, int attempts) {
            UdpLog.Info("[NativeTCPSocketListener]: firstPacket on {0}", socket.EndPoint);
            Tuple<byte[], int, Guid> packet = await this.FirstPacketReceiveAsync(socket);
            var id = packet.Item3;
            int size = packet.Item2;
            byte[] buffer = packet.Item1;

            // On the first attempt, a packet exactly EncryptorFlagLength long is taken as the
            // encryptor setup, and the next packet is read in its place. On the second attempt,
            // even that length is posted. Every other size, including 0 from a failed receive, is
            // posted as a new TCP connection.
            switch(size) {
                case UdpKit.Protocol.Constants.EncryptorFlagLength:
                    switch(attempts) {
                        case 0:
                            UdpLog.Info("[NativeTCPSocketListener]: firstPacket installed Encryptor. Process 2nd packet for socket {0}", socket.EndPoint);
                            await this.firstPacket(socket, attempts + 1);
                            break;
                        default:
                            this.masterAgent.Post.Invoke(UdpKit.Master.MasterAgentMessage.NewTCPConnection(socket, buffer, size, id));
                            break;
                    }
                    break;
                default:
                    this.masterAgent.Post.Invoke(UdpKit.Master.MasterAgentMessage.NewTCPConnection(socket, buffer, size, id));
                    break;
            }
        }
    }
}
