using System.Text.Json.Serialization;


namespace Landanix.Contracts.Messages.FindDeviceMessages
{
/// <summary>
/// The nearby devices request
/// </summary>
/// <seealso cref="FindDeviceBaseMessage" />
public record NearbyDevicesRequest : FindDeviceBaseMessage
{
    /// <summary>
    /// The short JSON keys are the wire contract, so renaming a property is safe but changing a key
    /// is not.
    /// </summary>
    [JsonPropertyName("dId")]
    public string? DeviceId { get; set; }

    /// <summary>
    /// Gets or sets the radius.
    /// </summary>
    /// <value>The radius.</value>
    [JsonPropertyName("rad")]
    public int Radius { get; set; }

    /// <summary>
    /// Gets or sets the maximum devices.
    /// </summary>
    /// <value>The maximum devices.</value>
    [JsonPropertyName("maxDev")]
    public int MaxDevices { get; set; }
}

/// <seealso cref="FindDeviceBaseMessage" />
public record NearbyDevicesResponse : FindDeviceBaseMessage
{
    /// <summary>
    /// Keyed dId like the request, so a response can be matched to the device that asked.
    /// </summary>
    [JsonPropertyName("dId")]
    public string? DeviceId { get; set; }

    /// <summary>
    /// Gets or sets the list of devices.
    /// </summary>
    /// <value>The devices.</value>
    [JsonPropertyName("devLst")]
    public NearbyDeviceData[]? Devices { get; set; }
}
}
