/*
 * Splits an H.264 Annex B byte stream into NAL units. FindNextNalu finds the span from one start
 * code up to the next start code, or to the end of the range, and wraps it in a Nalu that views
 * the caller's array without copying it.
 */
using System;

namespace Dratavo.DorriRo.VideoAgent.RTSP.Implementation.MP4
{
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
            Ssps = 15,
        }

        private Nalu(byte[] h264, int offset, int length)
        {
            // https://stackoverflow.com/questions/2861816/how-do-i-detect-the-size-of-the-start-prefix-of-a-nal-unit
            // 0x00 0x00 0x01: 3 bytes
            // 0x00 0x00 0x00 0x01: 4 bytes
            StartCodeLength = h264[offset + 2] == 0x00 ? 4 : 3;
            Buffer = new ArraySegment<byte>(h264, offset, length);
        }

        public ArraySegment<byte> Buffer { get; }
        public ArraySegment<byte> Payload { get { return new ArraySegment<byte>(Buffer.Array, Buffer.Offset + StartCodeLength, Buffer.Count - StartCodeLength); } }
        /// <summary>
        /// The type is the low five bits of the first byte after the start code, for example 0x65
        /// &amp; 0x1F = 5, which is Idr.
        /// </summary>
        public NaluType Type { get { return (NaluType)(Buffer.Array[Buffer.Offset + StartCodeLength] & 0x1F); } }
        public int StartCodeLength { get; }
        public bool IsKeyFrame { get { return Type == NaluType.Idr; } }

        public static Nalu FindNextNalu(byte[] h264, int offset, int length)
        {
            length += offset;

            int startIndex = -1;
            int endIndex = length;
            // Stopping two bytes early keeps h264[i + 2] inside the range.
            length -= 2;

            for (int i = offset; i < length; i++)
            {
                if (h264[i] == 0 && h264[i + 1] == 0 && h264[i + 2] == 1)
                {
                    // A zero just before 00 00 01 is taken as the four-byte start code, so the
                    // unit begins there.
                    if (i > offset && h264[i - 1] == 0)
                        i--;

                    if (startIndex >= 0)
                    {
                        endIndex = i;
                        break;
                    }

                    // Records the first start code, and the scan moves on past this match.
                    startIndex = i++;
                }
            }

            if (startIndex < 0)
                return null;

            return new Nalu(h264, startIndex, endIndex - startIndex);
        }
    }
}
