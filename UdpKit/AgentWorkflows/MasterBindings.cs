/*
 * Small function and factory objects that the master startup code hands to F# APIs. They cover an
 * AES-256 encryptor factory for server encryption, two socket-context mappers for the TCP
 * listener, and a builder that turns the agent's reply channel into a shutdown message. One mapper
 * returns the context unchanged and the other wraps it in an encrypted socket.
 */
using System;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using UdpKit.Encryption;
using UdpKit.Master;

namespace AgentWorkflows
{
	internal static class MasterBindings
	{
		[Serializable]
		internal sealed class AesEncryptorFactory : ISymmetricEncryptorFactory
		{
			ISymmetricEncryptor ISymmetricEncryptorFactory.Create()
			{
				return new AES256();
			}

			/// <summary>
			/// The keyed overload builds the cipher from the given key; the parameterless one
			/// leaves the choice of key to AES256.
			/// </summary>
			ISymmetricEncryptor ISymmetricEncryptorFactory.Create(byte[] key)
			{
				return new AES256(key);
			}
		}

		[Serializable]
		internal sealed class PassThroughSocketContext : FSharpFunc<AsyncSocket.ISocketContext, AsyncSocket.ISocketContext>
		{
			internal PassThroughSocketContext()
			{
			}

			public override AsyncSocket.ISocketContext Invoke(AsyncSocket.ISocketContext s)
			{
				return s;
			}
		}

		[Serializable]
		internal sealed class EncryptedSocketContextFactory : FSharpFunc<AsyncSocket.ISocketContext, AsyncSocket.ISocketContext>
		{
			public ServerEncryption encryption;

			internal EncryptedSocketContextFactory(ServerEncryption encryption)
			{
				this.encryption = encryption;
			}

			public override AsyncSocket.ISocketContext Invoke(AsyncSocket.ISocketContext s)
			{
				return new EncryptedTCPSocket(encryption, s);
			}
		}

		[Serializable]
		internal sealed class ShutdownMessageFactory : FSharpFunc<FSharpAsyncReplyChannel<bool>, MasterAgentMessage>
		{
			internal ShutdownMessageFactory()
			{
			}

			public override MasterAgentMessage Invoke(FSharpAsyncReplyChannel<bool> channel)
			{
				return MasterAgentMessage.NewShutdown(channel);
			}
		}
	}
}
