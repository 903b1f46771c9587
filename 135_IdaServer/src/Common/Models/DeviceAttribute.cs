
using System;
using System.Text.Json.Serialization;

namespace Ida.Server.Common.Models;

/// <summary>
/// JSON model of a device's home location and tracking state, serialised with System.Text.Json
/// under short property names.
/// </summary>
internal class DeviceAttribute
{
    /// <summary>
    /// Device Home location's Xs Floor ID.
    /// </summary>
    [JsonPropertyName("homeFloor")]
    public string XsHomeFloor { get; set; } = string.Empty;
    /// <summary>
    /// Device Home location's Xs Building ID.
    /// </summary>
    [JsonPropertyName("homeBuilding")]
    public string XsHomeBuilding { get; set; } = string.Empty;
    /// <summary>
    /// Hunt Device(s) count.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.Never)]
    [JsonPropertyName("hdCnt")]
    public int HuntDeviceCount { get; set; }
    /// <summary>
    /// Flag to indiacate whether the device's Home Location is availble.
    /// </summary>
    [JsonPropertyName("hasHomeLoc")]
    public bool HasHomeLocation { get; set; }
    /// <summary>
    /// Home Location <see href="https://geojson.io/#Polygon">polygon</see>.
    /// </summary>
    public Double[][][][]? HomeLocation { get; set; }
    /// <summary>
    /// Device's unique hardware id
    /// </summary>
    [JsonPropertyName("dId")]
    public string DeviceId { get; set; } = string.Empty;
    /// <summary>
    /// Network Mac identification
    /// </summary>
    [JsonPropertyName("mac")]
    public string MacAddress { get; set; } = string.Empty;
    /// <summary>
    /// Time of the last update as <see cref="DateTime"/>
    /// </summary>
    public DateTime LastUpdated { get; set; }
    /// <summary>
    /// Device tracked status, independent to Device Status
    /// </summary>
    public bool IsTracked { get; set; }
}
