/*
 * Holds the body that starts a FindDevice search: a track mode, a multi-polygon home area and a
 * hunt device count, each mapped to a short JSON key.
 */
using System.Text.Json.Serialization;

namespace Landanix.Contracts.Messages.FindDeviceMessages;

/// <summary>
/// FindDevice/<see cref="FindStartRequest"/> request JSON body.
/// </summary>
internal record FindStartRequest : FindDeviceBaseMessage
{
    private string _trackMode = string.Empty;
    private MultiPolygonGeometry _homeLocation;
    private int _hdCnt;

    [JsonPropertyName("track")]
    public string TrackMode { get => _trackMode; set => _trackMode = value; }

    [JsonPropertyName("homeLoc")]
    public MultiPolygonGeometry HomeLocation { get => _homeLocation; set => _homeLocation = value; }

    /// <summary>
    /// Never-ignore keeps hdCnt in the output even when options skip default values, so a count of
    /// 0 is still sent.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.Never)]
    [JsonPropertyName("hdCnt")]
    public int HuntDeviceCount { get => _hdCnt; set => _hdCnt = value; }
}
