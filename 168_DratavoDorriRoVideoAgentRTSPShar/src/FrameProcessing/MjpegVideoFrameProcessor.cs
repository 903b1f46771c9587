/*
 * Wraps each received MJPEG frame, unchanged, in a stream frame message tagged with the MJPEG
 * encoding.
 */
using System.Collections.Generic;
using System.Linq;
using Dratavo.DorriRo.VideoAgent.Contracts.Models.Streaming;
using SharpRTSPClient.Events;

namespace Dratavo.DorriRo.VideoAgent.RTSP.SharpRtsp.FrameProcessing;

/// <summary>
/// A Mjpeg media frame processor implementation. 
/// </summary>
internal sealed class MjpegVideoFrameProcessor : IVideoFrameProcessor
{
    /// <inheritdoc/>
    public IEnumerable<StreamFrameMessage> ProcessVideoFrames(SimpleDataEventArgs simpleDataEventArgs)
    {
        var frames = simpleDataEventArgs.Data;
        // The selection is lazy, so messages are built only when the caller enumerates the result.
        return frames.Select(frame => new StreamFrameMessage
        {
            Encoding = FrameEncoding.MJPEG,
            Data = frame
        });
    }
}
