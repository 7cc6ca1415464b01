/*
 * Writes one info-level log line per protocol message. FormatLogMessage builds a common prefix
 * from the message's runtime type name, ids, and the socket's protocol and endpoint.
 * ProtocolMessage picks extra detail text by testing the message's type.
 */
using System;
using System.Net;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Reflection;
using Microsoft.FSharp.Linq;
using global::System.Reflection;

namespace UdpKit.Master
{
  [Microsoft.FSharp.Core.CompilationMappingAttribute(Microsoft.FSharp.Core.SourceConstructFlags.Module)]
  public static class LoggingHelper
  {
    [Microsoft.FSharp.Core.CompilationArgumentCountsAttribute(new int[] {1, 1, 1})]
    internal static string FormatLogMessage(UdpKit.Protocol.Message message, global::AsyncSocket.ISocketSendContext socket, string details)
    {
      // The detail text is appended after a space. For an unrecognised type it is empty, which
      // leaves a trailing space.
      return String.Format("[ClientAgent.{0}] MessageId: {1} PeerId: {2} Protocol: {3} Endpoint: {4} {5}", message.GetType().Name, message.MessageId, message.PeerId, socket.Protocol, socket.EndPoint, details);
    }
    
    [Microsoft.FSharp.Core.CompilationArgumentCountsAttribute(new int[] {1, 1})]
    public static void ProtocolMessage(UdpKit.Protocol.Message message, global::AsyncSocket.ISocketSendContext socket)
    {
      // Type tests run in this order. If a message type derives from more than one tested type,
      // the first matching branch wins.
      if (message is UdpKit.Protocol.NetworkChannelConnect)
      {
        UdpKit.Protocol.NetworkChannelConnect p = (UdpKit.Protocol.NetworkChannelConnect)(message);
        UdpLog.Info(FormatLogMessage(message, socket, String.Format("Version: {0}", p.Version)));
      }
      else if (message is UdpKit.Protocol.RelayClientError)
      {
        UdpKit.Protocol.RelayClientError p = (UdpKit.Protocol.RelayClientError)(message);
        UdpLog.Info(FormatLogMessage(message, socket, String.Format("triggering error on peer {0}", p.RemotePeerId)));
      }
      else if (message is UdpKit.Protocol.PeerConnect)
      {
        UdpKit.Protocol.PeerConnect p = (UdpKit.Protocol.PeerConnect)(message);
        UdpLog.Info(FormatLogMessage(message, socket, String.Format("connected as user \"{0}\"", p.UserFullName)));
      }
      else if (message is UdpKit.Protocol.Ack)
      {
        UdpKit.Protocol.Ack p = (UdpKit.Protocol.Ack)(message);
        // The Query value is formatted through its own ToString.
        UdpLog.Info(FormatLogMessage(message, socket, String.Format("Acking: {0}", p.Query)));
      }
      else
        UdpLog.Info(FormatLogMessage(message, socket, ""));
    }
  }
}
