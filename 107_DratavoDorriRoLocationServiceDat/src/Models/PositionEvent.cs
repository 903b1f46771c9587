/*
 * Holds one Juniper position report read by System.Text.Json. Only map_id and site_id have
 * explicit snake_case names; the other properties depend on the serializer's naming settings.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using Dratavo.DorriRo.LocationService.Framework.Core;

namespace Dratavo.DorriRo.LocationService.DataAdapters.Juniper.Position.Models;

public record PositionEvent
{
    /// <summary>
    /// Stays empty when the payload has no MAC.
    /// </summary>
    public string Mac { get; init; } = string.Empty;

    [JsonPropertyName("map_id")]
    public Guid MapId { get; init; }

    [JsonPropertyName("site_id")]
    public Guid SiteId { get; init; }

    public float Rssi { get; init; }
    public JuniperClientType Type { get; init; }
    public double Timestamp { get; init; }
    public float X { get; init; }
    public float Y { get; init; }

    /// <summary>
    /// Recomputed on each read and left out of JSON; its value is whatever
    /// MacAddressValidator.GetValidOrDefault returns for Mac.
    /// </summary>
    [JsonIgnore] public string FormattedMac => MacAddressValidator.GetValidOrDefault(Mac);
}
