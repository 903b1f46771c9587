/*
 * Holds a camera's optional RTSP and ONVIF connection settings, each stored as JSON under a short
 * key.
 */
using System.Text.Json.Serialization;

namespace Dratavo.DorriRo.VideoAgent.Contracts.Models.CameraInfo;

public record CameraConnectionInfo
{
    [JsonPropertyName("rtsp")]
    public RtspConnectionInfo? RtspConnectionInfo { get; set; }

    [JsonPropertyName("onvif")]
    public OnvifConnectionInfo? OnvifConnectionInfo { get; set; }
}
