/*
 * Carries speed-test results for one device, starting with an empty id and an empty result list.
 */
using System.Collections.Generic;
using Speedtest.IO;
using System.Text.Json.Serialization;

namespace Application.Features.LiveView.Contracts.Outgoing;

public record LvNetTestFeed : LvMessage
{
    [JsonPropertyName("dId")]
    public string DeviceId { get; set; }
    [JsonPropertyName("spdTst")]
    public List<SpeedTestResult> SpeedTestResults { get; set; }
    
    public LvNetTestFeed()
    {
        DeviceId = string.Empty;
        SpeedTestResults = new List<SpeedTestResult>();
    }
}
