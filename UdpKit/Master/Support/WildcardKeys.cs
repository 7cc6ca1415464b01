/*
 * Builds, once at type initialization, the two search patterns that match every host key and every
 * group key. Each pattern is a key prefix followed by a wildcard.
 */
namespace UdpKit.Master.Support
{
    using System.Diagnostics;
    using Microsoft.FSharp.Core;

    internal static class WildcardKeys
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly string HostWildcardPattern;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly string GroupWildcardPattern;

        static WildcardKeys()
        {
            // The "%s*" format appends a literal asterisk to the prefix, giving "host:*" here and
            // "group:*" on the next line.
            HostWildcardPattern = PrintfModule.PrintFormatToStringThen<FSharpFunc<string, string>>(new PrintfFormat<FSharpFunc<string, string>, Unit, string, string, string>("%s*")).Invoke("host:");
            GroupWildcardPattern = PrintfModule.PrintFormatToStringThen<FSharpFunc<string, string>>(new PrintfFormat<FSharpFunc<string, string>, Unit, string, string, string>("%s*")).Invoke("group:");
        }
    }
}
