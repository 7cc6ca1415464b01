/*
 * Declares a receive context whose ReceivePacket async yields a byte array, an int and a Guid,
 * plus the protocol name.
 */
using System;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Reflection;

public static partial class AsyncSocket
{
    [CompilationMapping(SourceConstructFlags.ObjectType)]
    public interface ISocketReceiveContext : ISocketProtocol
    {
        FSharpAsync<Tuple<byte[], int, Guid>> ReceivePacket();
    }
}
