using System.Text.Json.Serialization;

namespace Application.Core.Vpn.Contracts;

/// <summary>
/// Reply from the VPN statistics service, matched to the command it answers by the "Resp" value.
/// </summary>
public record VpnResponseMessage
{
    /// <summary>
    /// Command that server responds to
    /// </summary>
    [JsonPropertyName("Resp")] 
    public string Response { get; set; } = string.Empty;
    
    [JsonPropertyName("Status")]
    public string Status { get; set; } = string.Empty;

    /// <summary>
    /// Optional field depending on whether server has an issue
    /// </summary>
    [JsonPropertyName("errors")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public List<string>? Errors { get; set; }
}
