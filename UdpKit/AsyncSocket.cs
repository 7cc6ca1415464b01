/*
 * Turns .NET Socket Begin/End calls into F# async values through FSharpAsync.FromBeginEnd. Each
 * Begin closure captures the socket and a buffer range and receives the callback and state from
 * FromBeginEnd; the matching End function finishes the call and yields a byte count or an accepted
 * socket. Where offset or count is omitted, offset becomes 0 and count becomes buffer.Length.
 * ReceiveFromAsync shares one FSharpRef<EndPoint> between its Begin and End closures, so the
 * address written by the socket reaches the caller. FakeResponseContext presents a send context
 * plus a peer Guid as an IResponseContext whose Send blocks until the packet is sent.
 */
using System;
using System.Net;
using System.Net.Sockets;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using UdpKit;
using FSharp = Microsoft.FSharp.Core;

public static partial class AsyncSocket
{
    /// <summary>
    /// The socket is only captured here; BeginAccept is called when the returned async runs, and
    /// the result is the socket returned by EndAccept.
    /// </summary>
    public static FSharpAsync<Socket> AcceptAsync(Socket socket)
    {
        return FSharpAsync.FromBeginEnd<Socket>(new AcceptBegin(socket), new AcceptEnd(socket), null);
    }

    /// <summary>
    /// These helpers build the Begin side for FromBeginEnd; T is the state type, and the callers
    /// shown pass object.
    /// </summary>
    internal static FSharpFunc<Tuple<AsyncCallback, T>, IAsyncResult> CreateSendToBegin<T>(Socket socket, EndPoint remoteEndPoint, byte[] buffer, int offset, int count)
    {
        return new SendToBegin<T>(socket, remoteEndPoint, buffer, offset, count);
    }

    internal static FSharpFunc<Tuple<AsyncCallback, T>, IAsyncResult> CreateReceiveFromBegin<T>(Socket socket, FSharpRef<EndPoint> remoteEndPoint, byte[] buffer, int offset, int count)
    {
        return new ReceiveFromBegin<T>(socket, remoteEndPoint, buffer, offset, count);
    }

    /// <summary>
    /// The remoteEndPoint ref is both input and output: its contents go to BeginReceiveFrom, and
    /// after completion it holds the address EndReceiveFrom wrote. With offset Some 10 and count
    /// Some 100, data lands in buffer[10..109]. The default count is buffer.Length whatever the
    /// offset is.
    /// </summary>
    public static FSharpAsync<int> ReceiveFromAsync(Socket socket, byte[] buffer, FSharpRef<EndPoint> remoteEndPoint, [OptionalArgument] FSharpOption<int> offset, [OptionalArgument] FSharpOption<int> count)
    {
        return FSharpAsync.FromBeginEnd<int>(CreateReceiveFromBegin<object>(socket, remoteEndPoint, buffer, Operators.DefaultArg(offset, 0), Operators.DefaultArg(count, buffer.Length)), new ReceiveFromEnd(socket, remoteEndPoint), null);
    }

    internal static FSharpFunc<Tuple<AsyncCallback, T>, IAsyncResult> CreateReceiveBegin<T>(Socket socket, byte[] buffer, int offset, int count)
    {
        return new ReceiveBegin<T>(socket, buffer, offset, count);
    }

    internal static FSharpFunc<Tuple<AsyncCallback, T>, IAsyncResult> CreateSendBegin<T>(Socket socket, byte[] buffer, int offset, int count)
    {
        return new SendBegin<T>(socket, buffer, offset, count);
    }

    [Serializable]
    internal sealed class AcceptBegin : FSharpFunc<Tuple<AsyncCallback, object>, IAsyncResult>
    {
        public Socket socket;

        internal AcceptBegin(Socket socket)
        {
            this.socket = socket;
        }

        public override IAsyncResult Invoke(Tuple<AsyncCallback, object> tupledArg)
        {
            // Callback and state come from FromBeginEnd and are passed to the socket unchanged, so
            // completion resumes the async.
            AsyncCallback callback = tupledArg.Item1;
            object state = tupledArg.Item2;
            return socket.BeginAccept(callback, state);
        }
    }

    [Serializable]
    internal sealed class AcceptEnd : FSharpFunc<IAsyncResult, Socket>
    {
        public Socket socket;

        internal AcceptEnd(Socket socket)
        {
            this.socket = socket;
        }

        public override Socket Invoke(IAsyncResult asyncResult)
        {
            return socket.EndAccept(asyncResult);
        }
    }

