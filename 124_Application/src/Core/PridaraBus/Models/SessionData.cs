/*
 * Holds session settings that are serialized to JSON. It is either empty or built from a config,
 * with an expiry timestamp derived from the config's timeout.
 */
namespace Application.Core.PridaraBus.Models;

using System.Text.Json.Serialization;
using Options.ServerConfigs;

public record SessionData
{
    public SessionData()
    {
    }

    public SessionData(FdConfig config)
    {
        // Expiry is the current Unix time in milliseconds plus TimeOut minutes, truncated to long.
        // For example, a TimeOut of 30 adds 1,800,000 ms to now.
        ExpireTime = (long)(
            DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() + TimeSpan.FromMinutes(config.TimeOut).TotalMilliseconds
        );

        IsFdEnabled = config.IsFindHuntEnabled;

        IsAccountHuntEnabled = config.IsAccountHuntEnabled;

        ConfigId = config.ConfigId;
    }

    [JsonPropertyName("expireTime")]
    public long ExpireTime { get; set; }

    [JsonPropertyName("fdAllow")]
    public bool IsFdEnabled { get; set; }

    [JsonPropertyName("accHunt")]
    public bool IsAccountHuntEnabled { get; set; }

    [JsonPropertyName("configId")]
    public string ConfigId { get; set; } = string.Empty;

    /// <summary>
    /// Neither constructor sets Group, so it keeps whatever value the serializer or the caller
    /// assigns.
    /// </summary>
    [JsonPropertyName("group")]
    public List<Application.Features.FMD.FindMessages.Filter> Group { get; set; }
}
