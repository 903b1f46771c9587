using System.Collections.Generic;
using System.IO;

namespace Dratavo.DorriRo.VideoAgent.RTSP.SharpRtsp.FrameProcessing.MP4;

/// <summary>
/// This class handles frames for video and audio tracks and generates ISO BMFF (MP4) stream 
/// </summary>
internal sealed class Mp4Muxer
{
    private readonly List<Mp4Track> _tracks = new List<Mp4Track>();

    /// <summary>Adds a video track and returns it</summary>
    /// <param name="fps">Framerate</param>
    /// <param name="duration">Timed duration</param>    
    internal Mp4Track AddVideoTrack(int fps, uint duration = 0)
    {
        // FrameDuration is in milliseconds, e.g. fps 25 gives 1000 / 25 = 40; fps 0 or less gives
        // 0. A duration of 0 means unbounded (uint.MaxValue).
        var track = new H264Track()
                    {FrameDuration = fps > 0 ? 1000 / fps : 0, Duration = duration == 0 ? uint.MaxValue : duration};
        _tracks.Add(track);

        return track;
    }

    /// <summary> Adds an audio track and returns it</summary>
    /// <param name="sampleSize">Sample size</param>
    /// <param name="sampleRate">Sample rate</param>
    /// <param name="fps">Framerate</param>
    /// <param name="duration">Timed duration</param>    
    internal Mp4Track AddAudioTrack(int sampleSize, int sampleRate, int fps, uint duration = 0)
    {
        var track = new AacTrack()
                    {
                        SampleSize = sampleSize, SampleRate = sampleRate, FrameDuration = fps > 0 ? 1000 / fps : 0,
                        Duration = duration == 0 ? uint.MaxValue : duration
                    };

        _tracks.Add(track);

        return track;
    }

    /// <summary>Remove a track from Mp4Muxer</summary>
    internal void RemoveTrack(Mp4Track track)
    {
        _tracks.Remove(track);
    }

    /// <summary>Flushes all tracks</summary>
    internal void Flush(Stream stream)
    {
        // Tracks flush in the order they were added. Each track skips itself until it is ready.
        foreach (var track in _tracks)
            track.Flush(stream);
    }
}
