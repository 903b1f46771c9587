namespace Application.Core.Options.ServerConfigs;

using System.Text.Json;
using System.Text.Json.Serialization;

using Microsoft.Extensions.Configuration;

/// <summary>Watch list profile configuration.</summary>
/// <remarks>Profiles to use when creating a new watch list.</remarks>
public record WatchlistConfig : IEquatable<WatchlistConfig>
{
    /// <summary>Configuration key name.</summary>
    public const string NAME = "profWL";

    /// <summary>Deserialized list of watch list profiles.</summary>
    public WatchListProfile[] Profiles => JsonSerializer.Deserialize<WatchListProfile[]>(ProfilesStr) ?? [];

    /// <summary>JSON string from configuration.</summary>
    [ConfigurationKeyName("profiles")]
    [JsonIgnore]
    public string ProfilesStr { get; init; } = "[]";
}
