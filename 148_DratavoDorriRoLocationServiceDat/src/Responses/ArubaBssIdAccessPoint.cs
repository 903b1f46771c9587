namespace Dratavo.DorriRo.LocationService.DataAdapters.Aruba.Location.Responses;

using System.Collections.Generic;
using System.Text.Json.Serialization;

/// <summary>
///     Represents an access point and its radio BSSIDs as reported by Aruba's location API.
/// </summary>
/// <param name="BaseMacAddress">
///     The MAC address of the access point itself.
/// </param>
/// <param name="Name">
///     The name given to the access point. Aruba does not guarantee the uniqueness of this property.
/// </param>
/// <param name="Serial">
///     The serial number assigned to the access point which can be used to correlate it with records
///     in the data repository.
/// </param>
/// <param name="SwarmId">
///     The identifier of the cluster this access point belongs to.
/// </param>
/// <param name="Radios">
///     The BSSIDs of the radios on the access point.
/// </param>
public sealed record ArubaBssIdAccessPoint
{
    /// <inheritdoc cref="BaseMacAddress" />
    [JsonPropertyName("macaddr")]
    public required string BaseMacAddress { get; init; }

    /// <inheritdoc cref="Name" />
    [JsonPropertyName("name")]
    public required string Name { get; init; }

    /// <inheritdoc cref="Radios" />
    [JsonPropertyName("radio_bssids")]
    public List<ArubaRadio> Radios { get; init; } = [];

    /// <inheritdoc cref="Serial" />
    [JsonPropertyName("serial")]
    public required string Serial { get; init; }

    /// <inheritdoc cref="SwarmId" />
    [JsonPropertyName("swarm_id")]
    public required string SwarmId { get; init; }
}
