/*
 * Builds a 128-bit XxHash128 digest from a chained sequence of typed values and returns it as a
 * Guid. Each Update appends the value's binary bytes; a null appends Guid.Empty's bytes instead.
 */
using System.IO.Hashing;
using System.Text;

namespace Dratavo.DorriRo.LiveSupport.Share.Utils.Hashing;

public class FastHash
{
    private readonly XxHash128 _xxHash128 = new();

    public FastHash Update(int? x)
    {
        if (x == null)
        {
            return Empty();
        }

        return Update(BitConverter.GetBytes(x.Value));
    }

    public FastHash Update(long? x)
    {
        if (x == null)
        {
            return Empty();
        }

        return Update(BitConverter.GetBytes(x.Value));
    }

    public FastHash Update(Guid? x)
    {
        if (x == null)
        {
            return Empty();
        }

        return Update(x.Value.ToByteArray());
    }

    public FastHash Update(DateTime? x)
    {
        if (x == null)
        {
            return Empty();
        }

        return Update(BitConverter.GetBytes(x.Value.ToBinary()));
    }

    public FastHash Update(string s)
    {
        if (string.IsNullOrEmpty(s))
        {
            return Empty();
        }

        var bytes = Encoding.UTF8.GetBytes(s);
        // Prefixing the byte length keeps "ab"+"c" and "a"+"bc" distinct; null and empty strings
        // append the same null marker.
        return Update(bytes.Length).Update(bytes);
    }

    public Guid Finalize()
    {
        // Reads the digest without resetting, so later Updates extend the same stream.
        return new Guid(_xxHash128.GetCurrentHash());
    }

    private FastHash Empty()
    {
        _xxHash128.Append(Guid.Empty.ToByteArray());
        return this;
    }

    private FastHash Update(byte[] x)
    {
        _xxHash128.Append(x);
        return this;
    }
}
