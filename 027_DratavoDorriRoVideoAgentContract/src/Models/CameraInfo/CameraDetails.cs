/*
 * Identity and network details for one camera, serialized to JSON with short keys. Only the IP
 * address must be given; every other field may be left null.
 */
using System.Text.Json.Serialization;

namespace Dratavo.DorriRo.VideoAgent.Contracts.Models.CameraInfo;

public sealed record CameraDetails
{
    [JsonPropertyName("hostname")]
    public string? HostName { get; set; }

    [JsonPropertyName("manuf")]
    public string? Manufacturer { get; set; }

    [JsonPropertyName("model")]
    public string? Model { get; set; }

    /// <summary>
    /// Because it is required and init-only, the address has to be set when the object is created
    /// and cannot be changed afterwards.
    /// </summary>
    [JsonPropertyName("ip")]
    public required string IpAddress { get; init; }

    [JsonPropertyName("mac")]
    public string? MacAddress { get; set; }

    [JsonPropertyName("serial")]
    public string? Serial { get; set; }

    [JsonPropertyName("fqdn")]
    public string? Fqdn { get; set; }
}
