/*
 * Holds one client reading as deserialized from JSON: last-seen Unix seconds, MAC, map and site
 * GUIDs, RSSI and x/y. ToJuniperClient hands the reading to JuniperClient, which converts the
 * units, the time and the identifiers.
 */
using System;
using System.Text.Json.Serialization;

namespace Dratavo.DorriRo.LocationService.DataAdapters.Juniper.Location.Responses;

internal sealed class JuniperClientResponse
{
    [JsonPropertyName("last_seen")]
    public long LastSeen
    {
        get;
        init;
    }

    [JsonPropertyName("mac")]
    public string MacAddress
    {
        get;
        init;
    } = string.Empty;

    [JsonPropertyName("map_id")]
    public Guid MapId
    {
        get;
        init;
    }

    [JsonPropertyName("site_id")]
    public Guid SiteId
    {
        get;
        init;
    }

    [JsonPropertyName("rssi")]
    public float Rssi
    {
        get;
        init;
    }

    [JsonPropertyName("x")]
    public float X
    {
        get;
        init;
    }

    [JsonPropertyName("y")]
    public float Y
    {
        get;
        init;
    }

    /// <summary>
    /// The organization GUID is not among these fields, so the caller supplies it. JuniperClient
    /// then uses it to build the compound OutgoingId.
    /// </summary>
    public JuniperClient ToJuniperClient(Guid orgId) =>
        new(orgId, this);
}
