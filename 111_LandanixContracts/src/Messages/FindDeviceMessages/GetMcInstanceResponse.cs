using System.Text.Json.Serialization;

namespace Landanix.Contracts.Messages.FindDeviceMessages;

/// <summary>
/// FindDevice/<see cref="GetMcInstanceResponse"/> successful response JSON body.
/// </summary>
public record GetMcInstanceResponse : GetMcInstanceRequest
{
    /// <summary>
    /// Forced to always serialize so a zero id is still written as "mcId": 0.
    /// </summary>
    private int _mcId;

    [JsonIgnore(Condition = JsonIgnoreCondition.Never)]
    [JsonPropertyName("mcId")]
    public int McId { get => _mcId; set => _mcId = value; }
}
