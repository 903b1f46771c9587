/*
 * Required public and internal IP strings, plus a MAC held as a validated Bssid.
 */
namespace Domain.ValueObjects;

public record WifiExternalInfo
{
    public required string PublicIp { get; set; } = string.Empty;

    public required string InternalIp { get; set; } = string.Empty;

    public required Bssid Mac { get; set; }
}
