using Dratavo.DorriRo.LocationService.Framework.Contracts.DataProviders;

namespace Dratavo.DorriRo.LocationService.Framework.Contracts.Positions;

/// <summary>
/// Contract to parse device data's.
/// </summary>
public abstract record RawDeviceData
{
    // ConversionFactor Used To Safely Convert Decimal-Degree
    public const int ConversionFactor = 10000000;

    public Guid FloorId { get; set; }

    public DateTime TimeStamp { get; set; }

    public double? Longitude { get; set; }

    public double? Latitude { get; set; }

    /// <summary>
    /// A report missing either coordinate counts as leaving the floor, so a half-filled report is
    /// treated as an exit.
    /// </summary>
    public bool IsExitEvent => Longitude == null || Latitude == null;

    public DataProviderType DataProviderTypeId { get; set; }
}
