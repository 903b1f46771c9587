#nullable enable

namespace Dratavo.DorriRo.VideoAgent.Contracts.Models.Streaming;

/// <summary>
/// Type of the video frame - H264
/// </summary>
public enum VideoFrameEncoding
{
    /// <summary>
    /// Same values as FrameEncoding, in the same order.
    /// </summary>
    Undefined = 0,
    H264IDR,
    H264NonIDR,
    MJPEG,
    FrameEncoding_Mp4,
    defaultEncoding
}