    [Serializable]
    internal sealed class SendToBegin<T> : FSharpFunc<Tuple<AsyncCallback, T>, IAsyncResult>
    {
        /// <summary>
        /// Captured at creation, so each run of the async sends the same buffer range to the same
        /// end point.
        /// </summary>
        public Socket socket;
        public EndPoint remoteEndPoint;
        public byte[] buffer;
        public int offset;
        public int count;

        internal SendToBegin(Socket socket, EndPoint remoteEndPoint, byte[] buffer, int offset, int count)
        {
            this.socket = socket;
            this.remoteEndPoint = remoteEndPoint;
            this.buffer = buffer;
            this.offset = offset;
            this.count = count;
        }

        public override IAsyncResult Invoke(Tuple<AsyncCallback, T> tupledArg)
        {
            AsyncCallback callback = tupledArg.Item1;
            T state = tupledArg.Item2;
            return socket.BeginSendTo(buffer, offset, count, SocketFlags.None, remoteEndPoint, callback, state);
        }
    }

    [Serializable]
    internal sealed class ReceiveFromEnd : FSharpFunc<IAsyncResult, int>
    {
        public Socket socket;
        public FSharpRef<EndPoint> remoteEndPoint;

        internal ReceiveFromEnd(Socket socket, FSharpRef<EndPoint> remoteEndPoint)
        {
            this.socket = socket;
            this.remoteEndPoint = remoteEndPoint;
        }

        /// <summary>
        /// The ref's contents are copied to a local because EndReceiveFrom needs a ref variable. It
        /// overwrites that local with the sender's address, which is then stored back into the
        /// shared ref for the caller. The return value is the number of bytes received.
        /// </summary>
        public override int Invoke(IAsyncResult asyncResult)
        {
            EndPoint endPoint = remoteEndPoint.contents;
            int received = socket.EndReceiveFrom(asyncResult, ref endPoint);
            remoteEndPoint.contents = endPoint;
            return received;
        }
    }

    [Serializable]
    internal sealed class ReceiveFromBegin<T> : FSharpFunc<Tuple<AsyncCallback, T>, IAsyncResult>
    {
        public Socket socket;
        public FSharpRef<EndPoint> remoteEndPoint;
        public byte[] buffer;
        public int offset;
        public int count;

        internal ReceiveFromBegin(Socket socket, FSharpRef<EndPoint> remoteEndPoint, byte[] buffer, int offset, int count)
        {
            this.socket = socket;
            this.remoteEndPoint = remoteEndPoint;
            this.buffer = buffer;
            this.offset = offset;
            this.count = count;
        }

        public override IAsyncResult Invoke(Tuple<AsyncCallback, T> tupledArg)
        {
            AsyncCallback callback = tupledArg.Item1;
            T state = tupledArg.Item2;
            // BeginReceiveFrom also takes the end point by ref, so its value is written back to
            // the shared ref after the call.
            EndPoint endPoint = remoteEndPoint.contents;
            IAsyncResult result = socket.BeginReceiveFrom(buffer, offset, count, SocketFlags.None, ref endPoint, callback, state);
            remoteEndPoint.contents = endPoint;
            return result;
        }
    }

    [Serializable]
    internal sealed class ReceiveBegin<T> : FSharpFunc<Tuple<AsyncCallback, T>, IAsyncResult>
    {
        public Socket socket;
        public byte[] buffer;
        public int offset;
        public int count;

        internal ReceiveBegin(Socket socket, byte[] buffer, int offset, int count)
        {
            this.socket = socket;
            this.buffer = buffer;
            this.offset = offset;
            this.count = count;
        }

        public override IAsyncResult Invoke(Tuple<AsyncCallback, T> tupledArg)
        {
            AsyncCallback callback = tupledArg.Item1;
            T state = tupledArg.Item2;
            // No end point is passed, so this reads from whatever the socket is already bound or
            // connected to.
            return socket.BeginReceive(buffer, offset, count, SocketFlags.None, callback, state);
        }
    }

    [Serializable]
    internal sealed class SendBegin<T> : FSharpFunc<Tuple<AsyncCallback, T>, IAsyncResult>
    {
        public Socket socket;
        public byte[] buffer;
        public int offset;
        public int count;

        internal SendBegin(Socket socket, byte[] buffer, int offset, int count)
        {
            this.socket = socket;
            this.buffer = buffer;
            this.offset = offset;
            this.count = count;
        }

