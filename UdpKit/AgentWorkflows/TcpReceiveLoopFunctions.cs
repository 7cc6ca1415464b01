/*
 * Runs one pass of a TCP receive loop for a client agent and then starts the next pass while the
 * agent is not terminated. TcpReceiveLoopComputation builds each pass from three parts. A delayed
 * ReceiveLoopStep reads a packet and hands it to ReceivePacketHandler. That step is wrapped in a
 * try-with whose handler logs the error and terminates the agent. The guarded step is followed by
 * ContinueReceiveLoop, which reads the agent's terminated flag and either calls tcpReceiveLoop
 * again or finishes. Decoded messages leave the loop through the agent's post function, and the
 * agent object is the only state all the parts share.
 */
namespace AgentWorkflows
{
    using Microsoft.FSharp.Control;
    using Microsoft.FSharp.Core;

    internal static partial class TcpReceiveLoopFunctions
    {
        /// <summary>
        /// Logs the peer id and exception, calls tcpTerminateSelf, and returns an empty async. The
        /// try-with then completes normally, so the sequenced ContinueReceiveLoop still runs.
        /// Whether the loop stops depends on the terminated flag it reads at that point.
        /// </summary>
        internal static FSharpAsync<Unit> HandleReceiveError(UdpKit.Master.TcpClientAgentProcess @this, System.Exception error)
        {
            UdpKit.UdpLog.Error("[ClientAgent.TCPReceiveLoop] Error {0} {1}", new object[] { @this.peerId, error });
            @this.tcpTerminateSelf();
            return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
        }

        [System.Serializable]
        internal sealed partial class ReceivePacketHandler : FSharpFunc<System.Tuple<byte[], int, System.Guid>, FSharpAsync<Unit>>
        {
            /// <summary>
            /// The agent, socket and protocol context are captured so Invoke can log the peer,
            /// terminate the agent, decode the packet and post messages.
            /// </summary>
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            public UdpKit.Master.TcpClientAgentProcess @this;
            public AsyncSocket.ISocketContext socketContext;
            public UdpKit.Master.ProtocolNetworkContext protocolContext;

            internal ReceivePacketHandler(UdpKit.Master.TcpClientAgentProcess @this, AsyncSocket.ISocketContext socketContext, UdpKit.Master.ProtocolNetworkContext protocolContext)
            {
                this.@this = @this;
                this.socketContext = socketContext;
                this.protocolContext = protocolContext;
            }

            /// <summary>
            /// Classifies the packet by its length in Item2, and only Item1's bytes are decoded;
            /// the Guid in Item3 is not read here. Every branch returns an empty async, so the loop
            /// itself decides whether another pass follows.
            /// </summary>
            public override FSharpAsync<Unit> Invoke(System.Tuple<byte[], int, System.Guid> packet)
            {
                int length = packet.Item2;
                byte[] buffer = packet.Item1;

                // A zero-byte receive is treated as the peer closing the socket, so the agent
                // terminates itself instead of trying to decode.
                switch (length)
                {
                    case 0:
                        UdpKit.UdpLog.Error("[ClientAgent.TCPReceiveLoop] Zero byte receivePacket. TCP Socket Disconnected {0} {1}.", new object[] { this.@this.peerId, socketContext.EndPoint });
                        this.@this.tcpTerminateSelf();
                        return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();

                    default:
                        // Subtracting EncryptorFlagLength makes case 0 match a packet exactly that
                        // long. Such a packet is logged as the encryptor flag and consumed without
                        // being decoded.
                        switch (length - UdpKit.Protocol.Constants.EncryptorFlagLength)
                        {
                            case 0:
                                UdpKit.UdpLog.Info("[ClientAgent.TCPReceiveLoop] Loop processed encryptor from {0} {1}", new object[] { this.@this.peerId, socketContext.EndPoint });
                                return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();

                            default:
                                // Any other non-zero length is decoded from the first length bytes
                                // of the buffer. An F# None option arrives here as null, which
                                // selects the else branch.
                                FSharpOption<UdpKit.Protocol.Message> received = protocolContext.TryHandleReceive(buffer, length);

                                if (null != received)
                                {
                                    UdpKit.Protocol.Message message = received.Value;

                                    // Result messages are dropped here rather than posted to the
                                    // agent.
                                    if (message is UdpKit.Protocol.Result)
                                    {
                                        return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
                                    }

                                    // Every other decoded message is wrapped with the socket
                                    // context it came from and posted to the agent, so it is
                                    // handled outside the receive loop.
                                    this.@this.post.Invoke(UdpKit.Master.ClientAgentMessage.NewProtocolMessage(message, this.socketContext));
                                    return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
                                }
                                else
                                {
                                    // Undecodable data is only logged; the agent is not
                                    // terminated, so the loop keeps reading from the same socket.
                                    UdpKit.UdpLog.Info("[ClientAgent.TCPReceiveLoop] Ignoring invalid {0} bytes of data received from {1} {2}", new object[] { length, this.@this.peerId, socketContext.EndPoint });
                                    return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
                                }
                        }
                }
            }
        }

