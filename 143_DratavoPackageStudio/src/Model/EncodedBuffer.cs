/*
 * Wraps bytes for writing into a package and builds their stored form on first access: compressed
 * when the format has Compressed, then XOR-encoded when it has Encoded. This is the reverse of
 * EncodedBinaryReader.ReadBytes. Copies of the struct share one Lazy, so the work runs only once.
 */
using System;

using Dratavo.PackageStudio.Utils;

namespace Dratavo.PackageStudio.Model;

internal readonly struct EncodedBuffer
{
    public byte[] Bytes => _encoded.Value.data;

    public int Length => _encoded.Value.length;

    public int OriginalLength { get; }

    public EncodedBuffer(byte[] buffer, PackageTypeFlags format)
    {
        OriginalLength = buffer.Length;
        _encoded = new Lazy<(byte[] data, int length)>(() =>
        {
            var data = buffer;
            var length = buffer.Length;

            if (format.HasFlag(PackageTypeFlags.Compressed))
            {
                data = PackageCompressionHelper.Compress(buffer);
                // Length is taken after compression, and encoding does not change it.
                length = data.Length;
            }

            if (format.HasFlag(PackageTypeFlags.Encoded))
            {
                data = PackageEncodingHelper.Encode(data);
            }

            return (data, length);
        });
    }

    public static implicit operator ReadOnlyMemory<byte>(EncodedBuffer encodedBuffer)
    {
        return encodedBuffer.Bytes;
    }
    
    private readonly Lazy<(byte[] data, int length)> _encoded;
}
