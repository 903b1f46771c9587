/*
 * Turns H.264 NAL units into MP4 frames for a video track and keeps the latest SPS and PPS needed
 * for the init segment. Each slice unit becomes one frame whose samples are a 4-byte length
 * followed by the payload, timed by GetFrameDuration. An SPS can reset the track through Clear,
 * which drops pending frames so that the next Flush writes a new init segment.
 */
using System;

namespace Dratavo.DorriRo.VideoAgent.RTSP.Implementation.MP4;

internal sealed class H264Track : Mp4Track
{
    public override TrackType Type
    {
        get
        {
            return TrackType.Video;
        }
    }

    public override bool IsReady
    {
        get
        {
            // Stays false until both an SPS and a PPS have been seen, and while it is false Flush
            // writes nothing.
            return Sps.Array != null && Pps.Array != null;
        }
    }

    public bool StopOnNextSps
    {
        get;
        set;
    }

    public ArraySegment<byte> Sps
    {
        get;
        private set;
    }

    public ArraySegment<byte> Pps
    {
        get;
        private set;
    }

    public bool StopWhenFormatChanges
    {
        get;
        set;
    } = true;

    public override int Write(byte[] samples, int offset, int length)
    {
        var nalus = H264Parser.ExtractNalus(samples, offset, length);
        int readOffset = 0;
        foreach (Nalu nalu in nalus)
        {
            ArraySegment<byte> nalBuf = nalu.Payload;
            switch (nalu.Type)
            {
                case Nalu.NaluType.Idr:
                case Nalu.NaluType.NonIdr:
                    {
                        // Holds the payload size as a 4-byte length prefix in its own array,
                        // stored as the frame's first sample.
                        var naluLength = new byte[4];
                        Mp4Box.WriteInt32(naluLength, 0, (uint)nalBuf.Count);
                        var frame = new Mp4Frame();

                        frame.AddSample(new ArraySegment<byte>(naluLength, 0, 4), false);
                        frame.AddSample(nalBuf, nalu.IsKeyFrame);
                        frame.Duration = GetFrameDuration();

                        Frames.Add(frame);
                        break;
                    }

                case Nalu.NaluType.Pps:
                    // Copied so that the stored parameter set does not depend on the caller's
                    // buffer.
                    Pps = new ArraySegment<byte>(nalBuf.ToArray());
                    break;

                case Nalu.NaluType.Sps:
                    var sps = new ArraySegment<byte>(nalBuf.ToArray());
                    H264Parser.ReadSps(sps.Array, sps.Offset, sps.Count, out int width, out int height);
                    var codec = "avc1.";
                    // Bytes 1 to 3 after the header are written in hex into the codec string, so
                    // 64 00 28 gives "avc1.640028".
                    for (int i = 1; i < 4; ++i)
                    {
                        codec += $"{sps.Array[sps.Offset + i]:x2}";
                    }

                    // The track restarts on the first SPS, when StopOnNextSps asks for it, or when
                    // the size changes while StopWhenFormatChanges is set. Otherwise the new SPS
                    // is ignored and the old one is kept. The PPS is not reset here.
                    if (Sps.Array == null || this.StopOnNextSps || (this.StopWhenFormatChanges && (Width != width || Height != height)))
                    {
                        Clear();
                        Sps = sps;
                        Width = width;
                        Height = height;
                        Codec = codec;
                        StopOnNextSps = false;
                    }

                    break;

                default:
                    // Other unit types skip the readOffset update, so unhandled units at the end
                    // are not counted as consumed.
                    continue;
            }

            readOffset = nalu.Buffer.Offset + nalu.Buffer.Count;
        }

        // Returns the bytes consumed from offset up to the end of the last handled unit, or 0 when
        // no unit was handled.
        return readOffset > offset ? readOffset - offset : 0;
    }
}
