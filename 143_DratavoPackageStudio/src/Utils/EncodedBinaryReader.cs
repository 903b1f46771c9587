/*
 * A BinaryReader whose ReadBytes undoes a package's stored form. It XOR-decodes first when the
 * flags include Encoded, then decompresses when they include Compressed, which reverses the order
 * used by EncodedBuffer. After decompression the returned array can differ in length from count.
 */
using System.IO;

using Dratavo.PackageStudio.Model;

namespace Dratavo.PackageStudio.Utils;

internal sealed partial class EncodedBinaryReader : BinaryReader
{
    private readonly PackageTypeFlags format;

    public EncodedBinaryReader(Stream input, PackageTypeFlags format, bool leaveOpen)
        : base(input, System.Text.Encoding.UTF8, leaveOpen)
    {
        this.format = format;
    }

    public override byte[] ReadBytes(int count)
    {
        var result = base.ReadBytes(count);

        if (format.HasFlag(PackageTypeFlags.Encoded))
        {
            result = PackageEncodingHelper.Decode(result);
        }

        if (format.HasFlag(PackageTypeFlags.Compressed))
        {
            result = PackageCompressionHelper.Decompress(result);
        }

        return result;
    }
}
