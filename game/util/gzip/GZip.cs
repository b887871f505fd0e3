/*
 * Gzip compression and decompression of byte arrays in memory through Ionic.Zlib's GZipStream;
 * compress and decompress pass the whole array's length.
 */
using System.IO;
using Ionic.Zlib;

namespace game.util.gzip
{
    public class GZip
    {
        public static byte[] gzip_compress(byte[] data, int length)
        {
            using (var aos = new MemoryStream(data.Length))
            {
                // The GZipStream is disposed before ToArray so that its final block and trailer
                // reach the MemoryStream; ToArray still works after the stream is closed.
                using (var gs = new GZipStream(aos, CompressionMode.Compress))
                {
                    gs.Write(data, 0, length);
                }

                return aos.ToArray();
            }
        }

        public static byte[] gzip_decompress(byte[] data, int length)
        {
            using (var stream = new MemoryStream(data.Length))
            {
                using (var mem = new MemoryStream(data, false))
                {
                    using (var gs = new GZipStream(mem, CompressionMode.Decompress))
                    {
                        var buf = new byte[1024];
                        // Pulls decompressed data 1024 bytes at a time until Read returns 0.
                        for (; ; )
                        {
                            var n = gs.Read(buf, 0, buf.Length);
                            if (n <= 0)
                                break;
                            stream.Write(buf, 0, n);
                        }

                        return stream.ToArray();
                    }
                }
            }
        }

        public static byte[] compress(byte[] data)
        {
            return gzip_compress(data, data.Length);
        }

        public static byte[] decompress(byte[] data)
        {
            return gzip_decompress(data, data.Length);
        }
    }
}
