/*
 * Builds the string keys under which hosts, device tokens, groups and sessions are stored, and
 * exposes the wildcard patterns for host and group searches. Two-argument keys run an F# printf
 * format through a Head closure, which takes the first argument and returns a matching Tail
 * closure, which takes the second argument and yields the finished string. DeviceKey is the only
 * builder that can fail: it returns None, represented as null, for a token that fails validation.
 * The nested closure classes hold no state beyond the partially applied format function.
 */
namespace UdpKit.Master.DataAccess
{
    using System;
    using System.Diagnostics;
    using Microsoft.FSharp.Core;
    using UdpKit.Master.Models;
    using UdpKit.Master.Support;

    [CompilationMapping(SourceConstructFlags.Module)]
    public static class KeyBuilder
    {
        public static string HostKey(Guid hostId)
        {
            // Gives "host:" followed by the Guid in its default hyphenated "D" form, with no
            // braces.
            return FSharpFunc<string, string>.InvokeFast<string>(new HostKeyHead(PrintfModule.PrintFormatToStringThen<FSharpFunc<string, FSharpFunc<string, string>>>(new PrintfFormat<FSharpFunc<string, FSharpFunc<string, string>>, Unit, string, string, Tuple<string, string>>("%s%s"))), "host:", hostId.ToString());
        }

        [CompilationMapping(SourceConstructFlags.Value)]
        public static string HostWildcard
        {
            get
            {
                // "host:*" matches every key built by HostKey, since all of them share that
                // prefix.
                return WildcardKeys.HostWildcardPattern;
            }
        }

        /// <summary>
        /// The two entries mark os and token as separate curried parameters, so F# callers can
        /// partially apply DeviceKey to just the OS.
        /// </summary>
        [CompilationArgumentCounts(new int[]
        { 
            1, 
            1
        })]
        public static FSharpOption<string> DeviceKey(DeviceToken.DeviceOS os, byte[] token)
        {
            // Only tokens accepted by IsValidDeviceToken get a key. For example, token bytes {1,
            // 2, 3} encode as "AQID", giving "device:" + the OS name + "AQID".
            if (UdpKit.Master.Models.Validation.IsValidDeviceToken(os, token))
            {
                // Gives "device:", the enum name of the OS, then the Base64 form of the token,
                // with no separator between OS and token.
                return FSharpOption<string>.Some(FSharpFunc<string, string>.InvokeFast<string>(new DeviceKeyHead(PrintfModule.PrintFormatToStringThen<FSharpFunc<string, FSharpFunc<string, string>>>(new PrintfFormat<FSharpFunc<string, FSharpFunc<string, string>>, Unit, string, string, Tuple<string, string>>("device:%s%s"))), os.ToString(), Convert.ToBase64String(token)));
            }
            else
            {
                // A null FSharpOption is None, so callers must test for null before reading Value,
                // as HostDataAccess does.
                return null;
            }
        }

        public static string GroupKey(Guid groupId)
        {
            // Gives "group:" followed by the hyphenated Guid, which is also the prefix that
            // GroupWildcard matches.
            return FSharpFunc<string, string>.InvokeFast<string>(new GroupKeyHead(PrintfModule.PrintFormatToStringThen<FSharpFunc<string, FSharpFunc<string, string>>>(new PrintfFormat<FSharpFunc<string, FSharpFunc<string, string>>, Unit, string, string, Tuple<string, string>>("%s%s"))), "group:", groupId.ToString());
        }

        [CompilationMapping(SourceConstructFlags.Value)]
        public static string GroupWildcard
        {
            get
            {
                // The pattern comes from WildcardKeys rather than being built here, so it must
                // stay in step with the "group:" prefix used by GroupKey.
                return WildcardKeys.GroupWildcardPattern;
            }
        }

        /// <summary>
        /// Gets the key for a host's session.
        /// </summary>
        public static string SessionKey(Guid hostId)
        {
            // SessionKey and CallSessionKey use different prefixes, so the same Guid cannot
            // collide across the two.
            return PrintfModule.PrintFormatToStringThen<FSharpFunc<string, string>>(new PrintfFormat<FSharpFunc<string, string>, Unit, string, string, string>("session:%s")).Invoke(hostId.ToString());
        }

