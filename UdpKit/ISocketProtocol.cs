using UdpKit;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Reflection;

public static partial class AsyncSocket
{
    /// <summary>
    /// Protocol name. FakeResponseContext reports the one from its send context.
    /// </summary>
    [CompilationMapping(SourceConstructFlags.ObjectType)]
    public interface ISocketProtocol
    {
        string Protocol { get; }
    }
}
