/*
 * Required VPN state: an integer connection type and an active flag.
 */
namespace Domain.ValueObjects;

public record VpnInfo
{
    public required int ConnectType { get; set; }

    public required bool IsVpnActive { get; set; }
}
