/*
 * Runs the TCP receive loop for one peer and reports its end to the parent agent. The constructor
 * starts tcpReceiveLoop under its own cancellation token, and IDisposable.Dispose cancels that
 * token and then disposes it. tcpTerminateSelf posts a TCPDisconnect carrying this object to the
 * parent through post and then sets terminated.
 */
using AgentWorkflows;
using static AsyncSocket;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using System;
using System.Threading;
using UdpKit;
using UdpKit.Protocol;

namespace UdpKit.Master
{
    [CompilationMapping(SourceConstructFlags.Closure)]
    [Serializable]
    public class TcpClientAgentProcess : ITCPClientAgent
    {
        internal FSharpFunc<ClientAgentMessage, Unit> post;

        internal Guid peerId;

        /// <summary>
        /// Filled with this right after it is created; tcpTerminateSelf reads it through CheckThis
        /// when it builds the TCPDisconnect message.
        /// </summary>
        internal FSharpRef<TcpClientAgentProcess> selfRef;

        internal CancellationTokenSource cts;

        internal bool terminated;

        /// <summary>
        /// Set to 1 once the fields are assigned. Dispose fails through FailInit when it reads a
        /// value below 1.
        /// </summary>
        internal int initState;

        public TcpClientAgentProcess(Guid peerId, AsyncSocket.ISocketContext socket, ProtocolNetworkContext protocolContext, FSharpFunc<ClientAgentMessage, Unit> post)
        {
            this.selfRef = new FSharpRef<TcpClientAgentProcess>(null);
            this.post = post;
            this.peerId = peerId;
            this.selfRef.contents = this;
            this.cts = new CancellationTokenSource();
            this.initState = 1;
            // The receive loop runs until Dispose cancels cts.
            FSharpAsync.Start(this.tcpReceiveLoop(socket, protocolContext), FSharpOption<CancellationToken>.Some(this.cts.Token));
        }

        void System.IDisposable.Dispose()
        {
            if (Volatile.Read(ref this.initState) < 1)
            {
                LanguagePrimitives.IntrinsicFunctions.FailInit();
            }
            UdpLog.Info("[ClientAgent.TCPReceiveLoop] Dispose {0}", new object[]
            {
                this.peerId
            });
            // Cancel comes before Dispose, because a disposed token source can no longer be
            // cancelled.
            this.cts.Cancel();
            this.cts.Dispose();
        }

        internal void tcpTerminateSelf()
        {
            try
            {
                UdpLog.Info("[ClientAgent.TCPReceiveLoop] shutdown. {0}", new object[]
                {
                    this.peerId
                });
                // The parent receives this very object in TCPDisconnect, so it can tell which
                // client ended.
                this.post.Invoke(ClientAgentMessage.NewTCPDisconnect(LanguagePrimitives.IntrinsicFunctions.CheckThis<TcpClientAgentProcess>(this.selfRef.contents)));
            }
            catch (Exception ex)
            {
                UdpLog.Error("[ClientAgent.TCPReceiveLoop] not shutdown cleanly: {0} {1}", new object[]
                {
                    this.peerId,
                    ex
                });
            }
            // Outside the try, so terminated is set even when posting the disconnect throws.
            this.terminated = true;
        }

        internal FSharpAsync<Unit> tcpReceiveLoop(AsyncSocket.ISocketContext socketContext, ProtocolNetworkContext protocolContext)
        {
            return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Unit>(new TcpReceiveLoopFunctions.TcpReceiveLoopComputation(this, socketContext, protocolContext));
        }
    }
}
