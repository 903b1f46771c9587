using Microsoft.Extensions.Configuration;
using System.Text.Json;

namespace Application.Core.Options.ServerConfigs;

public record SharedTopicConfig
{
    [ConfigurationKeyName("profiles")]
    [System.Text.Json.Serialization.JsonIgnore]
    private string ProfilesStr { get; init; } = "[]";

    public const string NAME = "shrTopic";
    /// <summary>
    /// Parsed again on every read, and invalid JSON throws. ProfilesStr is private, so the
    /// configuration binder may never fill it and this can stay an empty array.
    /// </summary>
    public SharedTopicProfile[] Profiles => JsonSerializer.Deserialize<SharedTopicProfile[]>(ProfilesStr) ?? [];
}

/// <summary>
/// Represents the profile in the incoming json
/// </summary>
public record SharedTopicProfile
{
    [System.Text.Json.Serialization.JsonPropertyName("name")]
    public string? Name { get; set; }

    /// <summary>
    /// Defaults to an empty array so a profile without "tLst" can be iterated without a null check.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("tLst")]
    public SharedTopic[] Topics { get; set; } = [];
}

/// <summary>
/// Represents the topic in the incoming json
/// </summary>
public record SharedTopic
{
    [System.Text.Json.Serialization.JsonPropertyName("tId")]
    public int TopicId { get; init; }

    [System.Text.Json.Serialization.JsonPropertyName("typ")]
    public string? Type { get; init; }

    [System.Text.Json.Serialization.JsonPropertyName("path")]
    public string? Path { get; init; }

    [System.Text.Json.Serialization.JsonPropertyName("key")]
    // Allow "LocationStatus" topic to hold the GPS/NetworkLocation flag value
    public string? Key { get; init; }

    [System.Text.Json.Serialization.JsonPropertyName("pid")]
    public string? ProgramId { get; init; }

    [System.Text.Json.Serialization.JsonPropertyName("sc")]
    public int Sc { get; init; }

    [System.Text.Json.Serialization.JsonPropertyName("fr")]
    public int Fr { get; init; }

    [System.Text.Json.Serialization.JsonPropertyName("sig")]
    public string? Signature { get; init; } // md5sum of the dll if type is ldp

    [System.Text.Json.Serialization.JsonPropertyName("dTyp")]
    public int DataType { get; init; }
}
