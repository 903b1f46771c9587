/*
 * Defines the JSON messages that sync device configuration and battery state, plus watch-list
 * messages. A ConfigSyncMessage names a device, a list of config ids and a list of add or remove
 * entries, along with a battery-status map. ApplyChanges fills in the entries and a copy of the
 * statuses, and HasBatteryStatusChanged compares a fresh status map against the stored one.
 * Serialize and Deserialize share one options instance that drops default values. WatchListMessage
 * nests watch lists of topic entries and has its own JSON helpers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using Ida.Server.Services;

namespace Landanix.Contracts;
public class ConfigChangeEntry
{
    /// <summary>
    /// JsonInclude lets the deserializer set these private setters, so entries round-trip while
    /// code builds them only through Add and Remove.
    /// </summary>
    [JsonInclude, JsonPropertyName("cId")]
    public Guid ConfigId { get; private set; }

    [JsonInclude, JsonPropertyName("type")]
    public string ConfigType { get; private set; }

    [JsonInclude, JsonPropertyName("op")]
    public string Action { get; private set; }
    /// <summary>
    /// Written using the payload's runtime type; when read back it becomes a raw JSON element, not
    /// the original object.
    /// </summary>
    [JsonInclude, JsonPropertyName("obj")]
    public object Payload { get; private set; }

    /// <summary>
    /// A removal carries only the id and op rm; ConfigType and Payload stay null and are omitted
    /// when written with the sync options.
    /// </summary>
    public static ConfigChangeEntry Remove(Guid configId) => new ConfigChangeEntry { ConfigId = configId, Action = "rm" };
    public static ConfigChangeEntry Add(Guid configId, string configType, object payload) => new ConfigChangeEntry { ConfigId = configId, Action = "add", ConfigType = configType, Payload = payload };
}

public class ConfigSyncMessage
{
    [JsonIgnore]
    static JsonSerializerOptions options = new JsonSerializerOptions { PropertyNamingPolicy = JsonNamingPolicy.CamelCase, DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingDefault };
    [JsonInclude, JsonPropertyName("dId")]
    public string DeviceId { get; private set; }

    [JsonInclude, JsonPropertyName("cIds")]
    public IReadOnlyList<Guid> ConfigIds { get; private set; } = new List<Guid>();

    [JsonInclude, JsonPropertyName("cDiff")]
    public List<ConfigChangeEntry> ConfigChanges { get; private set; } = new List<ConfigChangeEntry>();

    [JsonInclude, JsonPropertyName("bId")]
    public IReadOnlyList<string> BatteryIds { get; private set; }
    [JsonInclude, JsonPropertyName("bState")]
    public Dictionary<string, BatteryDecommissionStatus> BatteryStatus { get; private set; }

    /// <summary>
    /// Used by the deserializer: ConfigIds and ConfigChanges start empty from their initializers,
    /// BatteryStatus starts empty, and BatteryIds stays null unless the JSON supplies bId.
    /// </summary>
    public ConfigSyncMessage()
    {
        BatteryStatus = new();
    }

    /// <summary>
    /// Starts with an empty battery map, so HasBatteryStatusChanged can run before ApplyChanges.
    /// </summary>
    public ConfigSyncMessage(string deviceId, IReadOnlyList<Guid> configIds, string batteryId = null)
    {
        DeviceId = deviceId;
        ConfigIds = configIds;
        ConfigChanges = new();
        BatteryStatus = new();
        // A null batteryId gives an empty list rather than a list holding null.
        BatteryIds = batteryId == null ? new List<string>() : new List<string> { batteryId };
    }

    /// <summary>
    /// Counts are compared first; with equal counts, every incoming key must exist here with an
    /// equal value, and together these mean the two maps match exactly. Example: stored {A: x}
    /// against incoming {B: x} has equal counts, but B is missing, so it returns true.
    /// </summary>
    public bool HasBatteryStatusChanged(IReadOnlyDictionary<string, BatteryDecommissionStatus> batteryStatuses)
    {
        if(batteryStatuses.Count != BatteryStatus.Count)
            return true;

        foreach (var battery in batteryStatuses)
        {
            if (!BatteryStatus.TryGetValue(battery.Key, out var status) || battery.Value != status)
                return true;
        }
        return false;
    }
    
    public void ApplyChanges(List<ConfigChangeEntry> changes, IReadOnlyDictionary<string, BatteryDecommissionStatus> batteryStatuses = null)
    {
        // The caller's list is kept by reference, whereas the statuses are copied into a new
        // dictionary, so later edits to the source map do not change what HasBatteryStatusChanged
        // compares against; null statuses reset the map to empty.
        ConfigChanges = changes;
        BatteryStatus = batteryStatuses?.ToDictionary(t => t.Key, t => t.Value) ?? new();
    }

    /// <summary>
    /// Default values are dropped, so a null BatteryIds or an empty Guid is omitted, while empty
    /// lists are still written.
    /// </summary>
    public string Serialize() => JsonSerializer.Serialize(this, options);
    public static ConfigSyncMessage Deserialize(string payload) => JsonSerializer.Deserialize<ConfigSyncMessage>(payload, options);
}



public class WatchListMessage
{
    [JsonPropertyName("dId")]
    public string DeviceId { get; set; }

    [JsonPropertyName("wLst")]
    public IReadOnlyList<WatchList> WList { get; set; }

    /// <summary>
    /// The wire name is capital-T Time, not the camelCase form, and reads are case-sensitive.
    /// </summary>
    [JsonPropertyName("Time")]
    public long Time { get; set; }


    public static WatchListMessage FromJson(string json) => JsonSerializer.Deserialize<WatchListMessage>(json, SerializerOptions);

    [JsonIgnore]
    protected static JsonSerializerOptions SerializerOptions { get; } = new JsonSerializerOptions
    {
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingDefault,
        IncludeFields = true,
    };

    public string ToJson() => JsonSerializer.Serialize(this, SerializerOptions);
}

public class WatchList
{
    [JsonPropertyName("wId")]
    public int WatchListId { get; set; }

    [JsonPropertyName("tLst")]
    public IReadOnlyList<TopicList> TopicList { get; set; }
}

/// <summary>
/// One topic entry of a watch list, keyed by tId with an entry flag.
/// </summary>
public class TopicList
{
    [JsonPropertyName("tId")]
    public int TopicId { get; set; }

    [JsonPropertyName("entry")]
    public bool Entry { get; set; }
}
