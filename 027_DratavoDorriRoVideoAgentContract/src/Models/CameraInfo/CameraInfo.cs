/*
 * Camera record serialized with System.Text.Json under short property names; every member is
 * nullable except XvaId, an int that defaults to 0 when absent.
 */
#nullable enable

using System.Text.Json.Serialization;

namespace Dratavo.DorriRo.VideoAgent.Contracts.Models.CameraInfo;

public sealed record class CameraInfo
{
    [JsonPropertyName("id")]
    public Guid? Id { get; set; }

    [JsonPropertyName("xvaId")]
    public int XvaId { get; set; }

    [JsonPropertyName("name")]
    public string? Name { get; set; }

    [JsonPropertyName("info")]
    public CameraDetails? Details { get; set; }

    [JsonPropertyName("conn")]
    public CameraConnectionInfo? ConnectionInfo { get; set; }
}
