using System.Text.Json;
using System.Text.Json.Serialization;
using Application.Features.LiveView.Contracts.Incoming;
using Microsoft.Extensions.Configuration;

namespace Application.Core.Options.ServerConfigs;

/// <summary>
///     Live view configuration options for the application.
/// </summary>
public record LiveViewConfig
{
    /// <summary>
    ///     The system configuration section name.
    /// </summary>
    public const string SYS = "sysLVCfg";

    /// <summary>
    ///     The user configuration section name.
    /// </summary>
    public const string USR = "usrLVCfg";

    /// <summary>
    ///     The default passive collection frequency (in seconds)
    /// </summary>
    public const int DEF_PASSIVE_COLL_FREQ_SECS = 900;

    /// <summary>
    /// Lets numbers that arrive as JSON strings, such as "60", bind to the int fields of the
    /// deserialized models.
    /// </summary>
    private static readonly JsonSerializerOptions Options = new()
    {
        NumberHandling = JsonNumberHandling.AllowReadingFromString
    };

    /// <summary>
    ///     Gets live view attributes from the internally serialized raw string.
    /// </summary>
    public LiveViewAttrs? Attributes => JsonSerializer.Deserialize<LiveViewAttrs>(RawAttributesStr, Options);

    /// <summary>
    ///     Gets user live view configs from the internally serialized raw string.
    /// </summary>
    public LiveViewConfigModel[] UserConfigs =>
        JsonSerializer.Deserialize<LiveViewConfigModel[]>(RawUserConfigStr, Options) ?? [];

    /// <summary>
    ///     Gets system live view config from the internally serialized raw string.
    /// </summary>
    public LiveViewConfigModel? SystemConfig =>
        JsonSerializer.Deserialize<LiveViewConfigModel>(RawSystemConfigStr, Options);

    /// <summary>
    ///     Gets the composite live view config from all user configs and the system config overrides/aggregates. If multiple
    ///     topics are found with the same identifier, the lowest frequency and significant change settings are used.
    /// </summary>
    public LiveViewConfigModel Composite =>
        SystemConfig! with
        {
            // System topics come first in the concatenation, so for a topic id the aggregate
            // starts from the system entry and keeps its other fields, and only Frequency and
            // SignificantChange drop to the minimum across all entries. Example: system frequency
            // 60 and a user frequency 30 give 30.
            Topics = SystemConfig!.Topics
                .Concat(UserConfigs.SelectMany(x => x.Topics))
                .GroupBy(x => x.TopicId)
                .Select(x => x.Aggregate((a, b) => a with
                {
                    Frequency = Math.Min(a.Frequency, b.Frequency),
                    SignificantChange = Math.Min(a.SignificantChange, b.SignificantChange)
                }))
                .ToList()
        };

    /// <summary>
    ///     Gets the largest window size defined in the user configs, otherwise the window size defined in the system config
    ///     or the default window size.
    /// </summary>
    public int WindowSize
    {
        get
        {
            // Only user configs that set a WindowSize count here; a zero means it was not set.
            int[] windows = [..UserConfigs.Select(x => x.WindowSize).Where(x => x != default)];

            // When no user config sets a window, a nonzero system window is used and otherwise 480.
            if (windows.Length == 0)
            {
                // SystemConfig deserializes again on each access. The default "{}" yields a model
                // with WindowSize 0, which leads to the fallback.
                return SystemConfig!.WindowSize != default ? SystemConfig.WindowSize : 480;
            }

            // The largest user window wins. For example, windows 120 and 480 give 480.
            return windows.Max();
        }
    }

    /// <summary>
    /// These keys hold JSON text, and each getter above parses it again on every call, so every
    /// read returns a fresh object.
    /// </summary>
    [ConfigurationKeyName("user")]
    private string RawUserConfigStr { get; init; } = "[]";

    [ConfigurationKeyName("system")]
    private string RawSystemConfigStr { get; init; } = "{}";

    [ConfigurationKeyName("attr")]
    private string RawAttributesStr { get; init; } = "{}";
}

/// <summary>
///     Represents the configuration model for live view.
/// </summary>
public record LiveViewConfigModel
{
    /// <summary>
    ///     Gets the window size in minutes.
    /// </summary>
    [JsonPropertyName("wind")]
    public int WindowSize { get; set; }

    /// <summary>
    ///     Gets the list of topics to collect.
    /// </summary>
    [JsonPropertyName("tLst")]
    public List<TopicIn> Topics { get; set; } = [];

    /// <summary>
    ///     Gets the greatest common divisor of all topic frequencies, or the default frequency when there are no topics.
    /// </summary>
    public int MinimumFrequency
    {
        get
        {
            int[] frequencies = [..Topics.Select(x => x.Frequency)];

            static int Gcd(int x, int y)
            {
                // Euclid's algorithm. If one input is 0 it returns the other, so a zero frequency
                // does not stop the reduction.
                while (y != 0)
                {
                    int temp = y;
                    y = x % y;
                    x = temp;
                }

                return x;
            }

            // With topics of 60, 90 and 300 seconds the result is 30. That is the largest tick
            // that lands on every topic's period.
            return frequencies.Length switch
            {
                0 => LiveViewConfig.DEF_PASSIVE_COLL_FREQ_SECS,
                1 => frequencies[0],
                _ => frequencies.Aggregate(frequencies[0], Gcd)
            };
        }
    }
}

/// <summary>
///     Represents the configuration model for live view attributes
/// </summary>
public record LiveViewAttrs
{
    /// <summary>
    ///     Gets the standard topic window in minutes.
    /// </summary>
    [JsonPropertyName("standardTopicWindow")]
    public int StandardTopicWindowMinutes { get; set; }

    /// <summary>
    ///     Gets the monitor period in minutes.
    /// </summary>
    [JsonPropertyName("monitorsPeriod")]
    public int MonitorPeriodMinutes { get; set; }

    /// <summary>
    ///     Gets the monitor significant change.
    /// </summary>
    [JsonPropertyName("monitorSignificantChange")]
    public int MonitorSignificantChange { get; set; }

    /// <summary>
    ///     Gets the device drop window in hours.
    /// </summary>
    [JsonPropertyName("deviceDropWindowLVHours")]
    public int DeviceDropWindowHours { get; set; }

    /// <summary>
    ///     Gets the device drop threshold (minimum drop).
    /// </summary>
    [JsonPropertyName("deviceDropThreshold")]
    public int DeviceDrop { get; set; }

    /// <summary>
    ///     Gets the battery drop threshold.
    /// </summary>
    [JsonPropertyName("batteryDropThreshold")]
    public int BatteryDrop { get; set; }

    /// <summary>
    ///     Gets the save session window in minutes.
    /// </summary>
    [JsonPropertyName("saveSessionWindow")]
    public int SaveSessionWindow { get; set; }

    /// <summary>
    ///     Gets the location timeout in minutes.
    /// </summary>
    [JsonPropertyName("locationTimeout")]
    public int LocationTimeout { get; set; }
}
