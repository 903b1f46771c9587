using System.Text.Json;
using Microsoft.Extensions.Configuration;

namespace Application.Core.Options.ServerConfigs;

/// <summary>
/// Bound from the "fdCfg" section; the three notification settings arrive as JSON text rather than
/// nested sections.
/// </summary>
public record FindConfig
{
    /// <summary>
    /// Configuration Root key for subsection
    /// </summary>
    public const string NAME = "fdCfg";

    /// <summary>
    /// Greater configuration value between DefaultTimer and Check Home Location.
    /// Also Top bound for timer reset
    /// </summary>
    [ConfigurationKeyName("defaultTimer")]
    public int DefaultTimer { get; set; }

    /// <summary>
    /// Location Sc - The largest Value between:
    /// -> Location TimerReset = (Location Freq + Send Timer Reset)
    /// -> Timer for Home Notifaction and Connectivity Disruptions
    /// </summary>
    [ConfigurationKeyName("locSc")]
    public int LocSc { get; set; }
    
    /// <summary>
    /// <see cref="LocSc"/>, but for low profile
    /// </summary>
    [ConfigurationKeyName("lowLocSc")]
    public int LowLocSc { get; set; }
    
    /// <summary>
    /// Send Timer Reset - how often we should reset timer, in timer goes off (seconds)
    /// </summary>
    [ConfigurationKeyName("sendTimeGap")]
    public int SendTimeGap { get; set; }

    /// <summary>
    /// <see cref="SendTimeGap"/>, but for low profile
    /// </summary>
    [ConfigurationKeyName("lowSendTimeGap")]
    public int LowSendTimeGap { get; set; }

    /// <summary>
    /// Config for Battery FD Notification
    /// </summary>
    [ConfigurationKeyName("battNotif")]
    public string BatteryConfig { get; set; } = "{}";

    /// <summary>
    /// Config for Home FD Notification
    /// </summary>
    [ConfigurationKeyName("homeNotif")]
    public string HomeConfig { get; set; } = "{}";

    /// <summary>
    /// Config for Disconnect FD Notification
    /// </summary>
    [ConfigurationKeyName("discNotif")]
    public string DisconnectConfig { get; set; } = "{}";

    /// <summary>
    /// Shows how often location should be requested during fd session
    /// </summary>
    [ConfigurationKeyName("locFr")]
    public int LocationFrequency { get; set; }
    
    /// <summary>
    /// <see cref="LocationFrequency"/> but for low profile
    /// </summary>
    [ConfigurationKeyName("lowLocFr")]
    public int LowLocationFrequency { get; set; }

    /// <summary>
    /// Deserialized on every read, so callers should cache the result instead of reading the
    /// property repeatedly. Malformed JSON throws JsonException; the literal "null" yields a
    /// default threshold through the null fallback.
    /// </summary>
    public Features.FMD.Models.FdNotificationThreshold BatteryNotification =>
        JsonSerializer.Deserialize<Features.FMD.Models.FdNotificationThreshold>(BatteryConfig) ?? new();

    /// <summary>
    /// Same parsing rules as BatteryNotification: parsed per access, throws on malformed text,
    /// default on "null".
    /// </summary>
    public Features.FMD.Models.FdNotificationThreshold HomeNotification =>
        JsonSerializer.Deserialize<Features.FMD.Models.FdNotificationThreshold>(HomeConfig) ?? new();

    /// <summary>
    /// Same parsing rules as BatteryNotification: parsed per access, throws on malformed text,
    /// default on "null".
    /// </summary>
    public Features.FMD.Models.FdNotificationThreshold DisconnectedNotification =>
        JsonSerializer.Deserialize<Features.FMD.Models.FdNotificationThreshold>(DisconnectConfig) ?? new();
}
