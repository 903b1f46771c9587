/*
 * Holds a cellular signal reading whose values are all fixed at creation, and maps generation
 * labels to numbers through the NetworkSpeed constants.
 */
using Domain.Abstractions;
using System.Diagnostics.CodeAnalysis;

namespace Domain.Entities;

public record CellularSignalEntity : BaseAuditableEntity
{
    #region unmanaged
    public required int SignalStrength { get; init; }

    public required string Carrier { get; init; } = string.Empty;

    public required string DataNetworkType { get; init; } = string.Empty;

    public required int VoiceNetworkType { get; init; }
    public required int OverrideNetworkType { get; init; }

    public required bool IsRoaming { get; init; }
    #endregion
}

public record NetworkSpeed(string Name, int Value)
{
    /// <summary>
    /// Matches the exact, case-sensitive label, so "4G" gives 4 but "4g", "LTE" or an empty string
    /// fall through to UNKNOWN and give 100.
    /// </summary>
    public static int GetSpeed(string networkGen) =>
        networkGen switch
        {
            "2G" => SECOND_GEN.Value,
            "3G" => THIRD_GEN.Value,
            "4G" => FOURTH_GEN.Value,
            "5G" => FIFTH_GEN.Value,
            _ => UNKNOWN.Value,
        };

    public static readonly NetworkSpeed UNKNOWN = new("unknown", 100);

    public static readonly NetworkSpeed SECOND_GEN = new("2G", 2);

    public static readonly NetworkSpeed THIRD_GEN = new("3G", 3);

    public static readonly NetworkSpeed FOURTH_GEN = new("4G", 4);

    public static readonly NetworkSpeed FIFTH_GEN = new("5G", 5);

}
