// Stands for the SharpRTSPClient package (not served): RTP payload depacketisers. H.264 (RFC 6184:
// single NAL units, STAP-A, FU-A) is turned into Annex B NAL units per access unit; JPEG (RFC 2435)
// fragments are gathered per frame and put behind the JPEG headers rebuilt from the RTP JPEG header.
namespace SharpRTSPClient.Payloads
{
    public sealed class H264Payload
    {
        private static readonly byte[] StartCode = [0, 0, 0, 1];
        private readonly List<ReadOnlyMemory<byte>> _nalUnits = new();
        private MemoryStream _fragment;

        /// <summary>
        /// Adds one RTP payload; returns the access unit's NAL units when the marker bit closes it.
        /// </summary>
        public List<ReadOnlyMemory<byte>> ProcessPacket(ReadOnlySpan<byte> payload, bool marker)
        {
            if (payload.Length > 0)
            {
                var type = payload[0] & 0x1F;
                switch (type)
                {
                    case >= 1 and <= 23:
                        AddNal(payload);
                        break;
                    case 24: // STAP-A
                        for (var i = 1; i + 2 <= payload.Length;)
                        {
                            var size = payload[i] << 8 | payload[i + 1];
                            i += 2;
                            if (i + size > payload.Length) break;
                            AddNal(payload.Slice(i, size));
                            i += size;
                        }
                        break;
                    case 28 when payload.Length > 2: // FU-A
                        var start = (payload[1] & 0x80) != 0;
                        var end = (payload[1] & 0x40) != 0;
                        if (start)
                        {
                            _fragment = new MemoryStream();
                            _fragment.WriteByte((byte)(payload[0] & 0xE0 | payload[1] & 0x1F));
                        }

                        if (_fragment is not null)
                        {
                            _fragment.Write(payload[2..]);
                            if (end)
                            {
                                AddNal(_fragment.ToArray());
                                _fragment = null;
                            }
                        }
                        break;
                }
            }

            if (!marker || _nalUnits.Count == 0) return null;
            var accessUnit = _nalUnits.ToList();
            _nalUnits.Clear();
            return accessUnit;
        }

        private void AddNal(ReadOnlySpan<byte> nal)
        {
            var buffer = new byte[StartCode.Length + nal.Length];
            StartCode.CopyTo(buffer, 0);
            nal.CopyTo(buffer.AsSpan(StartCode.Length));
            _nalUnits.Add(buffer);
        }
    }

    public sealed class JpegPayload
    {
        private readonly MemoryStream _frame = new();

        /// <summary>
        /// Adds one RTP payload (8-byte JPEG header, then scan data at the given fragment offset);
        /// the first fragment also gets the JPEG headers that RFC 2435 leaves out of the stream
        /// (quantisation tables from Q or in band, frame size, the standard Huffman tables).
        /// Returns the whole JPEG image when the marker bit closes it.
        /// </summary>
        public List<ReadOnlyMemory<byte>> ProcessPacket(ReadOnlySpan<byte> payload, bool marker)
        {
            if (payload.Length < 8) return null;
            var fragmentOffset = payload[1] << 16 | payload[2] << 8 | payload[3];
            int type = payload[4], q = payload[5];
            var headerLength = 8;
            var restartInterval = 0;
            if (type >= 64 && type <= 127) // restart marker header
            {
                if (payload.Length < 12) return null;
                restartInterval = payload[8] << 8 | payload[9];
                headerLength += 4;
            }

            if (fragmentOffset == 0)
            {
                _frame.SetLength(0);
                byte[] tables;
                if (q >= 128) // in-band quantisation tables
                {
                    if (payload.Length < headerLength + 4) return null;
                    var length = payload[headerLength + 2] << 8 | payload[headerLength + 3];
                    headerLength += 4;
                    if (payload.Length < headerLength + length) return null;
                    tables = payload.Slice(headerLength, length).ToArray();
                    headerLength += length;
                }
                else
                {
                    tables = JpegHeaders.ScaledTables(q);
                }

                JpegHeaders.Write(_frame, type & 63, payload[6] * 8, payload[7] * 8, tables, restartInterval);
            }
            else if (_frame.Length == 0)
            {
                return null; // the frame's first fragment was lost
            }

            if (headerLength <= payload.Length) _frame.Write(payload[headerLength..]);
            if (!marker) return null;
            _frame.Write([0xFF, 0xD9]);
            var data = _frame.ToArray();
            _frame.SetLength(0);
            return [data];
        }
    }

