namespace Application.Core.Options.ServerConfigs;

using System.Text.Json;
using System.Text.Json.Serialization;

using Microsoft.Extensions.Configuration;

/// <summary>Centralized VPN configuration.</summary>
public record VpnConfig : IEquatable<VpnConfig>
{
    /// <summary>Configuration filename.</summary>
    public const string NAME = "profVPN";

    /// <summary>Serializer options that allow numbers given as strings.</summary>
    private static readonly JsonSerializerOptions Options = new()
    {
        NumberHandling = JsonNumberHandling.AllowReadingFromString,
    };

    /// <summary>Deserialized list of VPN profiles.</summary>
    public VpnConfigData[] VpnConfigData => JsonSerializer.Deserialize<VpnConfigData[]>(VpnConfigList, Options) ?? [];

    /// <summary>JSON string from configuration.</summary>
    [ConfigurationKeyName("vpn")]
    public string VpnConfigList { get; set; } = "[]";
}

/// <summary>Data model for VPN profile in JSON.</summary>
public record VpnConfigData
{
    /// <summary>Gets or sets the profile name.</summary>
    [JsonPropertyName("name")]
    public string Name { get; set; } = string.Empty;

    /// <summary>Gets or sets the list of device IDs.</summary>
    [JsonPropertyName("dLst")]
    public string[] DeviceIds { get; set; } = [];

    /// <summary>Gets or sets the per session backlog size.</summary>
    [JsonPropertyName("blPSes")]
    public int VpnBacklogPerSession { get; set; }

    /// <summary>Gets or sets the max total backlog size.</summary>
    [JsonPropertyName("blSize")]
    public int VpnBacklogSize { get; set; }
}
