using System.Text.Json.Serialization;

namespace Application.Core.Options.ServerConfigs;

///     Example:
///         "colCfg":{
///             "appStorageChange":512,
///             "collectorsPeriod":15,
///             "locationThreshold":50,
///             "ddsMsgSize":10,
///             "uploadCellular":true,
///             "uploadRoaming":true
///         }
public record CollectionConfig
{
    /// <summary>
    /// Serialized as "appStorageChange"; a missing key keeps the default of 512.
    /// </summary>
    [JsonPropertyName("appStorageChange")]
    public int AppStorageChange { get; set; } = 512; // The data must change by some bytes before it's reported

    [JsonPropertyName("collectorsPeriod")]
    public int CollectorPeriod { get; set; } = 15; // How often to run the collector in seconds

    [JsonPropertyName("locationThreshold")]
    public int LocationThreshold { get; set; } = 50;  // The distance in meters that a reading needs to be from the last report before it's reported again

    [JsonPropertyName("ddsMsgSize")]
    public int DdsMessageSize { get; set; } = 10;  // How many data points per report before reporting

    /// <summary>
    /// Absent from the example, so the default of 4 applies, giving at most one reading every 15
    /// minutes.
    /// </summary>
    [JsonPropertyName("maxLocationReadingsPerHour")]
    public int MaxLocationReadingsPerHour { get; set; } = 4; // Determines how often to obtain a location reading

    /// <summary>
    /// Both upload flags default to false, so uploads on cellular or roaming stay off unless the
    /// server sets them.
    /// </summary>
    [JsonPropertyName("uploadCellular")]
    public bool UploadCellular { get; set; }

    [JsonPropertyName("uploadRoaming")]
    public bool UploadRoaming { get; set; }
}
