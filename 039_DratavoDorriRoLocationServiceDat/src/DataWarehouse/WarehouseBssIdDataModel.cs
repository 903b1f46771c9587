namespace Dratavo.DorriRo.LocationService.Database.Access.DataWarehouse;

/// <summary>
/// Access point data read from the data warehouse.
/// </summary>
public record WarehouseBssIdDataModel
{
    /// <summary>
    /// Matching SSID associated with BssId
    /// </summary>
    public required string SSID { get; set; }

    /// <summary>
    /// Raw bytes of the BssId identifier.
    /// </summary>
    public required byte[] BSSID { get; set; }
}
