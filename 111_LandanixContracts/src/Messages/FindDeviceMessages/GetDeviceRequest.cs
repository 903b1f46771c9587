/*
 * Holds the device query body sent to FindDevice, pairing each property with a short JSON key.
 */
using System.Text.Json.Serialization;

namespace Landanix.Contracts.Messages.FindDeviceMessages;

/// <summary>
/// FindDevice/<see cref="GetDeviceRequest"/> request JSON body.
/// </summary>
public record GetDeviceRequest : FindDeviceBaseMessage
{
    /// <summary>
    /// Starts as an empty string, so a request whose device ID was never set sends "" rather than
    /// null.
    /// </summary>
    private string _deviceId = string.Empty;
    private int? _mcId;
    private int _osId;
    private string[] _cIdLst;
    private object _filter;
    private object _selectedFilter;
    private int? _showOffline;

    [JsonPropertyName("dId")]
    public string DeviceId { get => _deviceId; set => _deviceId = value; }

    /// <summary>
    /// Never-ignore writes mcId even when it is null, so the key still appears under a skip-null
    /// option.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.Never)]
    [JsonPropertyName("mcId")]
    public int? McId { get => _mcId; set => _mcId = value; }

    [JsonPropertyName("osId")]
    public int OsId { get => _osId; set => _osId = value; }

    [JsonPropertyName("cIdLst")]
    public string[] ConfigList { get => _cIdLst; set => _cIdLst = value; }

    /// <summary>
    /// Typed as object: on reading, System.Text.Json stores the incoming value as a JsonElement; on
    /// writing, it serializes the runtime type of the assigned value.
    /// </summary>
    [JsonPropertyName("filter")]
    public object Filter { get => _filter; set => _filter = value; }

    [JsonPropertyName("selectedFilter")]
    public object SelectedFilter { get => _selectedFilter; set => _selectedFilter = value; }

    [JsonPropertyName("showOffline")]
    public int? ShowOffline { get => _showOffline; set => _showOffline = value; }
}