    /// <summary>
    /// The JFIF headers that RFC 2435 (appendix A) rebuilds in front of an RTP JPEG frame's scan data.
    /// </summary>
    internal static class JpegHeaders
    {
        // ITU T.81 annex K tables, the quantisation tables in natural order.
        private static readonly byte[] LumaQuantizer =
        [
            16, 11, 10, 16, 24, 40, 51, 61, 12, 12, 14, 19, 26, 58, 60, 55, 14, 13, 16, 24, 40, 57, 69, 56, 14, 17, 22, 29, 51, 87, 80, 62,
            18, 22, 37, 56, 68, 109, 103, 77, 24, 35, 55, 64, 81, 104, 113, 92, 49, 64, 78, 87, 103, 121, 120, 101, 72, 92, 95, 98, 112, 100, 103, 99
        ];

        private static readonly byte[] ChromaQuantizer =
        [
            17, 18, 24, 47, 99, 99, 99, 99, 18, 21, 26, 66, 99, 99, 99, 99, 24, 26, 56, 99, 99, 99, 99, 99, 47, 66, 99, 99, 99, 99, 99, 99,
            99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99
        ];

        private static readonly byte[] LumaDcBits = [0, 1, 5, 1, 1, 1, 1, 1, 1, 0, 0, 0, 0, 0, 0, 0];
        private static readonly byte[] ChromaDcBits = [0, 3, 1, 1, 1, 1, 1, 1, 1, 1, 1, 0, 0, 0, 0, 0];
        private static readonly byte[] DcValues = [0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11];
        private static readonly byte[] LumaAcBits = [0, 2, 1, 3, 3, 2, 4, 3, 5, 5, 4, 4, 0, 0, 1, 0x7d];

        private static readonly byte[] LumaAcValues =
        [
            0x01, 0x02, 0x03, 0x00, 0x04, 0x11, 0x05, 0x12, 0x21, 0x31, 0x41, 0x06, 0x13, 0x51, 0x61, 0x07, 0x22, 0x71, 0x14, 0x32, 0x81,
            0x91, 0xa1, 0x08, 0x23, 0x42, 0xb1, 0xc1, 0x15, 0x52, 0xd1, 0xf0, 0x24, 0x33, 0x62, 0x72, 0x82, 0x09, 0x0a, 0x16, 0x17, 0x18,
            0x19, 0x1a, 0x25, 0x26, 0x27, 0x28, 0x29, 0x2a, 0x34, 0x35, 0x36, 0x37, 0x38, 0x39, 0x3a, 0x43, 0x44, 0x45, 0x46, 0x47, 0x48,
            0x49, 0x4a, 0x53, 0x54, 0x55, 0x56, 0x57, 0x58, 0x59, 0x5a, 0x63, 0x64, 0x65, 0x66, 0x67, 0x68, 0x69, 0x6a, 0x73, 0x74, 0x75,
            0x76, 0x77, 0x78, 0x79, 0x7a, 0x83, 0x84, 0x85, 0x86, 0x87, 0x88, 0x89, 0x8a, 0x92, 0x93, 0x94, 0x95, 0x96, 0x97, 0x98, 0x99,
            0x9a, 0xa2, 0xa3, 0xa4, 0xa5, 0xa6, 0xa7, 0xa8, 0xa9, 0xaa, 0xb2, 0xb3, 0xb4, 0xb5, 0xb6, 0xb7, 0xb8, 0xb9, 0xba, 0xc2, 0xc3,
            0xc4, 0xc5, 0xc6, 0xc7, 0xc8, 0xc9, 0xca, 0xd2, 0xd3, 0xd4, 0xd5, 0xd6, 0xd7, 0xd8, 0xd9, 0xda, 0xe1, 0xe2, 0xe3, 0xe4, 0xe5,
            0xe6, 0xe7, 0xe8, 0xe9, 0xea, 0xf1, 0xf2, 0xf3, 0xf4, 0xf5, 0xf6, 0xf7, 0xf8, 0xf9, 0xfa
        ];

        private static readonly byte[] ChromaAcBits = [0, 2, 1, 2, 4, 4, 3, 4, 7, 5, 4, 4, 0, 1, 2, 0x77];

