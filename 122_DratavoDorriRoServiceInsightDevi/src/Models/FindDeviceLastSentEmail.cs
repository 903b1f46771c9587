using System.Text.Json.Serialization;

namespace Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Lib.Models;

/// <summary>
/// Last Sent Email configured at MC per profile (profile = "") and risk type (at risk or lost)
/// </summary>
public record FindDeviceLastSentEmail
{
    /// <summary>
    /// Profile id, ProfileComponent("").MetaData("profileId").Value
    /// </summary>
    [JsonPropertyName("ProfileId")]
    public required int ProfileId { get; init; }
    
    /// <summary>
    /// Risk type, ProfileComponent("").MetaData("profileRiskType").Value
    /// </summary>
    [JsonPropertyName("RiskType")]
    public required RiskType RiskType { get; init; }
    
    /// <summary>
    /// Timestamp for when an email was last sent for the profile + risk combination configured 
    /// on the ProfileComponent("").
    /// </summary>
    [JsonPropertyName("LastSentAt")]
    public required DateTime LastSentAt { get; init; }
}
