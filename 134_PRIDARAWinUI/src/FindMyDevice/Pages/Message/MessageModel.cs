using System;
using System.Text.Json.Serialization;
using PRIDARA.WinUI.FindMyDevice.Constants;

namespace PRIDARA.WinUI.FindMyDevice.Pages.Message;

public record MessageModel
{
    [JsonPropertyName("t")]
    public long Timestamp { get; set; }

    [JsonPropertyName("typ")]
    public string Type { get; set; } = string.Empty;

    [JsonPropertyName("msg")]
    public string Content { get; set; } = string.Empty;

    [JsonPropertyName("source")]
    public string Source { get; set; } = string.Empty;

    // Nice time date
    public string TimeDisplay
    {
        get
        {
            // Timestamp holds Unix seconds, shown in local time, e.g. 0 shows as 01 Jan 1970 in
            // UTC+0.
            var dt = DateTimeOffset
                .FromUnixTimeSeconds(Timestamp)
                .ToLocalTime();

            return dt.ToString("dd MMM yyyy hh:mm tt");
        }
    }

    string DisplayType => FindMsgType.GetDisplayName(Type);
    /// <summary>
    /// Only an exact "PRIDARA" source counts as sent, matching what SendMessage sets; any other
    /// source shows as received.
    /// </summary>
    string SourceType => Source == "PRIDARA" ? "Sent" : "Rcvd";
    public string TypeDisplay => SourceType + " " + DisplayType + " -  ";
}
