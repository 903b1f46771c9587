namespace Dratavo.DorriRo.LocationService.DataAdapters.Aruba.Location.Responses;

using System.Text.Json.Serialization;

/// <summary>
///     Represents campus information for Aruba location services.
/// </summary>
/// <param name="Id">
///     A unique identifier for a campus.
/// </param>
/// <param name="Name">
///     A human-friendly identifier for this campus.
/// </param>
public sealed record ArubaCampus
{
    /// <summary>
    ///     A unique identifier for a campus.
    /// </summary>
    [JsonPropertyName("campus_id")]
    public string Id { get; init; } = "";

    /// <summary>
    ///     A human-friendly identifier for this campus.
    /// </summary>
    [JsonPropertyName("campus_name")]
    public string Name { get; init; } = "";
}
