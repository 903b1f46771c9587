/*
 * Builds the outgoing live-view feed message. The constructor fills the header fields and wraps
 * the given topics in a single device list. The device id, and the device name when requested,
 * come from the configuration query, which is sent through the service locator during
 * construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;
using Application.Core.MobiControl;
using Application.Features.LiveView.Contracts.Primitives;

namespace Application.Features.LiveView.Contracts.Outgoing;

public record LvFeed : LvMessage
{
    // style
    public const string STYLE_0_DISP_DEV = "0,disp,dev";
    public const string STYLE_0_SDISP_DEV = "0,sdisp,dev";
    public const string STYLE_0_ALL_DEV = "0,all,dev";
    public const string STYLE_ALL_ALL_DEV = "all,all,dev";
    // mode
    public const string MODE_RESP = "resp";
    public const string MODE_NOTIFY = "notify";
    private const string STATE_LIVE = "live";

    [JsonPropertyName("devLst")]
    public IEnumerable<DeviceList> DeviceLists { get; private set; } = [];

    public record DeviceList
    {
        [JsonPropertyName("dName")]
        public string DeviceName { get; init; }
        [JsonPropertyName("dId")]
        public string DeviceId { get; init; }
        [JsonPropertyName("wSiz")]
        public int WindowSize { get; init; }
        [JsonPropertyName("tLst")]
        public List<TopicOut> Data { get; init; } = [];
    }
    
    [JsonPropertyName("style")]
    public string Style { get; private set; }

    public LvFeed(SessionId sessionId, string style, IEnumerable<TopicOut> data, int windowSizeMinutes,
        bool addDeviceName = false, string mode = MODE_RESP)
    {
        Type = "Feed";
        Mode = mode;
        Status = "ok";
        SessionId = sessionId;
        State = "live";
        Style = style;

        // Blocks on the async query until it completes, so constructing a feed waits for the
        // configuration lookup.
        var mcConfig = ServiceLocator.Sender.Send(new GetMobiControlConfigQuery()).GetAwaiter().GetResult();
        // Always exactly one entry. The device name is empty unless addDeviceName is true, and the
        // topics are copied into a new list.
        DeviceLists = [new DeviceList
        {
            DeviceId = mcConfig.DeviceId, 
            DeviceName = addDeviceName ? mcConfig.DeviceName : "", 
            WindowSize = windowSizeMinutes, 
            Data = data.ToList() 
        }];
    }
}
