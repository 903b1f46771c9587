/*
 * Turns each H264 frame from an RTSP data event into a stream frame message by writing it into one
 * MP4 muxer track and flushing the muxer into a byte array. A frame detected as an IDR frame is
 * written after the SPS and PPS NAL units built once in the constructor, so that message carries
 * the parameter sets with it. Any other frame is written alone. The muxer and track are created
 * once per processor and shared by every call, so frames pass through them in the order they are
 * processed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Dratavo.DorriRo.VideoAgent.Contracts.Models.Streaming;
using Dratavo.DorriRo.VideoAgent.RTSP.Implementation.MP4;
using SharpRTSPClient;
using SharpRTSPClient.Events;
using SharpRTSPClient.Payloads;

namespace Dratavo.DorriRo.VideoAgent.RTSP.SharpRtsp.FrameProcessing;

/// <summary>
/// A H264 media frame processor implementation. Where possible it muxes IDR frames within
/// SPS/PPS NALU combo typically to provide the client with a resilient steam.
/// </summary>
internal sealed class H264VideoFrameProcessor: IVideoFrameProcessor
{
    /// <summary>
    /// Four-byte Annex B start code put in front of the SPS and PPS payloads, matching the
    /// start-code form that IsIdr expects on incoming frames.
    /// </summary>
    private readonly static byte[] NalStartCode = [0, 0, 0, 1];

    private readonly Mp4Muxer _mp4Muxer;
    private readonly Mp4Track _mp4Track;
    /// <summary>
    /// Both parameter-set arrays stay empty when no configuration data is given, so an IDR frame is
    /// then written after two empty segments.
    /// </summary>
    private readonly byte[] _spsNal = [];
    private readonly byte[] _ppsNal = [];

    /// <summary>
    /// Create new <see cref="H264VideoFrameProcessor"/> instance.
    /// </summary>
    /// <param name="configurationData">The H264 media format related configuration data</param>
    public H264VideoFrameProcessor(H264StreamConfigurationData configurationData)
    {
       if (configurationData is not null)
        {
            _spsNal = CreateNalu(configurationData.Sps);
            _ppsNal = CreateNalu(configurationData.Pps);
        }

        _mp4Muxer = new Mp4Muxer();
        _mp4Track = _mp4Muxer.AddVideoTrack(30);
    }

    /// <summary>
    /// Copies the start code and then the payload into one new array, so a 10-byte SPS becomes 14
    /// bytes with the payload starting at offset 4.
    /// </summary>
    private static byte[] CreateNalu(byte[] payload)
    {
        var nalu = new byte[NalStartCode.Length + payload.Length];
        Array.Copy(NalStartCode, nalu, NalStartCode.Length);
        Array.Copy(payload, 0, nalu, NalStartCode.Length, payload.Length);
        return nalu;
    }

    /// <inheritdoc/>
    public IEnumerable<StreamFrameMessage> ProcessVideoFrames(SimpleDataEventArgs simpleDataEventArgs)
    {
        var frames = simpleDataEventArgs.Data;
        return frames.Select(GetStreamFrame);
    }

    private StreamFrameMessage GetStreamFrame(ReadOnlyMemory<byte> frame)
    {
        var isIdr = IsIdr(frame);

        // Order matters for IDR frames: SPS, then PPS, then the frame itself, so a decoder has the
        // parameter sets before the slice.
        var frameSegments = isIdr ? [_spsNal, _ppsNal, frame] : (List<ReadOnlyMemory<byte>>)[frame];

        var encoding = isIdr ? FrameEncoding.H264 : FrameEncoding.HVC;

        return MuxFrame(frameSegments, encoding);
    }

    /// <summary>
    /// The third byte tells the start-code length: for 00 00 00 01 it is zero and the NAL header
    /// sits at index 4, while for 00 00 01 the header is at index 3. The low five bits of the
    /// header are the NAL unit type, and type 5 is an IDR slice. For example, header 0x65 gives
    /// 0x65 &amp; 0x1F = 5.
    /// </summary>
    private static bool IsIdr(ReadOnlyMemory<byte> frame)
    {
        var spanIndex = frame.Span[2] == 0 ? 4 : 3;
        return (frame.Span[spanIndex]  & 0x1F) == 5;
    }

    private StreamFrameMessage MuxFrame(IEnumerable<ReadOnlyMemory<byte>> segments, FrameEncoding encoding)
    {
        foreach (var segment in segments)
        {
            _mp4Track?.Write(segment.ToArray(), 0, segment.Length);
        }

        using var frameStream = new MemoryStream();
        // A new memory stream is used for each frame, so each message's data is only what the
        // muxer writes during this flush.
        _mp4Muxer.Flush(frameStream);

        return new StreamFrameMessage
        {
            Data = frameStream.ToArray(),
            Encoding = encoding
        };
    }
}
