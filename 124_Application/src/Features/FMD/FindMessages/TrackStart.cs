using System.Text.Json.Serialization;
using Dratavo.XTSocket.Common;

namespace Application.Features.FMD.FindMessages;

/// <summary>
/// Floor inside elements.
/// </summary>
public record FloorData
{
    /// <summary>
    /// Floor identifier.
    /// </summary>
    [JsonPropertyName("flId")]
    public string FloorID { get; set; } = string.Empty;

    /// <summary>
    /// Floor name.
    /// </summary>
    [JsonPropertyName("flName")]
    public string FloorName { get; set; } = string.Empty;

    /// <summary>
    /// Floor band level.
    /// </summary>
    [JsonPropertyName("fLvl")]
    public int FloorLevel { get; set; }

    /// <summary>
    /// Location image map identifier.
    /// </summary>
    [JsonPropertyName("locImgId")]
    public string LocationImageId { get; set; } = string.Empty;

    /// <summary>
    /// Indoor bounds.
    /// </summary>
    [JsonPropertyName("geoLoc")]
    public IndoorBounds GeoBounds { get; set; }
}

/// <summary>
/// Battery inside elements.
/// </summary>
public record BatteryData
{
    /// <summary>
    /// Battery level.
    /// </summary>
    [JsonPropertyName("lvl")]
    public int Level { get; set; }

    /// <summary>
    /// Battery temperature.
    /// </summary>
    [JsonPropertyName("tmp")]
    public int Temperature { get; set; }
}

/// <summary>
/// Cellular inside elements.
/// </summary>
public record CellularData
{
    /// <summary>
    /// Cell identifier.
    /// </summary>
    [JsonPropertyName("cellId")]
    public int? CellId { get; set; }

    /// <summary>
    /// Cellular signal strengh.
    /// </summary>
    [JsonPropertyName("sig")]
    public int Signal { get; set; }

    /// <summary>
    /// Data network type.
    /// </summary>
    [JsonPropertyName("typ")]
    public string DataNetworkType { get; set; } = string.Empty;

    /// <summary>
    /// Carrier identification
    /// </summary>
    [JsonPropertyName("carrier")]
    public string Carrier { get; set; } = string.Empty;

    /// <summary>
    /// Carrier public IP.
    /// </summary>
    [JsonPropertyName("publicIp")]
    public string PublicIp { get; set; } = string.Empty;

    /// <summary>
    /// Carrier internal IP.
    /// </summary>
    [JsonPropertyName("internalIp")]
    public string InternalIp { get; set; } = string.Empty;
}

/// <summary>
/// Wifi inside elements.
/// </summary>
public record WifiData
{
    /// <summary>
    /// Carrier network signal.
    /// </summary>
    [JsonPropertyName("sig")]
    public int Signal { get; set; }

    /// <summary>
    /// Carrier network SSID.
    /// </summary>
    [JsonPropertyName("ssid")]
    public string Ssid { get; set; } = string.Empty;

    /// <summary>
    /// Carrier network BSSID.
    /// </summary>
    [JsonPropertyName("bssid")]
    public string Bssid { get; set; } = string.Empty;

    /// <summary>
    /// Carrier public IP.
    /// </summary>
    [JsonPropertyName("publicIp")]
    public string PublicIp { get; set; } = string.Empty;

    /// <summary>
    /// Carrier internal IP.
    /// </summary>
    [JsonPropertyName("internalIp")]
    public string InternalIp { get; set; } = string.Empty;
}

/// <summary>
/// Indoor map credentials.
/// </summary>
public record MapCredData
{
    /// <summary>
    /// Indoor map access key.
    /// </summary>
    [JsonPropertyName("key")]
    public string Key { get; set; } = string.Empty;

    /// <summary>
    /// Indoor map client identifier.
    /// </summary>
    [JsonPropertyName("clientId")]
    public string ClientId { get; set; } = string.Empty;
}

/// <summary>
/// Indoor map geo-postion around a building.
/// </summary>
public record IndoorBounds
{
    /// <summary>
    /// Geojson location type.
    /// </summary>
    [JsonPropertyName("type")]
    public string LocationType { get; set; } = string.Empty;

    /// <summary>
    /// Geojson Geo-positioning.
    /// </summary>
    [JsonPropertyName("coordinates")]
    public double[][][] GeoLocation { get; set; }
}

/// <summary>
/// Enhanced start request message with device location.
/// </summary>
public record TrkStartLocationReq : TrkStartReq
{
    /// <summary>
    /// Device location position.
    /// </summary>
    [JsonPropertyName("dloc")]
    public string DeviceLocation { get; set; } = string.Empty;

    /// <summary>
    /// Device floor location.
    /// </summary>
    [JsonPropertyName("flId")]
    public string DeviceFloorId { get; set; } = string.Empty;

    /// <summary>
    /// Device floor image.
    /// </summary>
    [JsonPropertyName("locImgId")]
    public string DeviceFloorImageId { get; set; } = string.Empty;
}