        public override IAsyncResult Invoke(Tuple<AsyncCallback, T> tupledArg)
        {
            AsyncCallback callback = tupledArg.Item1;
            T state = tupledArg.Item2;
            return socket.BeginSend(buffer, offset, count, SocketFlags.None, callback, state);
        }
    }

    [Serializable]
    [CompilationMapping(SourceConstructFlags.ObjectType)]
    public class FakeResponseContext : IResponseContext
    {        
        /// <summary>
        /// Sends through this context are tagged with peerId.
        /// </summary>
        internal ISocketSendContext sendContext;
        internal Guid peerId;

        public FakeResponseContext(Guid peerId, ISocketSendContext sendContext)
        {
            this.sendContext = sendContext;
            this.peerId = peerId;
        }

        /// <summary>
        /// Both PeerToPeer and PeerToServer report true.
        /// </summary>
        bool ISocketBase.PeerToPeer
        {
            get
            {
                return true;
            }
        }

        bool ISocketBase.PeerToServer
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Protocol and EndPoint are taken from the wrapped send context on every read.
        /// </summary>
        string ISocketBase.Protocol
        {
            get
            {
                return this.sendContext.Protocol;
            }
        }

        UdpEndPoint IResponseContext.EndPoint
        {
            get
            {
                return this.sendContext.EndPoint;
            }
        }

        int IResponseContext.Send(byte[] data, int length)
        {
            // Blocks the caller until the SendPacket async completes. The two nulls leave
            // RunSynchronously's timeout and cancellation token at their defaults, and the result
            // is the int that SendPacket yields.
            return FSharpAsync.RunSynchronously<int>(this.sendContext.SendPacket(data, length, FSharpOption<Guid>.Some(this.peerId)), null, null);
        }

        SocketPriority IResponseContext.Priority
        {
            get
            {
                // Every send through this context reports High priority.
                return UdpKit.SocketPriority.High;
            }
        }
    }

    /// <summary>
    /// A connected socket: receives and sends whole packets and is closed by Dispose.
    /// </summary>
    [CompilationMapping(SourceConstructFlags.ObjectType)]
    public interface ISocketContext : ISocketReceiveContext, ISocketSendContext, IDisposable
    {
    }

    /// <summary>
    /// Declares no members beyond Dispose from IDisposable.
    /// </summary>
    [CompilationMapping(SourceConstructFlags.ObjectType)]
    public interface ITCPClientAgent : IDisposable
    {
    }

    /// <summary>
    /// Socket.BeginSendTo/EndSendTo as an F# async. An omitted offset becomes 0 and an omitted
    /// count becomes buffer.Length, as in ReceiveFromAsync.
    /// </summary>
    public static FSharpAsync<int> SendToAsync(Socket socket, byte[] buffer, EndPoint remoteEndPoint, [OptionalArgument] FSharpOption<int> offset, [OptionalArgument] FSharpOption<int> count)
    {
        // EndSendTo finishes the call and yields the number of bytes sent.
        return FSharpAsync.FromBeginEnd<int>(CreateSendToBegin<object>(socket, remoteEndPoint, buffer, Operators.DefaultArg(offset, 0), Operators.DefaultArg(count, buffer.Length)), FSharpFunc<IAsyncResult, int>.FromConverter(socket.EndSendTo), null);
    }

    /// <summary>
    /// Same defaults as the other calls; for a stream socket, a result of 0 from EndReceive means
    /// the peer closed the connection.
    /// </summary>
    public static FSharpAsync<int> AsyncReceive(Socket socket, byte[] buffer, [OptionalArgument] FSharpOption<int> offset, [OptionalArgument] FSharpOption<int> count)
    {
        return FSharpAsync.FromBeginEnd<int>(CreateReceiveBegin<object>(socket, buffer, Operators.DefaultArg(offset, 0), Operators.DefaultArg(count, buffer.Length)), FSharpFunc<IAsyncResult, int>.FromConverter(socket.EndReceive), null);
    }

    /// <summary>
    /// EndSend yields the number of bytes sent, which for a stream socket can be fewer than count.
    /// </summary>
    public static FSharpAsync<int> AsyncSend(Socket socket, byte[] buffer, [OptionalArgument] FSharpOption<int> offset, [OptionalArgument] FSharpOption<int> count)
    {
        return FSharpAsync.FromBeginEnd<int>(CreateSendBegin<object>(socket, buffer, Operators.DefaultArg(offset, 0), Operators.DefaultArg(count, buffer.Length)), FSharpFunc<IAsyncResult, int>.FromConverter(socket.EndSend), null);
    }
}