        /// <summary>
        /// Runs the receive computation, then passes its (buffer, length, Guid) result to the
        /// binder, which in this file is a ReceivePacketHandler.
        /// </summary>
        [System.Serializable]
        internal sealed class BindReceivePacket : FSharpFunc<Microsoft.FSharp.Control.AsyncActivation<Unit>, Microsoft.FSharp.Control.AsyncReturn>
        {
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            public FSharpAsync<System.Tuple<byte[], int, System.Guid>> computation;
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            public FSharpFunc<System.Tuple<byte[], int, System.Guid>, FSharpAsync<Unit>> binder;

            [System.Diagnostics.DebuggerNonUserCode]
            internal BindReceivePacket(FSharpAsync<System.Tuple<byte[], int, System.Guid>> computation, FSharpFunc<System.Tuple<byte[], int, System.Guid>, FSharpAsync<Unit>> binder)
            {
                this.computation = computation;
                this.binder = binder;
            }

            public override Microsoft.FSharp.Control.AsyncReturn Invoke(Microsoft.FSharp.Control.AsyncActivation<Unit> ctxt)
            {
                return Microsoft.FSharp.Control.AsyncPrimitives.Bind(ctxt, this.computation, this.binder);
            }
        }

        [System.Serializable]
        internal sealed partial class ReceiveLoopStep : FSharpFunc<Unit, FSharpAsync<Unit>>
        {
            /// <summary>
            /// Captured so each Invoke can create a fresh handler bound to the same agent, socket
            /// and protocol context.
            /// </summary>
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            public UdpKit.Master.TcpClientAgentProcess @this;
            public AsyncSocket.ISocketContext socketContext;
            public UdpKit.Master.ProtocolNetworkContext protocolContext;

            internal ReceiveLoopStep(UdpKit.Master.TcpClientAgentProcess @this, AsyncSocket.ISocketContext socketContext, UdpKit.Master.ProtocolNetworkContext protocolContext)
            {
                this.@this = @this;
                this.socketContext = socketContext;
                this.protocolContext = protocolContext;
            }

            /// <summary>
            /// Calls ReceivePacket fresh on every pass and binds its result to a new handler.
            /// Because this step runs under Delay, the call happens when the pass starts, inside
            /// the try-with, so an exception thrown by ReceivePacket itself also reaches
            /// ReceiveErrorHandler.
            /// </summary>
            public override FSharpAsync<Unit> Invoke(Unit unitVar)
            {
                FSharpAsync<System.Tuple<byte[], int, System.Guid>> receive = socketContext.ReceivePacket();
                FSharpFunc<System.Tuple<byte[], int, System.Guid>, FSharpAsync<Unit>> handler = new TcpReceiveLoopFunctions.ReceivePacketHandler(this.@this, this.socketContext, this.protocolContext);
                return Microsoft.FSharp.Control.AsyncPrimitives.MakeAsync(new TcpReceiveLoopFunctions.BindReceivePacket(receive, handler));
            }
        }

        [System.Serializable]
        internal sealed partial class ReceiveErrorHandler : FSharpFunc<System.Exception, FSharpOption<FSharpAsync<Unit>>>
        {
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            public UdpKit.Master.TcpClientAgentProcess @this;

            internal ReceiveErrorHandler(UdpKit.Master.TcpClientAgentProcess @this)
            {
                this.@this = @this;
            }

            /// <summary>
            /// Always returns Some, so every exception is treated as handled and replaced by
            /// HandleReceiveError's computation rather than rethrown.
            /// </summary>
            public override FSharpOption<FSharpAsync<Unit>> Invoke(System.Exception error)
            {
                return FSharpOption<FSharpAsync<Unit>>.Some(TcpReceiveLoopFunctions.HandleReceiveError(this.@this, error));
            }
        }

        [System.Serializable]
        internal sealed partial class TryWithReceiveLoop : FSharpFunc<Microsoft.FSharp.Control.AsyncActivation<Unit>, Microsoft.FSharp.Control.AsyncReturn>
        {
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            public UdpKit.Master.TcpClientAgentProcess @this;
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            public FSharpAsync<Unit> computation;

            internal TryWithReceiveLoop(UdpKit.Master.TcpClientAgentProcess @this, FSharpAsync<Unit> computation)
            {
                this.@this = @this;
                this.computation = computation;
            }

            /// <summary>
            /// Guards the delayed receive step; any exception from it is routed to a
            /// ReceiveErrorHandler for the same agent.
            /// </summary>
            public override Microsoft.FSharp.Control.AsyncReturn Invoke(Microsoft.FSharp.Control.AsyncActivation<Unit> ctxt)
            {
                return Microsoft.FSharp.Control.AsyncPrimitives.TryWith(ctxt, this.computation, new TcpReceiveLoopFunctions.ReceiveErrorHandler(this.@this));
            }
        }

