/*
 * Holds one device entry as deserialized from JSON: its GUID, radio statistics per band, base MAC,
 * name, model, WLAN count, x/y position, map and site. RadioStats is the only required member. The
 * parameterless constructor blanks the strings so that absent keys read as empty, and the private
 * copy constructor serves with-expressions.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;

namespace Dratavo.DorriRo.LocationService.DataAdapters.Juniper.Location.Responses;

internal sealed record JuniperDevicesResponse
{
    /// <summary>
    /// RadioStats is required, and a constructor without this attribute would force every caller to
    /// set it again. The attribute tells the compiler that this copy sets all required members.
    /// </summary>
    [SetsRequiredMembers]
    private JuniperDevicesResponse(JuniperDevicesResponse original)
    {
        Id = original.Id;
        RadioStats = original.RadioStats;
        BaseMacAddress = original.BaseMacAddress;
        Name = original.Name;
        Model = original.Model;
        SsidCount = original.SsidCount;
        X = original.X;
        Y = original.Y;
        MapId = original.MapId;
        SiteId = original.SiteId;
    }

    /// <summary>
    /// Leaves RadioStats unset, so any new expression must assign it in an object initializer.
    /// </summary>
    public JuniperDevicesResponse()
    {
        BaseMacAddress = string.Empty;
        Name = string.Empty;
        Model = string.Empty;
        SsidCount = 0;
    }

    [JsonPropertyName("id")]
    public Guid Id
    {
        get;
        init;
    }

    [JsonPropertyName("radio_stat")]
    public required JuniperRadioStatResponse RadioStats
    {
        get;
        init;
    }

    [JsonPropertyName("mac")]
    public string BaseMacAddress
    {
        get;
        init;
    }

    [JsonPropertyName("name")]
    public string Name
    {
        get;
        init;
    }

    [JsonPropertyName("model")]
    public string Model
    {
        get;
        init;
    }

    /// <summary>
    /// Reads the same num_wlans key that JuniperBandResponse reads per band, but here at device
    /// level.
    /// </summary>
    [JsonPropertyName("num_wlans")]
    public int SsidCount
    {
        get;
        init;
    }

    [JsonPropertyName("x_m")]
    public double X
    {
        get;
        init;
    }

    [JsonPropertyName("y_m")]
    public double Y
    {
        get;
        init;
    }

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
}
