using System.Text.Json.Serialization;

namespace Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Lib.Models;

/// <summary>
/// Email Configuration used by Find Device Risk Alerts
/// </summary>
public record EmailConfig
{
    /// <summary>
    /// Email Address id from XASDB.emails tbl
    /// </summary>
    [JsonPropertyName("outboundEmail")]
    public int? OutboundEmail { get; init; }

    /// <summary>
    /// Email Recipients List
    /// </summary>
    [JsonPropertyName("sendTo")] public List<string> SendTo { get; init; } = new();

    /// <summary>
    /// Email Subject Template
    /// </summary>
    [JsonPropertyName("emailSubject")]
    public string EmailSubject { get; init; } = string.Empty;
}
