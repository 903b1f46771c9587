using System.Text.Json;
using System.Text.Json.Serialization;

namespace Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Location.Responses;

/// <summary>
/// Represents the RSSI value of the access point witch is detected with highest signal
/// strength and the access point Mac Address.
/// </summary>
public record MaxDetectedRssi
{
    /// <summary>
    /// Gets  max detected Rssi at the access point.
    /// </summary>
    public float Rssi { get; init; }

    /// <summary>
    /// Gets max detected Rssi access point Mac Address.
    /// </summary>
    public string ApMacAddress { get; init; }
}
