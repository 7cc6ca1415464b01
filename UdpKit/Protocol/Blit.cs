/*
 * Computes the byte counts Message.Serialize produces for guid lists and sessions, so a message's
 * size is known before it is written.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace UdpKit.Protocol
{
    /// <summary>
    /// Encoded sizes, as Message.Serialize writes them.
    /// </summary>
    public static class Blit
    {
        /// <summary>
        /// A 4-byte count, then 16 bytes per guid: 3 guids take 52 bytes.
        /// </summary>
        public static int GetBytesSize(IEnumerable<Guid> guids) => 4 + 16 * guids.Count();

        public static int GetBytesSize(IEnumerable<UdpSession> sessions) => 4 + sessions.Sum(s => GetBytesSize(s));

        public static int GetBytesSize(UdpSession session)
        {
            // Id 16, user identifier, token length 4 plus its bytes, application id and version,
            // online state 4, last seen 8.
            return 16 + GetBytesSize(session._userIdentifier) + 4 + (session._protocolToken?.Length ?? 0) +
                   GetBytesSize(session._applicationId) + GetBytesSize(session._applicationVersion) + 4 + 8;
        }

        /// <summary>
        /// A 4-byte length prefix plus the UTF-8 bytes; null counts 4 bytes, the same as an empty
        /// string.
        /// </summary>
        static int GetBytesSize(string text) => 4 + (text == null ? 0 : Encoding.UTF8.GetByteCount(text));
    }
}
