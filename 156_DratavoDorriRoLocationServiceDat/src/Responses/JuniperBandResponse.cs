/*
 * Holds one radio band's JSON statistics: WLAN count, usage and MAC. The constructor blanks the
 * strings, so keys that are absent read as empty rather than null. The private copy constructor
 * backs this record's with-expressions.
 */
using System.Text.Json.Serialization;

namespace Dratavo.DorriRo.LocationService.DataAdapters.Juniper.Location.Responses;

public sealed record JuniperBandResponse
{
    public JuniperBandResponse()
    {
        Usage = string.Empty;
        Mac = string.Empty;
    }

    [JsonPropertyName("num_wlans")]
    public int NumWlans
    {
        get;
        init;
    }

    [JsonPropertyName("usage")]
    public string Usage
    {
        get;
        init;
    }

    [JsonPropertyName("mac")]
    public string Mac
    {
        get;
        init;
    }

    private JuniperBandResponse(JuniperBandResponse original)
    {
        NumWlans = original.NumWlans;
        Usage = original.Usage;
        Mac = original.Mac;
    }
}
