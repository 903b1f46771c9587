using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;

namespace Application.Features.LiveView.Contracts.Outgoing;

public record LvGetHoverResponse : LvMessage
{
    /// <summary>
    /// Each property has its own JSON name, as in the hover request, so System.Text.Json can
    /// serialize the type.
    /// </summary>
    [JsonPropertyName("vId")]
    public required int ViewId { get; set; }
    [JsonPropertyName("dId")]
    public required string DeviceId { get; set; } = ""; 
    [JsonPropertyName("iconCfg")]
    public required string IconConfig { get; set; }

    /// <summary>
    /// Only the mode is set, and type, status and session are left to the caller.
    /// </summary>
    public LvGetHoverResponse() => Mode = "resp";
}
