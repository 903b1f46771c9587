/*
 * Wraps a BSSID as a value object. Null or empty input becomes the EMPTY constant. Any other input
 * must be six two-digit hex groups joined by colons or hyphens, and it is stored upper-cased, so
 * equality is case-insensitive.
 */
using System.Text.RegularExpressions;

namespace Domain.ValueObjects;

public partial record Bssid
{
    private const string EMPTY = "00:00:00:00:00:00";

    public static Bssid Empty => new(EMPTY);

    [GeneratedRegex(@"^([0-9A-Fa-f]{2}[:-]){5}[0-9A-Fa-f]{2}$")]
    private static partial Regex BssidRegex();

    public Bssid(string bssid)
    {
        if (string.IsNullOrEmpty(bssid))
        {
            BssidStr = EMPTY;
        }
        else
        {
            if (BssidRegex().Matches(bssid).Count == 0)
            {
                throw new InvalidBssidException();
            }
            BssidStr = bssid.ToUpperInvariant();
        }
    }
    
    private string BssidStr { get; set; }

    public byte[] AsBytes()
    {
        // Splitting on either separator also handles mixed separators, and each of the six groups
        // is parsed as hexadecimal.
        return BssidStr.Split(':', '-').Select(it => Convert.ToByte(it, 16)).ToArray();
    }

    public override string ToString() => BssidStr;
}

public class InvalidBssidException()
    : Exception("The BSSID format is invalid.");
