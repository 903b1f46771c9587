namespace Application.Core.Options.ServerConfigs;

using System.Text.Json;
using System.Text.Json.Serialization;

using Microsoft.Extensions.Configuration;

/// <summary>Smart battery configuration.</summary>
/// <remarks>Used to set default profile for a given device.</remarks>
public record SmartBatteryConfig
{
    /// <summary>Configuration filename.</summary>
    public const string NAME = "profSB";

    /// <summary>Deserialized list of smart battery profiles.</summary>
    public SmartBatteryData[] Profiles => JsonSerializer.Deserialize<SmartBatteryData[]>(ProfilesStr) ?? [];

    /// <summary>JSON string from configuration.</summary>
    [ConfigurationKeyName("sbProfiles")]
    [JsonIgnore]
    private string ProfilesStr { get; init; } = "[]";
}

/// <summary>Smart battery config json entry.</summary>
public record SmartBatteryData
{
    /// <summary>Profile name.</summary>
    [JsonPropertyName("profileName")]
    public string ProfileName { get; set; } = string.Empty;
}
