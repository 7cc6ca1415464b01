/*
 * Compresses a string's UTF-8 bytes in gzip format, and reverses that from a slice of a byte
 * array.
 */
using System;
using System.Text;
using UdpKit;
using System.IO.Compression;
using System.IO;

namespace UdpKit
{
    public static class Utility
    {
        public static byte[] ZipString(string str)
        {
            using (var msi = new MemoryStream(Encoding.UTF8.GetBytes(str)))
            using (var mso = new MemoryStream())
            {
                // The gzip stream must be disposed before ToArray so its final block and trailer
                // reach mso.
                using (var gs = new GZipStream(mso, CompressionMode.Compress))
                {
                    msi.CopyTo(gs);
                }
                return mso.ToArray();
            }
        }

        public static string UnzipString(byte[] bytes, int offset, int count)
        {
            // Only count bytes starting at offset are read, so the compressed data may sit inside
            // a larger buffer.
            using (var si = new MemoryStream(bytes, offset, count))
            using (var so = new MemoryStream())
            {
                using (var gs = new GZipStream(si, CompressionMode.Decompress))
                {
                    gs.CopyTo(so);
                }
                return Encoding.UTF8.GetString(so.ToArray());
            }
        }
    }
}
