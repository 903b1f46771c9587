using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;

namespace Application.Features.LiveView.Contracts.Outgoing;

public record LvGetHoverResponse : LvMessage
{
    /// <summary>
    /// All three properties share the JSON name "vId", which System.Text.Json rejects as a naming
    /// collision when the type is serialized.
    /// </summary>
    [JsonPropertyName("vId")]
    public required int ViewId { get; set; }
    [JsonPropertyName("vId")]
    public required string DeviceId { get; set; } = ""; 
    [JsonPropertyName("vId")]
    public required string IconConfig { get; set; }

    /// <summary>
    /// Only the mode is set, and type, status and session are left to the caller.
    /// </summary>
    public LvGetHoverResponse() => Mode = "resp";
}
