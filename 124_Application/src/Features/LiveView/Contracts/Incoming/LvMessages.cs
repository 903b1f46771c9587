/*
 * Defines the incoming live-view message records that System.Text.Json fills from short property
 * names such as dId, style and tLst. Records with parameterless constructors seed strings and
 * lists as empty, so a field missing from the JSON reads as empty rather than null. LvGetSchema
 * and LvBuildTable carry no fields of their own.
 */
using System.Text.Json.Serialization;
using Application.Services;

namespace Application.Features.LiveView.Contracts.Incoming;

public record LvBuildTable : LvMessage
{
    private const string TAG = "LvBuildTable";
}

public record LvGetSchema : LvMessage;

public record LvGetDeviceDetails : LvMessage
{

    [JsonPropertyName("dId")]
    public string? DeviceId { get; set; }

    [JsonPropertyName("style")] public string? Style { get; set; }

}


public record LvGetFeed : LvMessage
{
    
    [JsonPropertyName("style")]public string Style { get; set; }
    
    [JsonPropertyName("devLst")] public List<DeviceListFeed> DeviceListFeeds { get; set; }
    
    public LvGetFeed()
    {
        Style = string.Empty;
        DeviceListFeeds = [];
    }
}

public record DeviceListFeed
{
    
    [JsonPropertyName("dId")] public string DeviceId { get; set; }

    [JsonPropertyName("tLst")]
    public List<FeedUnit> Feed { get; set; }
    
    
    public DeviceListFeed()
    {
        Feed = [];
    }


    /// <summary>
    /// One entry of tLst, pairing an integer tId with an integer feed value.
    /// </summary>
    public record FeedUnit
    {
        
        [JsonPropertyName("tId")] 
        public int Id { get; set; }
        
        [JsonPropertyName("feed")]
        public int Feed { get; set; }
        
        
    }
}

public record LvGetHover : LvMessage
{

    [JsonPropertyName("vId")] public int ViewId { get; set; }
    [JsonPropertyName("dId")] public string DeviceId { get; set; }
    [JsonPropertyName("iconCfg")] public string IconConfig { get; set; }

    /// <summary>
    /// ViewId stays at zero when vId is absent, since only the strings are seeded here.
    /// </summary>
    public LvGetHover()
    {
        DeviceId = "";
        IconConfig = "";
    }
}
