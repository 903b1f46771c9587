/*
 * Serializable record carrying battery details under short JSON property names, with strings
 * defaulting to empty and numbers to zero, so any property absent from the JSON keeps a usable
 * value.
 */
using System.Text.Json.Serialization;

namespace Infrastructure.Windows.Api;

public record BatteryMsg {
    /// <summary>
    /// Each JsonPropertyName sets the key System.Text.Json reads and writes, so renaming a C#
    /// property leaves the JSON format unchanged.
    /// </summary>
    [JsonPropertyName ( "id" )]
    public string Id { get; set; } = "";

    [JsonPropertyName ( "mfgDt" )]
    public string Manufactured { get; set; } = "";

    [JsonPropertyName ( "partNm" )]
    public string PartNo { get; set; } = "";

    [JsonPropertyName ( "serNm" )]
    public string SerialNo { get; set; } = "";

    [JsonPropertyName ( "cycCnt" )]
    public int CycleCount { get; set; } = 0;

    [JsonPropertyName ( "hlthPcnt" )]
    public int Health { get; set; } = 0;

    [JsonPropertyName ( "ratedCap" )]
    public int RatedCapacity { get; set; } = 0;

    [JsonPropertyName ( "curChrg" )]
    public int CurrrentCharge { get; set; } = 0;

    [JsonPropertyName ( "curCap" )]
    public int CurrrentCapacity { get; set; } = 0;

    [JsonPropertyName ( "remain" )]
    public int BatteryLevel { get; set; } = 0;
}
