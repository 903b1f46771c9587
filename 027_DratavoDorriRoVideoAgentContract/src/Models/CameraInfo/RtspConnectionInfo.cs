/*
 * RTSP connection settings as JSON: a main stream URL and a preview stream URL read from mainUrl
 * and subUrl, plus optional credentials.
 */
#nullable enable

using System.Text.Json.Serialization;

namespace Dratavo.DorriRo.VideoAgent.Contracts.Models.CameraInfo;

public record RtspConnectionInfo
{
    [JsonPropertyName("mainUrl")]
    public string? MainStreamUri { get; set; }

    [JsonPropertyName("subUrl")]
    public string? PreviewStreamUri { get; set; }

    [JsonPropertyName("user")]
    public string? Username { get; set; }
    
    [JsonPropertyName("pass")]
    public string? Password { get; set; }
}