        /// <summary>
        /// Gets the key for a call session.
        /// </summary>
        public static string CallSessionKey(Guid callSession)
        {
            // The "callsession:" prefix does not start with "session:", so a search on one prefix
            // never matches the other kind of key.
            return PrintfModule.PrintFormatToStringThen<FSharpFunc<string, string>>(new PrintfFormat<FSharpFunc<string, string>, Unit, string, string, string>("callsession:%s")).Invoke(callSession.ToString());
        }

        /// <summary>
        /// Second stage of the HostKey curried format: it wraps the function that is left once the
        /// first argument is bound.
        /// </summary>
        [Serializable]
        internal sealed class HostKeyTail : FSharpFunc<string, string>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<string, string> clo2;

            [DebuggerNonUserCode]
            internal HostKeyTail(FSharpFunc<string, string> clo2)
            {
                this.clo2 = clo2;
            }

            /// <summary>
            /// Takes the second argument of the two-part key format and returns the finished key.
            /// </summary>
            public override string Invoke(string second)
            {
                // Applying the last argument runs the format and returns the complete key string.
                return clo2.Invoke(second);
            }
        }

        /// <summary>
        /// First stage of the HostKey format. InvokeFast calls Invoke on this object with "host:",
        /// then calls the returned Tail with the Guid text.
        /// </summary>
        [Serializable]
        internal sealed class HostKeyHead : FSharpFunc<string, FSharpFunc<string, string>>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<string, FSharpFunc<string, string>> clo1;

            [DebuggerNonUserCode]
            internal HostKeyHead(FSharpFunc<string, FSharpFunc<string, string>> clo1)
            {
                this.clo1 = clo1;
            }

            /// <summary>
            /// Binds the first format argument and waits for the second.
            /// </summary>
            public override FSharpFunc<string, string> Invoke(string first)
            {
                // Binding the first argument yields a function that still awaits the second;
                // wrapping it in HostKeyTail keeps the two stages as separate objects.
                FSharpFunc<string, string> clo2 = clo1.Invoke(first);
                return new HostKeyTail(clo2);
            }
        }

        /// <summary>
        /// Same two-stage shape as HostKeyTail, here finishing the "device:%s%s" format with the
        /// Base64 token.
        /// </summary>
        [Serializable]
        internal sealed class DeviceKeyTail : FSharpFunc<string, string>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<string, string> clo2;

            [DebuggerNonUserCode]
            internal DeviceKeyTail(FSharpFunc<string, string> clo2)
            {
                this.clo2 = clo2;
            }

            public override string Invoke(string second)
            {
                return clo2.Invoke(second);
            }
        }

        /// <summary>
        /// Receives the OS enum name as its first argument before DeviceKeyTail receives the token
        /// text.
        /// </summary>
        [Serializable]
        internal sealed class DeviceKeyHead : FSharpFunc<string, FSharpFunc<string, string>>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<string, FSharpFunc<string, string>> clo1;

            [DebuggerNonUserCode]
            internal DeviceKeyHead(FSharpFunc<string, FSharpFunc<string, string>> clo1)
            {
                this.clo1 = clo1;
            }

            public override FSharpFunc<string, string> Invoke(string first)
            {
                // The format's literal "device:" is already in clo1, so only the OS name is bound
                // here.
                FSharpFunc<string, string> clo2 = clo1.Invoke(first);
                return new DeviceKeyTail(clo2);
            }
        }

        /// <summary>
        /// Completes the "%s%s" format for GroupKey once the Guid text arrives.
        /// </summary>
        [Serializable]
        internal sealed class GroupKeyTail : FSharpFunc<string, string>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<string, string> clo2;

            [DebuggerNonUserCode]
            internal GroupKeyTail(FSharpFunc<string, string> clo2)
            {
                this.clo2 = clo2;
            }

            public override string Invoke(string second)
            {
                return clo2.Invoke(second);
            }
        }

        /// <summary>
        /// GroupKey passes "group:" as the first argument, so the prefix is bound at this stage.
        /// </summary>
        [Serializable]
        internal sealed class GroupKeyHead : FSharpFunc<string, FSharpFunc<string, string>>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<string, FSharpFunc<string, string>> clo1;

            [DebuggerNonUserCode]
            internal GroupKeyHead(FSharpFunc<string, FSharpFunc<string, string>> clo1)
            {
                this.clo1 = clo1;
            }

            public override FSharpFunc<string, string> Invoke(string first)
            {
                // The resulting string is "group:" + the hyphenated Guid only after GroupKeyTail
                // applies the second argument.
                FSharpFunc<string, string> clo2 = clo1.Invoke(first);
                return new GroupKeyTail(clo2);
            }
        }
    }
}
