using System.Text.Json.Serialization;


namespace Landanix.Contracts.Messages.FindDeviceMessages
{
/// <summary>
/// Send this message to the hunter device to track a new device.
/// </summary>
/// <seealso cref="HuntBaseMessage" />
public record TrackStartRequest : HuntBaseMessage
{
    /// <summary>
    /// The bluetooth automatic off
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.Never)]
    [JsonPropertyName("bleAutoOff")]
    public int BluetoothAutoOff { get; set; }

    /// <summary>
    /// Always serialized, so the first enum value is sent explicitly rather than left out.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.Never)]
    [JsonPropertyName("cmd")]
    public FindDeviceTrackCommand Command { get; set; }

    /// <summary>
    /// Gets or sets the device location.
    /// </summary>
    /// <value>The device location.</value>
    [JsonPropertyName("dloc")]
    public string DeviceLocation { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the device floor identifier, or empty if no integration
    /// </summary>
    /// <value>The device floor identifier.</value>
    /// <remarks>Integration data, like Mojo</remarks>
    [JsonPropertyName("flId")]
    public string DeviceFloorId { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the device floor image identifier, or empty if no integration
    /// </summary>
    /// <value>The device floor image identifier.</value>
    /// <remarks>Integration data, like Mojo</remarks>
    [JsonPropertyName("locImgId")]
    public string DeviceFloorImageId { get; set; } = string.Empty;
}
}
