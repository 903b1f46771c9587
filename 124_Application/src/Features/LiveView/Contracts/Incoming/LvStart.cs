/*
 * Defines the incoming start message describing a view: id, name, type, a network-tracking flag
 * and its topic list, stamped with a creation time.
 */
using System.Text.Json.Serialization;

namespace Application.Features.LiveView.Contracts.Incoming;

public record LvStart : LvMessage
{
    /// <summary>
    /// Set once in the constructor from the local clock with offset, so it records when this object
    /// was built.
    /// </summary>
    public readonly DateTimeOffset StartTime;
    
    [JsonPropertyName("vId")] 
    public int ViewId { get; set; }
    
    [JsonPropertyName("vName")] 
    public string ViewName { get; set; }

    [JsonPropertyName("vTyp")]
    public int ViewType { get; set; }
    
    [JsonPropertyName("netStart")]
    public bool IsNetTrackEnable { get; set; }
    
    [JsonPropertyName("tLst")]
    public List<TopicIn> Topics { get; set; }

    /// <summary>
    /// True only for the exact name "LV API Call"; with the "Not available" default, a message
    /// lacking vName is never an API call.
    /// </summary>
    public bool IsApiCall => ViewName == "LV API Call";

    public LvStart()
    {
        StartTime = DateTimeOffset.Now;
        ViewName = "Not available";
        Topics = [];
    }
}
