/*
 * Reads agent profiles from a configuration section that stores them as one JSON array string, and
 * parses that string into typed per-agent settings.
 */
using Microsoft.Extensions.Configuration;
using System.Text.Json.Serialization;

namespace Application.Core.Options.ServerConfigs;

public class AgentLoginConfig
{
    public const string NAME = "profAP";

    [ConfigurationKeyName("profiles")]
    [JsonIgnore]
    public string ProfilesStr { get; init; } = "[]";

    /// <summary>
    /// Parses again on every read, so each access returns fresh objects; a missing key keeps the
    /// "[]" default and yields an empty array, a JSON null also gives empty, and malformed text
    /// throws JsonException.
    /// </summary>
    public AgentConfig[] LoginProfile => System.Text.Json.JsonSerializer.Deserialize<AgentConfig[]>(ProfilesStr) ?? [];
}

public record AgentConfig
{
    [JsonPropertyName("fdConf")]
    public FdConfig FdConfig { get; set; } = new();
}

public record FdConfig
{
    [JsonPropertyName("Ccp")]
    public PasswordConfig Password { get; set; } = new();
    
    [JsonPropertyName("AccHunt")]
    public bool IsAccountHuntEnabled { get; set; }
    
    [JsonPropertyName("FdAllow")]
    public bool IsFindHuntEnabled { get; set; }
    
    [JsonPropertyName("TmOut")]
    public int TimeOut { get; set; } = 3;

    [JsonPropertyName("ConfigId")]
    public string ConfigId { get; set; } = string.Empty;
}
