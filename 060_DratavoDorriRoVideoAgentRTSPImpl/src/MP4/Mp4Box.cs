/*
 * Writes the ISO BMFF boxes of a fragmented MP4 track: the init segment (ftyp + moov with an
 * avc1/avcC or mp4a/esds sample entry and mvex), and per flush one moof (mfhd, traf with tfhd,
 * tfdt and trun) followed by the mdat holding the frames' samples.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace Dratavo.DorriRo.VideoAgent.RTSP.Implementation.MP4;

internal static class Mp4Box
{
    public static void WriteInt32(byte[] buffer, int offset, uint value)
    {
        buffer[offset] = (byte)(value >> 24);
        buffer[offset + 1] = (byte)(value >> 16);
        buffer[offset + 2] = (byte)(value >> 8);
        buffer[offset + 3] = (byte)value;
    }

    public static byte[] Init(Mp4Track track)
    {
        var ftyp = Box("ftyp", Ascii("iso5"), U32(512), Ascii("iso5"), Ascii("iso6"), Ascii("mp41"));
        var isVideo = track.Type == Mp4Track.TrackType.Video;
        var duration = track.Duration;
        var mvhd = FullBox("mvhd", 0, 0, U32(0), U32(0), U32((uint)track.TimeScale), U32(duration),
            U32(0x00010000), U16(0x0100), new byte[10], Matrix(), new byte[24], U32((uint)track.TrackId + 1));
        var tkhd = FullBox("tkhd", 0, 3, U32(0), U32(0), U32((uint)track.TrackId), U32(0), U32(duration),
            new byte[8], U16(0), U16(0), U16(isVideo ? (ushort)0 : (ushort)0x0100), U16(0), Matrix(),
            U32((uint)track.Width << 16), U32((uint)track.Height << 16));
        var mdhd = FullBox("mdhd", 0, 0, U32(0), U32(0), U32((uint)track.TimeScale), U32(duration), U16(0x55c4), U16(0));
        var hdlr = FullBox("hdlr", 0, 0, U32(0), Ascii(isVideo ? "vide" : "soun"), new byte[12],
            Encoding.ASCII.GetBytes(isVideo ? "VideoHandler\0" : "SoundHandler\0"));
        var mediaHeader = isVideo ? FullBox("vmhd", 0, 1, new byte[8]) : FullBox("smhd", 0, 0, new byte[4]);
        var dinf = Box("dinf", FullBox("dref", 0, 0, U32(1), FullBox("url ", 0, 1)));
        var stbl = Box("stbl",
            FullBox("stsd", 0, 0, U32(1), SampleEntry(track)),
            FullBox("stts", 0, 0, U32(0)),
            FullBox("stsc", 0, 0, U32(0)),
            FullBox("stsz", 0, 0, U32(0), U32(0)),
            FullBox("stco", 0, 0, U32(0)));
        var trak = Box("trak", tkhd, Box("mdia", mdhd, hdlr, Box("minf", mediaHeader, dinf, stbl)));
        var mvex = Box("mvex", FullBox("trex", 0, 0, U32((uint)track.TrackId), U32(1), U32(0), U32(0), U32(0)));
        return Concat(ftyp, Box("moov", mvhd, trak, mvex));
    }

    public static byte[] Moof(Mp4Track track)
    {
        var frames = track.Frames.ToList();
        var mfhd = FullBox("mfhd", 0, 0, U32((uint)track.Sequence));
        // default-base-is-moof: sample data offsets count from the start of this moof box.
        var tfhd = FullBox("tfhd", 0, 0x020000, U32((uint)track.TrackId));
        var tfdt = FullBox("tfdt", 0, 0, U32((uint)Math.Max(0, track.Dts)));
        // trun flags: data-offset, sample-duration, sample-size, sample-flags present.
        const int trunHeaderSize = 12 + 4 + 4;
        var trunSize = trunHeaderSize + frames.Count * 12;
        var moofSize = 8 + mfhd.Length + 8 + tfhd.Length + tfdt.Length + trunSize;
        var entries = frames.Select(f => Concat(U32((uint)f.Duration), U32((uint)f.Size), U32(SampleFlags(f)))).ToArray();
        var trun = FullBox("trun", 0, 0x000701, U32((uint)frames.Count), U32((uint)(moofSize + 8)), Concat(entries));
        return Box("moof", mfhd, Box("traf", tfhd, tfdt, trun));
    }

    public static void Mdat(Mp4Track track, Stream stream)
    {
        var size = 8 + track.Frames.Sum(f => f.Size);
        stream.Write(U32((uint)size));
        stream.Write(Ascii("mdat"));
        foreach (var sample in track.Frames.SelectMany(f => f.Samples))
        {
            stream.Write(sample.Array!, sample.Offset, sample.Count);
        }
    }

    private static uint SampleFlags(Mp4Frame frame) =>
        (uint)(frame.IsLeading << 26 | frame.DependsOn << 24 | frame.IsDependedOn << 22 | frame.HasRedundancy << 20 |
               frame.IsNonSync << 16 | frame.DegradPrio);

    private static byte[] SampleEntry(Mp4Track track)
    {
        if (track is H264Track h264)
        {
            var sps = h264.Sps.ToArray();
            var pps = h264.Pps.ToArray();
            var avcC = Box("avcC", new byte[] { 1, sps[1], sps[2], sps[3], 0xFF, 0xE1 }, U16((ushort)sps.Length), sps,
                new byte[] { 1 }, U16((ushort)pps.Length), pps);
            return Box("avc1", new byte[6], U16(1), new byte[16], U16((ushort)track.Width), U16((ushort)track.Height),
                U32(0x00480000), U32(0x00480000), U32(0), U16(1), new byte[32], U16(0x18), U16(0xFFFF), avcC);
        }

        var aac = (AacTrack)track;
        var config = aac.AudioConfig ?? [];
        var decoderSpecific = Concat(new byte[] { 0x05, (byte)config.Length }, config);
        var decoderConfig = Concat(new byte[] { 0x04, (byte)(13 + decoderSpecific.Length), 0x40, 0x15, 0, 0, 0 }, U32(0), U32(0), decoderSpecific);
        var esDescriptor = Concat(new byte[] { 0x03, (byte)(3 + decoderConfig.Length + 3), 0, 1, 0 }, decoderConfig, new byte[] { 0x06, 1, 2 });
        return Box("mp4a", new byte[6], U16(1), new byte[8], U16((ushort)aac.ChannelCount), U16(16), U32(0),
            U32((uint)aac.SampleRate << 16), FullBox("esds", 0, 0, esDescriptor));
    }

    private static byte[] Matrix() =>
        Concat(U32(0x00010000), U32(0), U32(0), U32(0), U32(0x00010000), U32(0), U32(0), U32(0), U32(0x40000000));

    private static byte[] Box(string type, params byte[][] content)
    {
        var body = Concat(content);
        return Concat(U32((uint)(8 + body.Length)), Ascii(type), body);
    }

    private static byte[] FullBox(string type, byte version, int flags, params byte[][] content) =>
        Box(type, Concat([new byte[] { version, (byte)(flags >> 16), (byte)(flags >> 8), (byte)flags }, .. content]));

    private static byte[] U32(uint value)
    {
        var buffer = new byte[4];
        WriteInt32(buffer, 0, value);
        return buffer;
    }

    private static byte[] U16(ushort value) => [(byte)(value >> 8), (byte)value];

    private static byte[] Ascii(string text) => Encoding.ASCII.GetBytes(text);

    private static byte[] Concat(params byte[][] parts) => parts.SelectMany(p => p).ToArray();
}
