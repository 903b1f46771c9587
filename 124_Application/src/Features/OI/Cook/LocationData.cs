/*
 * Holds one location sample with cellular and Wi-Fi readings; nothing is required, so unset
 * numbers stay zero and strings empty.
 */
using Domain.ValueObjects;

namespace Application.Features.OI.Cook;

public record LocationData
{
    public long CollectedDate { get; set; }
    public Coordinate Coordinate { get; set; }
    public string NetworkGen { get; set; } = "";
    public int CellularSignalStrength { get; set; }
    public string CellularCarrier { get; set; } = "";
    public int SignalQuality { get; set; }
    public int BeOrEcnoOrSnr { get; set; }
    public int BandOrFrequency { get; set; }
    public int DropOutDuration { get; set; }
    public int WifiHashKey { get; set; }
    public int WifiSignalStrength { get; set; }
    public bool IsRoaming { get; set; }
    /// <summary>
    /// RecordCount starts at 1, so a newly built sample counts itself.
    /// </summary>
    public int RecordCount { get; set; } = 1;

}
