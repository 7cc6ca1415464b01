/*
 * Defines standalone F# function objects for boolean conjunction folding, converting a Guid to and
 * from a string, unwrapping and testing host options, copying a host with a new device token,
 * currying a two-string function, and identity. Each derives from FSharpFunc so it can be handed
 * to F# collection and option functions such as SeqModule.Fold. Apart from the fields captured by
 * their constructors, none of them holds state.
 */
namespace UdpKit.Master.Support
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using Microsoft.FSharp.Collections;
    using Microsoft.FSharp.Core;

    internal static class FunctionCombinators
    {
        [Serializable]
        internal sealed class ConjunctionFolder : OptimizedClosures.FSharpFunc<bool, bool, bool>
        {
            [DebuggerNonUserCode]
            internal ConjunctionFolder()
            {
            }

            /// <summary>
            /// Once the accumulator is false it stays false. Folding [true, false, true] from true
            /// gives true, then false, then false.
            /// </summary>
            public override bool Invoke(bool acc, bool elem)
            {
                if (acc)
                {
                    return elem;
                }
                else
                {
                    return false;
                }
            }
        }

        [Serializable]
        internal sealed class SequenceFolder : FSharpFunc<IEnumerable<bool>, bool>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<bool, FSharpFunc<bool, bool>> folder;

            [DebuggerNonUserCode]
            internal SequenceFolder(FSharpFunc<bool, FSharpFunc<bool, bool>> folder)
            {
                this.folder = folder;
            }

            public override bool Invoke(IEnumerable<bool> source)
            {
                // Starts from true, so an empty sequence yields true.
                return SeqModule.Fold<bool, bool>(folder, true, source);
            }
        }

        [Serializable]
        internal sealed class GuidFormatter : FSharpFunc<Guid, string>
        {
            [DebuggerNonUserCode]
            internal GuidFormatter()
            {
            }

            public override string Invoke(Guid g)
            {
                return g.ToString();
            }
        }

        [Serializable]
        internal sealed class GuidParser : FSharpFunc<string, Guid>
        {
            [DebuggerNonUserCode]
            internal GuidParser()
            {
            }

            public override Guid Invoke(string text)
            {
                // Guid.Parse throws FormatException on malformed text and ArgumentNullException on
                // null.
                return Guid.Parse(text);
            }
        }

        [Serializable]
        internal sealed class HostOptionUnwrapper : FSharpFunc<FSharpOption<UdpKit.Master.Models.Host>, UdpKit.Master.Models.Host>
        {
            [DebuggerNonUserCode]
            internal HostOptionUnwrapper()
            {
            }

            public override UdpKit.Master.Models.Host Invoke(FSharpOption<UdpKit.Master.Models.Host> option)
            {
                // OptionModule.GetValue throws when the option is None, so callers filter with a
                // presence test first.
                return OptionModule.GetValue<UdpKit.Master.Models.Host>(option);
            }
        }

        [Serializable]
        internal sealed class HostOptionHasValue : Microsoft.FSharp.Core.FSharpFunc<FSharpOption<UdpKit.Master.Models.Host>, bool>
        {
            [DebuggerNonUserCode]
            internal HostOptionHasValue()
            {
            }

            public override bool Invoke(FSharpOption<UdpKit.Master.Models.Host> option)
            {
                // F# represents None as null, so a non-null option is Some.
                return option != null;
            }
        }

        [Serializable]
        internal sealed class HostOptionPairSecond : FSharpFunc<Tuple<string, FSharpOption<UdpKit.Master.Models.Host>>, FSharpOption<UdpKit.Master.Models.Host>>
        {
            [DebuggerNonUserCode]
            internal HostOptionPairSecond()
            {
            }

            public override FSharpOption<UdpKit.Master.Models.Host> Invoke(Tuple<string, FSharpOption<UdpKit.Master.Models.Host>> tupledArg)
            {
                // Drops the key and keeps only the optional host from a key/value pair.
                return tupledArg.Item2;
            }
        }

        [Serializable]
        internal sealed class HostDeviceTokenUpdater : FSharpFunc<UdpKit.Master.Models.Host, UdpKit.Master.Models.Host>
        {
            public UdpKit.DeviceToken deviceToken;

            public byte[] deviceTokenBytes;

            [DebuggerNonUserCode]
            internal HostDeviceTokenUpdater(UdpKit.DeviceToken deviceToken, byte[] deviceTokenBytes)
            {
                this.deviceToken = deviceToken;
                this.deviceTokenBytes = deviceTokenBytes;
            }

            public override UdpKit.Master.Models.Host Invoke(UdpKit.Master.Models.Host host)
            {
                // Copies every host field unchanged except DeviceOS and DeviceToken. The OS comes
                // from the captured token, and the token bytes come from the separate captured
                // array.
                return new UdpKit.Master.Models.Host(host.Id, host.LastSeen, host.Groups, host.Status, deviceToken.OS, deviceTokenBytes, host.Name, host.ApplicationId, host.ApplicationVersion, host.ProtocolToken);
            }
        }

        [Serializable]
        internal sealed class PartialStringApplier : FSharpFunc<string, string>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<string, string> clo2;

            [DebuggerNonUserCode]
            internal PartialStringApplier(FSharpFunc<string, string> clo2)
            {
                this.clo2 = clo2;
            }

            public override string Invoke(string second)
            {
                return clo2.Invoke(second);
            }
        }

        [Serializable]
        internal sealed class StringCurryClosure : Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Core.FSharpFunc<string, string>>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<string, FSharpFunc<string, string>> clo1;

            [DebuggerNonUserCode]
            internal StringCurryClosure(FSharpFunc<string, FSharpFunc<string, string>> clo1)
            {
                this.clo1 = clo1;
            }

            /// <summary>
            /// Applies the first argument now and wraps the remaining one-argument function, so a
            /// two-string function can be called one string at a time.
            /// </summary>
            public override FSharpFunc<string, string> Invoke(string first)
            {
                FSharpFunc<string, string> clo2 = clo1.Invoke(first);
                return new PartialStringApplier(clo2);
            }
        }

        [Serializable]
        internal sealed class IdentityFunction : FSharpFunc<object, object>
        {
            [DebuggerNonUserCode]
            internal IdentityFunction()
            {
            }

            public override object Invoke(object x)
            {
                // Returns its argument unchanged.
                return Operators.Identity<object>(x);
            }
        }
    }
}
