/*
 * Outgoing live-view records that System.Text.Json writes back under short names. The two feed
 * records differ only in what they hand the LvFeed base: the saved-session feed fixes the style to
 * all,all,dev and passes true, while the time-slice feed forwards the caller's style and passes
 * false. Each then sets its own Type. TopicOut flattens its TopicId to a plain integer tId.
 */
using System.Text.Json.Serialization;
using Application.Features.LiveView.Contracts.Primitives;
using Application.Services;

namespace Application.Features.LiveView.Contracts.Outgoing;

public record SpeedTestResult
{
    [JsonPropertyName("typ")] public required string Type { get; set; }

    /// <summary>
    /// Null optional fields are omitted, so a result can carry any subset of speed, data and err
    /// beside typ.
    /// </summary>
    [JsonPropertyName("speed")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public long? Speed { get; set; }
    
    [JsonPropertyName("data")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? Data { get; set; }

    [JsonPropertyName("err")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public int? Error { get; set; }
}

/// <summary>
/// Snapshot for the server to feed back to the user
/// </summary>
public record LvSaveSessionFeed : LvFeed
{
    
    [JsonPropertyName("savId")]
    public int SaveId { get; private set; }
    
    public LvSaveSessionFeed(SessionId sId, int saveId, List<TopicOut> data, int windowSize) : base(
        sId, 
        "all,all,dev",
        data, windowSize, 
        true,
        "resp")
    {
        Type = "SaveSessFeed";
        SaveId = saveId;
    }
}

/// <summary>
/// Time slice for feeds so that it's quite timeslice
/// </summary>
public record LvTimeSliceFeed : LvFeed
{
    
    public LvTimeSliceFeed(SessionId sessionId, string style, List<TopicOut> data, int windowSizeMinutes) 
        : base(
            sessionId, 
            style, 
            data, 
            windowSizeMinutes, 
            false, 
            "resp")
    {
        Type = "Feed";
    }
}

public record TopicOut
{
    [JsonIgnore] public TopicId TopicId { get; set; }
    
    /// <summary>
    /// This property is private but still serialized because of JsonInclude; on read, its setter
    /// wraps the integer back into a TopicId.
    /// </summary>
    [JsonPropertyName("tId")]
    [JsonInclude]
    private int Id { get => TopicId.Value; set => TopicId = new TopicId(value); }
    [JsonPropertyName("vLst")] public List<LiveViewResult> Results { get; set; }

    public TopicOut(
        TopicId tTopicId,
        List<LiveViewResult> results)
    {
        TopicId = tTopicId;
        Results = results;
    }
}
