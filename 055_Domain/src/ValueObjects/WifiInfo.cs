/*
 * Snapshot of the current Wi-Fi connection with the access points seen in a scan. Nullable checks
 * are off here. Each property is required, so the empty defaults act only as placeholders.
 */
#nullable disable

namespace Domain.ValueObjects;

public record WifiInfo
{
    public required int SignalStrength { get; set; }
    public required string Ssid { get; set; } = string.Empty;
    public required Bssid Bssid { get; set; }
    public required int Frequency { get; set; }

    public required bool IsMetered { get; set; }

    public required string Dns { get; set; } = string.Empty;

    public required string SubnetMask { get; set; } = string.Empty;

    public required List<BssidData> AvailableAccessPoints { get; set; } = [];

    public required int Channel { get; set; }
}
