/*
 * Encodes by XORing every byte with one constant. Applying it twice restores the input, so Decode
 * simply calls Encode, and the length never changes.
 */
using System.Linq;

namespace Dratavo.PackageStudio.Utils;

internal static class PackageEncodingHelper
{
    private const byte StaticCode = 149;

    public static byte[] Encode(byte[] data, bool useDynamic = false)
    {
        var code = StaticCode;

        if (useDynamic)
        {
            code ^= StaticCode;
        }

        return data.Select(b => (byte)(b ^ code)).ToArray();
    }

    public static byte[] Decode(byte[] data, bool useDynamic = false) => Encode(data, useDynamic);
}
