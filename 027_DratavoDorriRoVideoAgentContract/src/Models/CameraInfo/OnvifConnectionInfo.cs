/*
 * ONVIF connection settings as JSON; Enabled is nullable, so an absent value stays null rather
 * than false, unlike IgnoreCertificateErrors, which reads false when omitted.
 */
#nullable enable

using System.Text.Json.Serialization;

namespace Dratavo.DorriRo.VideoAgent.Contracts.Models.CameraInfo;

public record OnvifConnectionInfo
{
    [JsonPropertyName("user")]
    public string? Username { get; set; }

    [JsonPropertyName("pass")]
    public string? Password { get; set; }

    [JsonPropertyName("url")]
    public string? Url { get; set; }

    [JsonPropertyName("enabled")]
    public bool? Enabled { get; set; }

    [JsonPropertyName("ignoreCertificateErrors")]
    public bool IgnoreCertificateErrors { get; set; }
}
