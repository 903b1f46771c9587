/*
 * Parses a buffer of ADTS-framed AAC audio and appends each complete frame's payload, header
 * removed, to the track's Frames. On the first frame it builds the two-byte AudioConfig from the
 * header's profile, sampling-frequency index and channel configuration, and sets Codec and
 * ChannelCount; from then on IsReady is true. Write returns the number of bytes consumed, leaving
 * any trailing incomplete frame unconsumed.
 */
using System;
using System.IO;

namespace Dratavo.DorriRo.VideoAgent.RTSP.Implementation.MP4
{
    internal sealed class AacTrack : Mp4Track
    {
        private int sampleSize = 16;
        public int SampleRate { get; set; }
        public override TrackType Type => TrackType.Audio;

        public byte[]? AudioConfig { get; private set; }
        public int ChannelCount { get; private set; }

        public override bool IsReady => AudioConfig != null;

        public int SampleSize
        {
            get => sampleSize;
            set => sampleSize = value;
        }

        public override int Write(byte[] samples, int offset, int length)
        {
            // Requires at least 7 bytes, the 12-bit sync pattern of all ones and zero layer bits
            // at the start; only the first frame in the buffer is checked this way.
            if (length < 7 ||
                samples[offset] != 0xff ||
                (samples[offset + 1] & 0xf0) != 0xf0 ||
                (samples[offset + 1] & 0x06) != 0)
            {
                throw new InvalidDataException("Not AAC pattern");
            }

            int start = offset;
            int end = offset + length;

            while (start + 6 < end)
            {
                // When protection_absent is set the header is 7 bytes; otherwise a 2-byte CRC
                // follows, making it 9.
                int headerLen = (samples[start + 1] & 1) != 0 ? 7 : 9;       // protection_absent
                // 13-bit length that includes the header; bytes 0x01, 0x02, 0x20 at offsets 3 to 5
                // give (1<<11)|(2<<3)|(0x20>>5) = 2048+16+1 = 2065.
                int frameLen = (samples[start + 3] & 3) << 11 |             // aac_frame_length
                         samples[start + 4] << 3 |
                          (samples[start + 5] & 0xe0) >> 5;

                if (frameLen < headerLen)
                {
                    throw new InvalidDataException(
                    $"AAC header length ({headerLen}) greater than frame length ({frameLen})");
                }

                // A frame running past the buffer end stops parsing without error.
                if (start + frameLen > end)
                    break;

                if (AudioConfig == null)
                {
                    // ADTS stores the object type minus one, so 1 is added back. For profile 2,
                    // frequency index 4 and channel configuration 2, byte 0 is (2<<3)|(4>>1) =
                    // 0x12 and byte 1 is (0<<7)|(2<<3) = 0x10.
                    int profile = ((samples[start + 2] >> 6) & 3) + 1;
                    int freqIndex = (samples[start + 2] & 0x3c) >> 2;          // 4 bits
                    int channelCfg = (samples[start + 2] & 0x01) << 2;         // 1 bit
                    channelCfg |= (samples[start + 3] & 0xc0) >> 6;            // 2 bits

                    AudioConfig = new byte[2];
                    AudioConfig[0] = (byte)(profile << 3);
                    AudioConfig[0] |= (byte)((freqIndex & 0x0e) >> 1);
                    AudioConfig[1] |= (byte)((freqIndex & 0x01) << 7);
                    AudioConfig[1] |= (byte)(channelCfg << 3);
                    Codec = $"mp4a.40.{profile}";
                    ChannelCount = channelCfg;
                }

                var frame = new Mp4Frame
                {
                    Duration = FrameDuration
                };
                frame.AddSample(new ArraySegment<byte>(samples, start + headerLen, frameLen - headerLen), false);

                Frames.Add(frame);

                start += frameLen;
            }

            // Bytes consumed from offset, covering whole frames only.
            return start - offset;
        }
    }
}
