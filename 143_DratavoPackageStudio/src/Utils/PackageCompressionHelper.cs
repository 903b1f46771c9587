/*
 * Compresses and decompresses zlib data with BouncyCastle's streams. Compress defaults to level 9,
 * and Decompress expects the zlib header because nowrap is false.
 */
using System.IO;

using Org.BouncyCastle.Utilities.Zlib;

namespace Dratavo.PackageStudio.Utils;

internal static class PackageCompressionHelper
{
    public const int DefaultCompression = -1;

    public static byte[] Compress(byte[] input, int compressionLevel = 9)
    {
        using var ms = new MemoryStream();
        using var outZStream = new ZOutputStream(ms, compressionLevel);

        outZStream.Write(input, 0, input.Length);

        // Finish writes the remaining compressed data and the end of the stream before ms is read.
        // Without it, the output would be cut short.
        outZStream.Finish();

        return ms.ToArray();
    }

    public static byte[] Decompress(byte[] compressedBytes)
    {
        using var result = new MemoryStream();
        using var inputStream = new MemoryStream(compressedBytes);
        using (var inZStream = new ZInputStream(inputStream, nowrap: false))
        {
            inZStream.CopyTo(result);
            return result.ToArray();
        }
    }
}
