/*
 * Defines the JSON shapes for config sync over the mux. A payload names the device, the config ids
 * and a list of diffs. Each diff carries a config id, a type, an add or rm operation and a raw
 * JSON array of objects.
 */
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace Application.Core.Comm.Contracts.DeviceMux;

public sealed record ConfigSyncMessagePayload
{
    [JsonPropertyName("dId")]
    public string DeviceId { get; init; } = "";

    [JsonPropertyName("cIds")]
    public List<string> ConfigIds { get; init; } = [];

    [JsonPropertyName("cDiff")]
    public ConfigDiff[] ConfigDiffs { get; init; } = [];

    [JsonPropertyName("bId")]
    public int[] BId { get; set; } = [];

    [JsonPropertyName("isNotify")]
    public bool IsNotify { get; set; }
}

public sealed record ConfigDiff
{
    public const string OPERATION_ADD = "add";
    public const string OPERATION_REM = "rm";

    [JsonPropertyName("cId")]
    public Guid Id { get; set; }

    [JsonPropertyName("type")]
    public string Type { get; set; } = "";

    [JsonPropertyName("op")]
    public string Operation { get; set; } = "";

    [JsonPropertyName("obj")]
    public JsonArray Payload { get; set; } = new();
}
