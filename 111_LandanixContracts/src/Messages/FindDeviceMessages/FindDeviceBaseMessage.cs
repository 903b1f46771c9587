using System.Text.Json;
using System.Text.Json.Serialization;

namespace Landanix.Contracts.Messages.FindDeviceMessages;

/// <summary>
/// Header shared by every find-device message; <see cref="FromJson"/> picks the concrete record by
/// the "typ" and "mode" values.
/// </summary>
public abstract record FindDeviceBaseMessage
{
    /// <summary>
    /// Default values are left out of the JSON, except where a property says otherwise.
    /// </summary>
    private static readonly JsonSerializerOptions SerializerOptions = new JsonSerializerOptions
    {
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingDefault,
        Converters = { new MessageJsonConverter() }
    };

    /// <summary>
    /// Message type, one of the <see cref="FindDeviceType"/> or <see cref="TrkType"/> names.
    /// </summary>
    [JsonPropertyName("typ")]
    public string Type { get; set; }

    /// <summary>
    /// One of the <see cref="Mode"/> names.
    /// </summary>
    [JsonPropertyName("mode")]
    public string Mode { get; set; }

    [JsonPropertyName("status")]
    public string Status { get; set; }

    [JsonPropertyName("sId")]
    public int SessionId { get; set; }

    [JsonPropertyName("state")]
    public string State { get; set; }

    public static FindDeviceBaseMessage FromJson(string json) => JsonSerializer.Deserialize<FindDeviceBaseMessage>(json, SerializerOptions);

    public string ToJson() => JsonSerializer.Serialize(this, GetType(), SerializerOptions);
}

public enum Mode
{
    req,
    resp,
    notify
}

/// <summary>
/// Types of the track messages.
/// </summary>
public enum TrkType
{
    TrkStart,
    DeviceAction
}

/// <summary>
/// Types of the find and hunt messages.
/// </summary>
public enum FindDeviceType
{
    FindStart,
    FindFeed,
    FindHuntStart,
    FindHuntBegin,
    FindHuntInfo,
    FindHuntFound,
    FindHuntStop,
    FindHuntGetDevInfo,
    FindHuntGetNearDev,
    FindHuntGetNearDevInfo,
    FindHuntSessKeepAlive,
    FindHuntLockSess,
    FindHuntUnlockSess,
    FindHuntGetSessLst,
    FindHuntGetSessInfo,
    FindHuntClearSessLog,
    GetMcInstance,
    GetCustomAttributes,
    GetDevicesByFilter,
    DeviceSearch,
    DeviceHuntStatus,
    MarkDeviceLostStatus,
    SnoozeDevice,
    UnsnoozeDevice,
    GetFloor
}
