using System.Text.Json.Serialization;

namespace Landanix.Contracts.Messages.FindDeviceMessages;

/// <summary>
/// FindDevice/<see cref="GetFloorResponse"/> successful response JSON body.
/// </summary>
internal record GetFloorResponse : GetFloorRequest
{
    /// <summary>
    /// System.Text.Json writes byte arrays as base64 strings; the empty default yields "" instead
    /// of null.
    /// </summary>
    private byte[] _floor = new byte[0];

    [JsonPropertyName("floor")]
    public byte[] Floor { get => _floor; set => _floor = value; }
}
