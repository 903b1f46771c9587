// Stands for the SharpRTSPClient package (not served): RTP payload depacketisers. H.264 (RFC 6184:
// single NAL units, STAP-A, FU-A) is turned into Annex B NAL units per access unit; JPEG (RFC 2435)
// fragments are gathered per frame and passed on as the frame's scan data.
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
        /// returns the frame's data when the marker bit closes it.
        /// </summary>
        public List<ReadOnlyMemory<byte>> ProcessPacket(ReadOnlySpan<byte> payload, bool marker)
        {
            if (payload.Length < 8) return null;
            var fragmentOffset = payload[1] << 16 | payload[2] << 8 | payload[3];
            var headerLength = 8;
            if (payload[4] >= 64 && payload[4] <= 127) headerLength += 4; // restart marker header
            if (fragmentOffset == 0)
            {
                _frame.SetLength(0);
                if (payload[5] >= 128 && payload.Length >= headerLength + 4) // in-band quantisation tables
                {
                    headerLength += 4 + (payload[headerLength + 2] << 8 | payload[headerLength + 3]);
                }
            }

            if (headerLength <= payload.Length) _frame.Write(payload[headerLength..]);
            if (!marker) return null;
            var data = _frame.ToArray();
            _frame.SetLength(0);
            return [data];
        }
    }
}
