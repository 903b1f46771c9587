/*
 * Immutable alert settings record mapped to JSON, where each JsonPropertyName fixes the wire key
 * so a C# name can differ from it, as with onEnterTrigger and TriggerOnEnter.
 */
using System.Text.Json.Serialization;

namespace Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Lib.Models;

public record AlertConfig
{
    /// <summary>
    /// This is the only nullable setting, so a missing or null battLvl key stays null instead of
    /// becoming zero.
    /// </summary>
    [JsonPropertyName("battLvl")]
    public int? BattLvl { get; init; } = null;

    [JsonPropertyName("checkIn")]
    public int CheckIn { get; init; }

    [JsonPropertyName("outOfHome")]
    public bool OutOfHome { get; init; }

    [JsonPropertyName("emailDelivery")]
    public int EmailDelivery { get; init; }

    [JsonPropertyName("onEnterTrigger")]
    public bool TriggerOnEnter { get; init; }

    [JsonPropertyName("onExitTrigger")]
    public bool TriggerOnExit { get; init; }

    [JsonPropertyName("notify")]
    public bool Notify { get; init; }
}
