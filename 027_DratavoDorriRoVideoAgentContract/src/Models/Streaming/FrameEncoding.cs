#nullable enable

namespace Dratavo.DorriRo.VideoAgent.Contracts.Models.Streaming;

/// <summary>
/// Frame encoding format
/// </summary>
public enum FrameEncoding
{
    /// <summary>
    /// Listed values match VideoFrameEncoding; changes to one should be made to the other.
    /// </summary>
    Undefined = 0,
    H264IDR,
    H264NonIDR,
    MJPEG
}
