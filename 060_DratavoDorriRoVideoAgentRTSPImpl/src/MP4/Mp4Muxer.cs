/*
 * Holds the tracks of one fragmented MP4 output, and Flush lets each track write its pending boxes
 * to a single stream in the order the tracks were added.
 */
using System.Collections.Generic;
using System.IO;

namespace Dratavo.DorriRo.VideoAgent.RTSP.Implementation.MP4;

public sealed class Mp4Muxer
{
    private readonly List<Mp4Track> _tracks;

    public Mp4Muxer()
    {
        _tracks = new List<Mp4Track>();
    }

    public Mp4Track AddVideoTrack(int fps, uint duration = 0)
    {
        // fps sets the frame duration in milliseconds by integer division, so 25 gives 40 and 30
        // gives 33. An fps of 0 or less gives 0, and a duration of 0 becomes uint.MaxValue.
        var track = new H264Track
        {
            FrameDuration = fps > 0 ? 1000 / fps : 0,
            Duration = duration == 0 ? uint.MaxValue : duration
        };

        _tracks.Add(track);
        return track;
    }

    public Mp4Track AddAudioTrack(int sampleSize, int sampleRate, int fps, uint duration = 0)
    {
        var track = new AacTrack
        {
            SampleSize = sampleSize,
            SampleRate = sampleRate,
            FrameDuration = fps > 0 ? 1000 / fps : 0,
            Duration = duration == 0 ? uint.MaxValue : duration,
        };

        _tracks.Add(track);
        return track;
    }

    public void RemoveTrack(Mp4Track track)
    {
        _tracks.Remove(track);
    }

    public void Flush(Stream stream)
    {
        foreach (Mp4Track track in _tracks)
        {
            track.Flush(stream);
        }
    }
}
