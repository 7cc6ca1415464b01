/*
 * Defines a closed set of four message kinds as an F# union: a shutdown request carrying a boolean
 * reply channel, a socket packet, a TCP connection tagged with a Guid, and a per-client shutdown
 * keyed by a Guid. Code outside this assembly can create cases only through the static New*
 * factories, because the case constructors are internal. Readers check Tag or an Is* property,
 * then cast to the nested case class to read its Item fields. Equality and hashing compare the
 * integer tag first and hand the field-by-field work to helpers in
 * AgentWorkflows.MessageComparers.
 */
using static AsyncSocket;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace UdpKit.Master
{
	[Serializable]
	[DebuggerDisplay("{__DebugDisplay(),nq}")]
	[CompilationMapping(SourceConstructFlags.SumType)]
	public abstract class MasterAgentMessage : IEquatable<MasterAgentMessage>, global::System.Collections.IStructuralEquatable
	{
		/// <summary>
		/// Case discriminator, fixed by each nested case's constructor to 0 through 3. Every Is*
		/// property and every equality check depends on it matching the case class actually
		/// created.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		internal readonly int _tag;

		/// <summary>
		/// Internal so that only the nested case classes below can supply a tag.
		/// </summary>
		internal MasterAgentMessage(int tag)
		{
			this._tag = tag;
		}

		/// <summary>
		/// Wraps a reply channel of bool, so whoever receives this message can send a single
		/// boolean answer back to the asynchronous sender.
		/// </summary>
		[CompilationMapping(SourceConstructFlags.UnionCase, 0)]
		public static MasterAgentMessage NewShutdown(FSharpAsyncReplyChannel<bool> item)
		{
			return new MasterAgentMessage.Shutdown(item);
		}

		public bool IsShutdown
		{
			get
			{
				return this.Tag == 0;
			}
		}

		/// <summary>
		/// The three values are stored in the order given, as Item1 to Item3, and are not checked
		/// here.
		/// </summary>
		[CompilationMapping(SourceConstructFlags.UnionCase, 1)]
		public static MasterAgentMessage NewSocketPacket(byte[] item1, int item2, ISocketSendContext item3)
		{
			return new MasterAgentMessage.SocketPacket(item1, item2, item3);
		}

		public bool IsSocketPacket
		{
			get
			{
				return this.Tag == 1;
			}
		}

		/// <summary>
		/// The byte array is stored by reference, so later changes the caller makes to it show up
		/// through Item2.
		/// </summary>
		[CompilationMapping(SourceConstructFlags.UnionCase, 2)]
		public static MasterAgentMessage NewTCPConnection(AsyncSocket.ISocketContext item1, byte[] item2, int item3, global::System.Guid item4)
		{
			return new MasterAgentMessage.TCPConnection(item1, item2, item3, item4);
		}

		public bool IsTCPConnection
		{
			get
			{
				return this.Tag == 2;
			}
		}

		/// <summary>
		/// Carries only the Guid, so two of these messages with the same Guid compare equal.
		/// </summary>
		[CompilationMapping(SourceConstructFlags.UnionCase, 3)]
		public static MasterAgentMessage NewShutDownClient(global::System.Guid item)
		{
			return new MasterAgentMessage.ShutDownClient(item);
		}

		public bool IsShutDownClient
		{
			get
			{
				return this.Tag == 3;
			}
		}

		/// <summary>
		/// Returns the stored discriminator. For example, a message made by NewTCPConnection
		/// returns 2, and only IsTCPConnection is true for it.
		/// </summary>
		public int Tag
		{
			get
			{
				return this._tag;
			}
		}

		/// <summary>
		/// Gives the debugger's one-line summary for this object and its case classes, using F# %A
		/// structured formatting.
		/// </summary>
		[SpecialName]
		internal object __DebugDisplay()
		{
			return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<MasterAgentMessage, string>>(new PrintfFormat<FSharpFunc<MasterAgentMessage, string>, Unit, string, string, string>("%+0.8A")).Invoke(this);
		}

		/// <summary>
		/// Uses the same %A structured printing as the debugger view, so the output shows the case
		/// name and its field values.
		/// </summary>
		public override string ToString()
		{
			return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<MasterAgentMessage, string>>(new PrintfFormat<FSharpFunc<MasterAgentMessage, string>, Unit, string, string, MasterAgentMessage>("%+A")).Invoke(this);
		}

		/// <summary>
		/// The comparer passed in is forwarded to the shared hash helper, so custom equality on
		/// field values also shapes the hash.
		/// </summary>
		public int GetHashCode(global::System.Collections.IEqualityComparer comp)
		{
			return this == null ? 0 : global::AgentWorkflows.MessageComparers.HashMasterAgentMessage(comp, this, null);
		}

		/// <summary>
		/// Uses F#'s generic equality comparer, which keeps this hash consistent with
		/// Equals(object).
		/// </summary>
		public sealed override int GetHashCode()
		{
			return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
		}

		/// <summary>
		/// The tags are compared before the helper is called, so two different cases are unequal
		/// without any field being inspected.
		/// </summary>
		public bool Equals(object obj, global::System.Collections.IEqualityComparer comp)
		{
			if (this == null)
			{
				return obj == null;
			}
			MasterAgentMessage masterAgentMessage = obj as MasterAgentMessage;
			// The null check on the cast makes any object that is not a MasterAgentMessage,
			// including null, compare unequal.
			return masterAgentMessage != null && this._tag == masterAgentMessage._tag && global::AgentWorkflows.MessageComparers.MasterAgentMessageEqualWith(this, masterAgentMessage, comp, null);
		}

		/// <summary>
		/// The typed overload uses the helper that takes no comparer, which is the path
		/// Equals(object) also ends up on.
		/// </summary>
		public bool Equals(MasterAgentMessage obj)
		{
			return this == null ? obj == null : obj != null && this._tag == obj._tag && global::AgentWorkflows.MessageComparers.MasterAgentMessageEquals(this, obj, null);
		}

		/// <summary>
		/// Sealed in the base class so that no case class can change equality. It works by casting
		/// and then calling the typed overload.
		/// </summary>
		public sealed override bool Equals(object obj)
		{
			MasterAgentMessage masterAgentMessage = obj as MasterAgentMessage;
			return masterAgentMessage != null && this.Equals(masterAgentMessage);
		}

		/// <summary>
		/// Tag 0. Holds only the reply channel, which is exposed as Item.
		/// </summary>
		[Serializable]
		[SpecialName]
		[DebuggerTypeProxy(typeof(ShutdownDebugView))]
		[DebuggerDisplay("{__DebugDisplay(),nq}")]
		public class Shutdown : MasterAgentMessage
		{
			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			internal readonly FSharpAsyncReplyChannel<bool> item;

			internal Shutdown(FSharpAsyncReplyChannel<bool> item)
				: base(0)
			{
				this.item = item;
			}

			[CompilationMapping(SourceConstructFlags.Field, 0, 0)]
			public FSharpAsyncReplyChannel<bool> Item
			{
				get
				{
					return this.item;
				}
			}
		}

		/// <summary>
		/// Tag 1. Stores a byte array, an integer and a send context. They are exposed as Item1 to
		/// Item3 in the order the factory receives them.
		/// </summary>
		[Serializable]
		[SpecialName]
		[DebuggerTypeProxy(typeof(SocketPacketDebugView))]
		[DebuggerDisplay("{__DebugDisplay(),nq}")]
		public class SocketPacket : MasterAgentMessage
		{
			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			internal readonly byte[] item1;
			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			internal readonly int item2;
			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			internal readonly ISocketSendContext item3;

			internal SocketPacket(byte[] item1, int item2, ISocketSendContext item3)
				: base(1)
			{
				this.item1 = item1;
				this.item2 = item2;
				this.item3 = item3;
			}

			[CompilationMapping(SourceConstructFlags.Field, 1, 0)]
			public byte[] Item1
			{
				get
				{
					return this.item1;
				}
			}

			[CompilationMapping(SourceConstructFlags.Field, 1, 1)]
			public int Item2
			{
				get
				{
					return this.item2;
				}
			}

			[CompilationMapping(SourceConstructFlags.Field, 1, 2)]
			public ISocketSendContext Item3
			{
				get
				{
					return this.item3;
				}
			}
		}

		/// <summary>
		/// Tag 2. Stores a socket context, a byte array, an integer and a Guid, exposed as Item1 to
		/// Item4 in that order.
		/// </summary>
		[Serializable]
		[SpecialName]
		[DebuggerTypeProxy(typeof(TCPConnectionDebugView))]
		[DebuggerDisplay("{__DebugDisplay(),nq}")]
		public class TCPConnection : MasterAgentMessage
		{
			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			internal readonly AsyncSocket.ISocketContext item1;
			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			internal readonly byte[] item2;
			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			internal readonly int item3;
			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			internal readonly global::System.Guid item4;

			internal TCPConnection(AsyncSocket.ISocketContext item1, byte[] item2, int item3, global::System.Guid item4)
				: base(2)
			{
				this.item1 = item1;
				this.item2 = item2;
				this.item3 = item3;
				this.item4 = item4;
			}

			[CompilationMapping(SourceConstructFlags.Field, 2, 0)]
			public AsyncSocket.ISocketContext Item1
			{
				get
				{
					return this.item1;
				}
			}

			[CompilationMapping(SourceConstructFlags.Field, 2, 1)]
			public byte[] Item2
			{
				get
				{
					return this.item2;
				}
			}

			[CompilationMapping(SourceConstructFlags.Field, 2, 2)]
			public int Item3
			{
				get
				{
					return this.item3;
				}
			}

			[CompilationMapping(SourceConstructFlags.Field, 2, 3)]
			public global::System.Guid Item4
			{
				get
				{
					return this.item4;
				}
			}
		}

		/// <summary>
		/// Tag 3. Holds a single Guid, exposed as Item.
		/// </summary>
		[Serializable]
		[SpecialName]
		[DebuggerTypeProxy(typeof(ShutDownClientDebugView))]
		[DebuggerDisplay("{__DebugDisplay(),nq}")]
		public class ShutDownClient : MasterAgentMessage
		{
			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			internal readonly global::System.Guid item;

			internal ShutDownClient(global::System.Guid item)
				: base(3)
			{
				this.item = item;
			}

			[CompilationMapping(SourceConstructFlags.Field, 3, 0)]
			public global::System.Guid Item
			{
				get
				{
					return this.item;
				}
			}
		}

		/// <summary>
		/// Gives the debugger the case's fields under their public names, since the raw fields are
		/// hidden by DebuggerBrowsable(Never).
		/// </summary>
		[SpecialName]
		internal class ShutdownDebugView
		{
			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			internal Shutdown _obj;

			public ShutdownDebugView(Shutdown obj)
			{
				this._obj = obj;
			}

			[CompilationMapping(SourceConstructFlags.Field, 0, 0)]
			public FSharpAsyncReplyChannel<bool> Item
			{
				get
				{
					return this._obj.item;
				}
			}
		}

		/// <summary>
		/// Debugger view for SocketPacket. It reads the internal fields directly, so it shows
		/// exactly what the constructor stored.
		/// </summary>
		[SpecialName]
		internal class SocketPacketDebugView
		{
			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			internal SocketPacket _obj;

			public SocketPacketDebugView(SocketPacket obj)
			{
				this._obj = obj;
			}

			[CompilationMapping(SourceConstructFlags.Field, 1, 0)]
			public byte[] Item1
			{
				get
				{
					return this._obj.item1;
				}
			}

			[CompilationMapping(SourceConstructFlags.Field, 1, 1)]
			public int Item2
			{
				get
				{
					return this._obj.item2;
				}
			}

			[CompilationMapping(SourceConstructFlags.Field, 1, 2)]
			public ISocketSendContext Item3
			{
				get
				{
					return this._obj.item3;
				}
			}
		}

		/// <summary>
		/// Debugger view for TCPConnection. It exposes all four stored values in constructor order.
		/// </summary>
		[SpecialName]
		internal class TCPConnectionDebugView
		{
			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			internal TCPConnection _obj;

			public TCPConnectionDebugView(TCPConnection obj)
			{
				this._obj = obj;
			}

			[CompilationMapping(SourceConstructFlags.Field, 2, 0)]
			public AsyncSocket.ISocketContext Item1
			{
				get
				{
					return this._obj.item1;
				}
			}

			[CompilationMapping(SourceConstructFlags.Field, 2, 1)]
			public byte[] Item2
			{
				get
				{
					return this._obj.item2;
				}
			}

			[CompilationMapping(SourceConstructFlags.Field, 2, 2)]
			public int Item3
			{
				get
				{
					return this._obj.item3;
				}
			}

			[CompilationMapping(SourceConstructFlags.Field, 2, 3)]
			public global::System.Guid Item4
			{
				get
				{
					return this._obj.item4;
				}
			}
		}

		/// <summary>
		/// Debugger view for ShutDownClient. It exposes its single Guid.
		/// </summary>
		[SpecialName]
		internal class ShutDownClientDebugView
		{
			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			internal ShutDownClient _obj;

			public ShutDownClientDebugView(ShutDownClient obj)
			{
				this._obj = obj;
			}

			[CompilationMapping(SourceConstructFlags.Field, 3, 0)]
			public global::System.Guid Item
			{
				get
				{
					return this._obj.item;
				}
			}
		}
	}
}
