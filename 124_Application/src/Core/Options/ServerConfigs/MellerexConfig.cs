using System.ComponentModel.DataAnnotations;
using System.Text.Json;
using Microsoft.Extensions.Configuration;

namespace Application.Core.Options.ServerConfigs;

///     Example:
///         "Mellerex":{
///             "IsEnabled":1,
///             "IsSrEnabled":0,
///             "SupportChannel":"Feedback (#feedback)",
///             "SrSupportChannel":"Feature Request (#feedback)",
///             "Attachments":"true"
///         }
public record MellerexConfig
{
    /// <summary>
    /// Key used to find this section, in lowercase, while the bound keys below use "Mellerex." with a
    /// capital letter.
    /// </summary>
    public const string NAME = "mellerex";

    /// <summary>
    /// Sent as a number, 1 or 0 in the example, not a boolean.
    /// </summary>
    [ConfigurationKeyName("Mellerex.IsEnabled")]
    public int IsEnabled { get; set; }

    [ConfigurationKeyName("Mellerex.IsSrEnabled")]
    public int IsSrEnabled { get; set; }

    [ConfigurationKeyName("Mellerex.SupportChannel")]
    public string? SupportChannel {get; set;}

    [ConfigurationKeyName("Mellerex.SrSupportChannel")]
    public string? SrSupportChannel { get; set; }

    /// <summary>
    /// Kept as text because the server sends "true" in quotes.
    /// </summary>
    [ConfigurationKeyName("Mellerex.Attachments")]
    public string? Attachments { get; set; }
}

public record MellerexQueueConfig()
{
    public const string NAME = "profSQ";
    /// <summary>
    /// Parsed again on every read, so callers should read it once. Invalid JSON throws
    /// JsonException, and a JSON "null" gives an empty array.
    /// </summary>
    public MellerexQueueConfigData[] MellerexQueueConfigData => JsonSerializer.Deserialize<MellerexQueueConfigData[]>(MellerexQueueConfigList) ?? [];

    /// <summary>
    /// Holds the raw JSON array text from configuration; the "[]" default keeps the parse valid
    /// when the key is absent.
    /// </summary>
    [ConfigurationKeyName("mellerexQueue")]
    public string MellerexQueueConfigList { get; set; } = "[]";
}

public record MellerexQueueConfigData
{
    /// <summary>
    /// The JSON "id" value is a single int, despite the plural property name.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("id")]
    public int DeviceIds { get; set; }

    [System.Text.Json.Serialization.JsonPropertyName("name")]
    public string? Name { get; set; } = "";

    [System.Text.Json.Serialization.JsonPropertyName("channel")]
    public int Channel { get; set; }
}
