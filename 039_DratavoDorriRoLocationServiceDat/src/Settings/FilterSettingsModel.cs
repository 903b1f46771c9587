namespace Dratavo.DorriRo.LocationService.Database.Access.Settings;

/// <summary>
/// The <c>FilterSettingsModel</c> class.
/// </summary>
public record FilterSettingsModel
{
    /// <summary>
    /// .
    /// </summary>
    /// <value>.</value>
    public int Id { get; init; }

    /// <summary>
    /// .
    /// </summary>
    /// <value>.</value>
    public int ConfidenceFactor { get; init; }

    /// <summary>
    /// .
    /// </summary>
    /// <value>.</value>
    public int Rssi { get; init; }

    /// <summary>
    /// .
    /// </summary>
    /// <value>.</value>
    public bool ViewUnmanagedDevices { get; set; }

    /// <summary>
    /// .
    /// </summary>
    /// <value>.</value>
    public bool SaveUnmanagedDevicesData { get; set; }
}