        private static readonly byte[] ChromaAcValues =
        [
            0x00, 0x01, 0x02, 0x03, 0x11, 0x04, 0x05, 0x21, 0x31, 0x06, 0x12, 0x41, 0x51, 0x07, 0x61, 0x71, 0x13, 0x22, 0x32, 0x81, 0x08,
            0x14, 0x42, 0x91, 0xa1, 0xb1, 0xc1, 0x09, 0x23, 0x33, 0x52, 0xf0, 0x15, 0x62, 0x72, 0xd1, 0x0a, 0x16, 0x24, 0x34, 0xe1, 0x25,
            0xf1, 0x17, 0x18, 0x19, 0x1a, 0x26, 0x27, 0x28, 0x29, 0x2a, 0x35, 0x36, 0x37, 0x38, 0x39, 0x3a, 0x43, 0x44, 0x45, 0x46, 0x47,
            0x48, 0x49, 0x4a, 0x53, 0x54, 0x55, 0x56, 0x57, 0x58, 0x59, 0x5a, 0x63, 0x64, 0x65, 0x66, 0x67, 0x68, 0x69, 0x6a, 0x73, 0x74,
            0x75, 0x76, 0x77, 0x78, 0x79, 0x7a, 0x82, 0x83, 0x84, 0x85, 0x86, 0x87, 0x88, 0x89, 0x8a, 0x92, 0x93, 0x94, 0x95, 0x96, 0x97,
            0x98, 0x99, 0x9a, 0xa2, 0xa3, 0xa4, 0xa5, 0xa6, 0xa7, 0xa8, 0xa9, 0xaa, 0xb2, 0xb3, 0xb4, 0xb5, 0xb6, 0xb7, 0xb8, 0xb9, 0xba,
            0xc2, 0xc3, 0xc4, 0xc5, 0xc6, 0xc7, 0xc8, 0xc9, 0xca, 0xd2, 0xd3, 0xd4, 0xd5, 0xd6, 0xd7, 0xd8, 0xd9, 0xda, 0xe2, 0xe3, 0xe4,
            0xe5, 0xe6, 0xe7, 0xe8, 0xe9, 0xea, 0xf2, 0xf3, 0xf4, 0xf5, 0xf6, 0xf7, 0xf8, 0xf9, 0xfa
        ];

        /// <summary>The luma and chroma tables for Q 1..99, in zig-zag order as DQT holds them.</summary>
        public static byte[] ScaledTables(int q)
        {
            q = Math.Clamp(q, 1, 99);
            var factor = q < 50 ? 5000 / q : 200 - q * 2;
            var zigzag = ZigZag();
            var tables = new byte[128];
            for (var i = 0; i < 64; i++)
            {
                tables[i] = (byte)Math.Clamp((LumaQuantizer[zigzag[i]] * factor + 50) / 100, 1, 255);
                tables[64 + i] = (byte)Math.Clamp((ChromaQuantizer[zigzag[i]] * factor + 50) / 100, 1, 255);
            }

            return tables;
        }

        /// <summary>Natural-order index of each zig-zag position.</summary>
        private static int[] ZigZag()
        {
            var order = new int[64];
            var n = 0;
            for (var sum = 0; sum < 15; sum++)
            {
                for (var k = 0; k <= sum; k++)
                {
                    var row = sum % 2 == 0 ? sum - k : k;
                    var column = sum - row;
                    if (row < 8 && column < 8) order[n++] = row * 8 + column;
                }
            }

            return order;
        }

        /// <summary>SOI, DQT, DRI, SOF0, DHT and SOS for an image of type 0 (4:2:2) or 1 (4:2:0).</summary>
        public static void Write(Stream output, int type, int width, int height, byte[] tables, int restartInterval)
        {
            output.Write([0xFF, 0xD8]);
            var tableCount = tables.Length >= 128 ? 2 : 1;
            for (var t = 0; t < tableCount; t++)
            {
                output.Write([0xFF, 0xDB, 0, 67, (byte)t]);
                output.Write(tables, t * 64, 64);
            }

            if (restartInterval > 0) output.Write([0xFF, 0xDD, 0, 4, (byte)(restartInterval >> 8), (byte)restartInterval]);
            var chromaTable = (byte)(tableCount - 1);
            output.Write([0xFF, 0xC0, 0, 17, 8, (byte)(height >> 8), (byte)height, (byte)(width >> 8), (byte)width, 3,
                1, type == 0 ? (byte)0x21 : (byte)0x22, 0, 2, 0x11, chromaTable, 3, 0x11, chromaTable]);
            WriteHuffman(output, 0x00, LumaDcBits, DcValues);
            WriteHuffman(output, 0x10, LumaAcBits, LumaAcValues);
            WriteHuffman(output, 0x01, ChromaDcBits, DcValues);
            WriteHuffman(output, 0x11, ChromaAcBits, ChromaAcValues);
            output.Write([0xFF, 0xDA, 0, 12, 3, 1, 0x00, 2, 0x11, 3, 0x11, 0, 63, 0]);
        }

        private static void WriteHuffman(Stream output, byte tableClassAndId, byte[] bits, byte[] values)
        {
            var length = 3 + bits.Length + values.Length;
            output.Write([0xFF, 0xC4, (byte)(length >> 8), (byte)length, tableClassAndId]);
            output.Write(bits);
            output.Write(values);
        }
    }
}
