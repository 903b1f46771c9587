/*
 * Groups per-band statistics under the band_5, band_24 and band_6 keys. A band missing from the
 * JSON leaves its property null.
 */
using System.Text.Json.Serialization;

namespace Dratavo.DorriRo.LocationService.DataAdapters.Juniper.Location.Responses;

public sealed class JuniperRadioStatResponse
{
    [JsonPropertyName("band_5")]
    public JuniperBandResponse Band5
    {
        get;
        init;
    }

    [JsonPropertyName("band_24")]
    public JuniperBandResponse Band24
    {
        get;
        init;
    }

    [JsonPropertyName("band_6")]
    public JuniperBandResponse Band6
    {
        get;
        init;
    }
}
