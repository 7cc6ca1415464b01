using System;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Reflection;
using Microsoft.FSharp.Linq;

namespace AgentWorkflows
{
  static partial class QueryManagerHelpers
  {
    /// <summary>
    /// Adapts RetrySend to a two-argument callback, so it can be handed on as a delegate target.
    /// </summary>
    [System.SerializableAttribute()]
    [System.Runtime.CompilerServices.SpecialName]
    [Microsoft.FSharp.Core.CompilationMappingAttribute(Microsoft.FSharp.Core.SourceConstructFlags.Closure)]
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
    internal sealed class RetrySendHandler
    {
      public UdpKit.Master.ProtocolNetworkContext protocolSender;
      
      public RetrySendHandler(UdpKit.Master.ProtocolNetworkContext protocolSender)
      {
        this.protocolSender = protocolSender;
      }

      /// <summary>
      /// Forwards both arguments unchanged. This handler adds no behaviour of its own.
      /// </summary>
      internal void Invoke(UdpKit.Protocol.Message delegateArg0, UdpKit.IResponseContext delegateArg1)
      {
        this.protocolSender.RetrySend(delegateArg0, delegateArg1);
      }
    }
  }
}
