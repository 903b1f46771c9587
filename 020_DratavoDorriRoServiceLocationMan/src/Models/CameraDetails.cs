/*
 * Mutable record describing one camera: its identity, network addresses, consent flag and optional
 * ONVIF and RTSP connection data, on top of whatever BaseModel supplies. Every string property
 * starts empty, and HostName goes through a backing field so it can never hold null.
 */
using System.Text.Json.Serialization;
using Dratavo.DorriRo.LocationService.Framework.Contracts.Cameras;
using Dratavo.DorriRo.LocationService.Framework.Contracts.Data;

namespace Dratavo.DorriRo.Service.LocationManager.Api.Models;

public record CameraDetails : BaseModel
{
    private string _hostName = string.Empty;

    public int XvaId { get; set; }

    public string Fqdn { get; set; } = string.Empty;

    public string Name { get; set; } = string.Empty;

    public string HostName
    {
        get => _hostName;
        // Assigning null stores an empty string instead, so code reading HostName never has to
        // check for null.
        set => _hostName = value ?? string.Empty;
    }

    public string Manufacturer { get; set; } = string.Empty;

    public string Model { get; set; } = string.Empty;

    public string IpAddress { get; set; } = string.Empty;

    public string MacAddress { get; set; } = string.Empty;

    public string Serial { get; set; } = string.Empty;

    public bool HasConsent { get; set; }

    public OnvifConnection? OnvifConnectionInfo { get; set; }

    public RtspConnection? RtspConnectionInfo { get; set; }
}
