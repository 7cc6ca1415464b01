/*
 * Small helpers for joining items as strings, testing a string for non-blank text, copying a
 * buffer's trailing token bytes, and reading a Guid at an offset.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace UdpKit
{
	static class UdpUtils
    {
        public static string Join<T>(this IEnumerable<T> items, string separator)
        {
            return string.Join(separator, items.Select(x => x.ToString()).ToArray());
        }

        public static bool HasValue(this string value)
        {
            if (value == null)
                return false;

            if (value.Length == 0)
                return false;

            // Whitespace-only strings count as empty, so a string of spaces returns false.
            if (value.Trim().Length == 0)
                return false;

            return true;
        }

        public static byte[] ReadToken(byte[] buffer, int size, int tokenStart)
        {
            // Example: size 20 and tokenStart 12 copy bytes 12 to 19 into an 8-byte token. A size
            // that is not greater than tokenStart gives null.
            if (size > tokenStart)
            {
                var token = new byte[size - tokenStart];
                Buffer.BlockCopy(buffer, tokenStart, token, 0, size - tokenStart);
                return token;
            }

            return null;
        }

        public static Guid ParseGuid(byte[] buffer, int offset)
        {
			// Fewer than 16 bytes after the offset logs a warning and returns Guid.Empty instead
			// of throwing.
			if (buffer.Length - offset < 16) {
				UdpLog.Warn ("Failed to parse Guid");
				return Guid.Empty;
			}

            var data = new byte[16];
            Array.Copy(buffer, offset, data, 0, 16);
            return new Guid(data);
        }
	}
}
