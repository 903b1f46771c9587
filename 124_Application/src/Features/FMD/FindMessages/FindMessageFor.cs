/*
 * Defines JSON payload records, with JsonPropertyName mapping each property to a short wire key.
 * Message and FindSession are element types nested in the lists of FindHuntGetSessInfo and
 * FindHuntGetSessLst. String and list properties default to empty values rather than null.
 */
using System.Text.Json.Serialization;

namespace Application.Features.FMD.FindMessages;
#region Find Messages
#region FIND Messages : HUNT

/// <summary>
/// TrackMode is required, so every object initializer creating this record must set it.
/// </summary>
public record FindFeedReq : FindMessage
{
    [JsonPropertyName("track")]
    public required string TrackMode      { get; set; }
}

public record FindHuntClearSessionLog : FindMessage
{
    [JsonPropertyName("dId")]
    public required string DeviceId { get; set; }
}

/// <summary>
/// Shares the dId and devLst keys with the response record below, but here the list holds plain
/// strings while the response holds FindDeviceInfo objects.
/// </summary>
public record FindHuntGetNearDevInfo : FindMessage
{
    [JsonPropertyName("dId")]
    public string                DeviceID   { get; set; } = string.Empty;

    [JsonPropertyName("devLst")]
    public List<string>          DeviceList { get; set; } =  [];
}


public record FindHuntGetNearDevInfoResp : FindMessage
{
    [JsonPropertyName("dId")]
    public string                 DeviceID   { get; set; } = string.Empty;
    [JsonPropertyName("devLst")]
    public List<FindDeviceInfo>   DeviceList { get; set; } = [];
}

public record FindHuntGetSessInfo : FindMessage
{
    [JsonPropertyName("dId")]
    public string         DeviceId { get; set; } = string.Empty;
    [JsonPropertyName("hdId")]
    public string         HuntingDeviceId { get; set; } = string.Empty;
    [JsonPropertyName("msgLst")]
    public List<Message>  SessionMessages { get; set; } = [];
}
#endregion


#region FIND Messages : SESSION


public record Message
{
    [JsonPropertyName("typ")]
    public required string Type      { get; set; }
    /// <summary>
    /// This is a long, whereas FindSession.TimeStamp is a double under the same t key, so copying
    /// between them needs a conversion.
    /// </summary>
    [JsonPropertyName("t")]
    public required long   Timestamp { get; set; }
    [JsonPropertyName("msg")]
    public required string Content   { get; set; }
    [JsonPropertyName("source")]
    public          string Source    { get; set; } = string.Empty;
}
#endregion

#region FIND Messages : FUGITIVE
public record FindHuntGetSessLst : FindMessage
{
    [JsonPropertyName("dId")]
    public required string           DeviceId { get; set; }

    [JsonPropertyName("sessLst")]
    public List<FindSession>         Sessions { get; set; } = [];
}

public record FindSession
{
    [JsonPropertyName("sId")]
    public required int              SessionId     { get; set; }
    [JsonPropertyName("missDev")]
    public required FindDeviceInfo   MissingDevice { get; set; }
    [JsonPropertyName("huntDev")]
    public          FindDeviceInfo?  HunterDevice  { get; set; }
    [JsonPropertyName("t")]
    public          double           TimeStamp     { get; set; }
    [JsonPropertyName("locked")]
    public          int    Locked        { get; set; }
}
#endregion
#endregion
