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
    MJPEG,
    FrameEncoding_Mp4,
    FrameEncoding_H264,

    // The RTSP session tags key frames H264 and the other frames HVC.
    H264 = H264IDR,
    HVC = H264NonIDR
}
