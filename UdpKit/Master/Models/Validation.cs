namespace UdpKit.Master.Models
{
    using System;
    using System.Linq;
    using Microsoft.FSharp.Core;
    using Microsoft.FSharp.Collections;

    public static class Validation
    {
        /// <summary>
        /// A token is valid when its OS is known and it has bytes that are not all zero.
        /// </summary>
        public static bool IsValidDeviceToken(DeviceToken.DeviceOS os, byte[] token) =>
            os != DeviceToken.DeviceOS.Unknown && token != null && token.Length != 0 && AllElementsEqual<byte>(0, token) == null;

        /// <summary>
        /// Returns Some when every element equals the given one, else null for None; an empty array
        /// counts as all equal and yields Some.
        /// </summary>
        internal static FSharpOption<Unit> AllElementsEqual<T>(T element, T[] array)
        {
            if (array.All(elem => elem.Equals(element)))
            {
                return FSharpOption<Unit>.Some(null);
            }

            return null;
        }

        internal static class ZeroByteCheck
        {
            internal static bool Invoke(byte elem) => elem == 0;
        }

    }
}