        [System.Serializable]
        internal sealed partial class ContinueReceiveLoop : FSharpFunc<Unit, FSharpAsync<Unit>>
        {
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            public UdpKit.Master.TcpClientAgentProcess @this;
            public AsyncSocket.ISocketContext socketContext;
            public UdpKit.Master.ProtocolNetworkContext protocolContext;

            internal ContinueReceiveLoop(UdpKit.Master.TcpClientAgentProcess @this, AsyncSocket.ISocketContext socketContext, UdpKit.Master.ProtocolNetworkContext protocolContext)
            {
                this.@this = @this;
                this.socketContext = socketContext;
                this.protocolContext = protocolContext;
            }

            /// <summary>
            /// Runs after each pass, whether it succeeded or failed through the error handler. If
            /// terminated is still false, tcpReceiveLoop builds the next pass; otherwise the loop
            /// ends with an empty async.
            /// </summary>
            public override FSharpAsync<Unit> Invoke(Unit unitVar)
            {
                if (!this.@this.terminated)
                {
                    return this.@this.tcpReceiveLoop(socketContext, protocolContext);
                }

                return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
            }
        }

        /// <summary>
        /// Ignores its unit argument and returns the stored computation, which lets an
        /// already-built async serve as a bind continuation.
        /// </summary>
        [System.Serializable]
        internal sealed class ReturnComputation : FSharpFunc<Unit, FSharpAsync<Unit>>
        {
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            public FSharpAsync<Unit> computation2;

            [System.Diagnostics.DebuggerNonUserCode]
            internal ReturnComputation(FSharpAsync<Unit> computation2)
            {
                this.computation2 = computation2;
            }

            public override FSharpAsync<Unit> Invoke(Unit unitVar0)
            {
                return this.computation2;
            }
        }

        /// <summary>
        /// Runs computation1 to completion and then runs the computation that part2 returns, giving
        /// the two steps a fixed order.
        /// </summary>
        [System.Serializable]
        internal sealed class SequenceComputations : FSharpFunc<Microsoft.FSharp.Control.AsyncActivation<Unit>, Microsoft.FSharp.Control.AsyncReturn>
        {
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            public FSharpAsync<Unit> computation1;
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            public FSharpFunc<Unit, FSharpAsync<Unit>> part2;

            [System.Diagnostics.DebuggerNonUserCode]
            internal SequenceComputations(FSharpAsync<Unit> computation1, FSharpFunc<Unit, FSharpAsync<Unit>> part2)
            {
                this.computation1 = computation1;
                this.part2 = part2;
            }

            public override Microsoft.FSharp.Control.AsyncReturn Invoke(Microsoft.FSharp.Control.AsyncActivation<Unit> ctxt)
            {
                return Microsoft.FSharp.Control.AsyncPrimitives.Bind(ctxt, this.computation1, this.part2);
            }
        }

        [System.Serializable]
        internal sealed partial class TcpReceiveLoopComputation : FSharpFunc<Unit, FSharpAsync<Unit>>
        {
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            public UdpKit.Master.TcpClientAgentProcess @this;
            public AsyncSocket.ISocketContext socketContext;
            public UdpKit.Master.ProtocolNetworkContext protocolContext;

            internal TcpReceiveLoopComputation(UdpKit.Master.TcpClientAgentProcess @this, AsyncSocket.ISocketContext socketContext, UdpKit.Master.ProtocolNetworkContext protocolContext)
            {
                this.@this = @this;
                this.socketContext = socketContext;
                this.protocolContext = protocolContext;
            }

            /// <summary>
            /// Builds one pass of the loop: the guarded receive step first, then the termination
            /// check that may start another pass.
            /// </summary>
            public override FSharpAsync<Unit> Invoke(Unit unitVar)
            {
                FSharpAsync<Unit> guardedReceive;
                // Delay postpones creating the receive step until the async runs, so its work
                // happens inside the try-with built on the next line.
                FSharpAsync<Unit> delayed = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Unit>(new TcpReceiveLoopFunctions.ReceiveLoopStep(this.@this, this.socketContext, this.protocolContext));
                guardedReceive = Microsoft.FSharp.Control.AsyncPrimitives.MakeAsync(new TcpReceiveLoopFunctions.TryWithReceiveLoop(this.@this, delayed));
                // The variable is reused for the continuation; the earlier delayed step is already
                // captured inside guardedReceive.
                delayed = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Unit>(new TcpReceiveLoopFunctions.ContinueReceiveLoop(this.@this, this.socketContext, this.protocolContext));
                FSharpFunc<Unit, FSharpAsync<Unit>> continuation = new TcpReceiveLoopFunctions.ReturnComputation(delayed);
                // The guarded receive runs first and the continuation second. Because the error
                // handler completes normally, the termination check runs after both successful and
                // failed receives.
                return Microsoft.FSharp.Control.AsyncPrimitives.MakeAsync(new TcpReceiveLoopFunctions.SequenceComputations(guardedReceive, continuation));
            }
        }
    }
}
