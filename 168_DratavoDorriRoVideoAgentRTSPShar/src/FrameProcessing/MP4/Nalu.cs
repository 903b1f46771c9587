/*
 * Splits an H.264 Annex B byte stream into NAL units. FindNextNalu scans for 00 00 01 start codes
 * and wraps the bytes from the first start code up to the next one, or to the end of the data, as
 * a Nalu over the same array without copying. Each unit reads its type from the low five bits of
 * the byte after its start code and counts as a key frame only when that type is Idr.
 */
using System;

namespace Dratavo.DorriRo.VideoAgent.RTSP.SharpRtsp.FrameProcessing.MP4;

/// <summary> Class represents one NALU based frame segment</summary>
internal sealed class Nalu
{
    public enum NaluType
    {
        Unspecified = 0,
        NonIdr = 1,
        DataA = 2,
        DataB = 3,
        DataC = 4,
        Idr = 5,
        Sei = 6,
        Sps = 7,
        Pps = 8,
        Aud = 9,
        EndOfSequence = 10,
        EndOfStream = 11,
        Filler = 12,
        Spse = 13,
        Prefix = 14,
        Ssps = 15
    }

    private Nalu(byte[] h264, int offset, int length)
    {
        // A zero at offset+2 means the four-byte 00 00 00 01 form; otherwise the three-byte 00 00
        // 01 form.
        StartCodeLength = h264[offset + 2] == 0 ? 4 : 3;
        Buffer = new ArraySegment<byte>(h264, offset, length);
    }

    public ArraySegment<byte> Buffer { get; }

    public ArraySegment<byte> Payload
    {
        get { return new ArraySegment<byte>(Buffer.Array ?? Array.Empty<byte>(), Buffer.Offset + StartCodeLength, Buffer.Count - StartCodeLength); }
    }

    public NaluType Type
    {
        get { return (NaluType) (Buffer.Array[Buffer.Offset + StartCodeLength] & 0x1f); }
    }

    public int StartCodeLength { get; }

    public bool IsKeyFrame
    {
        get { return (Type == NaluType.Idr); }
    }

    public static Nalu FindNextNalu(byte[] h264, int offset, int length)
    {
        length += offset;

        int start = -1;
        int end = length;

        length -= 2;

        for (int n = offset; n < length; n++)
        {
            if (h264[n] == 0 && h264[n + 1] == 0 && h264[n + 2] == 1)
            {
                // Moves back one byte so a zero before 00 00 01 joins a four-byte start code: 00
                // 00 00 01 matched at n=5 starts at 4.
                if ((n > offset) && (h264[n - 1] == 0))
                {
                    n--;
                }
                if (start >= 0)
                {
                    end = n;
                    break;
                }
                start = n++;
            }
        }

        if (start < 0)
        {
            return null;
        }

        return new Nalu(h264, start, end - start);
    }
}
