using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace Dratavo.DorriRo.VideoAgent.RTSP.SharpRtsp.FrameProcessing.MP4;

/// <summary>
/// This class handles frames for a single video or audio track
/// </summary>
internal abstract class Mp4Track
{
    // Static counter for track ID
    private static int _nextId = 0;

    /// <summary> Specifies the type of the track(audio or video) </summary>
    public enum TrackType
    {
        Video,
        Audio
    };

    public int Sequence { get; private set; } = 1;

    public int TrackId { get; }

    public int FrameDuration { get; set; } = 0;

    public uint Duration { get; set; } = uint.MaxValue;

    public int MaxFrameDuration { get; set; } = 34;

    public int TimeScale { get; set; } = 1000;


    public int Dts { get; private set; }

    public abstract TrackType Type { get; }

    public string Codec { get; protected set; }

    public int Width { get; protected set; }

    public int Height { get; protected set; }

    protected bool Initialized { get; set; } = false;

    public abstract bool IsReady { get; }

    // Media Data
    public IList<Mp4Frame> Frames { get; }

    // Watch used for timing
    readonly Stopwatch _watch;
    long _predictNextSmapleTime;
    int _nextDts;

    // protected constructor
    protected Mp4Track()
    {
        // Get stopwatch running
        _watch = Stopwatch.StartNew();

        // Get track id
        int Id = Interlocked.Increment(ref _nextId);
        // Zero is skipped so a track ID is never 0, even after the counter wraps past
        // int.MaxValue.
        if (Id == 0)
        {
            Id = Interlocked.Increment(ref _nextId);
        }

        TrackId = Id;

        // Create list of samples
        Frames = new List<Mp4Frame>();
    }

    public abstract int Write(byte[] samples, int offset, int length);

    public virtual void Flush(Stream stream)
    {
        // Only flush if we have all info
        if (!IsReady)
        {
            return;
        }

        // If we haven't initialized, write header
        if (!Initialized)
        {
            // The init header is written once, before any fragment. Clear resets Initialized, so
            // it is written again after a reset.
            var init = Mp4Box.Init(this);
            stream.Write(init, 0, init.Length);
            Initialized = true;
        }

        // If we have any samples
        if (Frames.Count > 0)
        {
            // Create Movie header
            var moof = Mp4Box.Moof(this);
            // Dts advances only after this fragment is written, so while moof and mdat are built
            // it still holds the value from before these frames.
            stream.Write(moof, 0, moof.Length);

            // Move samples
            Mp4Box.Mdat(this, stream);

            // Update Dts
            Dts = _nextDts;

            // Next sequence
            Sequence++;

            // Clear samples
            Frames.Clear();
        }
    }

    protected int GetFrameDuration()
    {
        // Get current time (offset from start)
        var dts = _watch.ElapsedMilliseconds;

        // Get duration
        var duration = FrameDuration;

        // The first frame has no prediction to compare against, so it keeps FrameDuration
        // unchanged.
        if (_nextDts != 0)
        {
            // Work out difference between expected time and actual time
            var diff = (int) (dts - _predictNextSmapleTime);

            // A negative diff, or any diff when MaxFrameDuration is 0, shifts Dts and _nextDts by
            // that amount so timestamps follow the stopwatch.
            if ((diff < 0) || (MaxFrameDuration == 0))
            {
                // We're behind so update the dts
                // We do this to avoid frames piling up and losing A/V sync
                Dts += diff;
                _nextDts += diff;
            }
            else if (diff > 0)
            {
                // We have spare time available before the next frame should be sent

                // Work out the time to extend our frame by (limited by MaxFrameDuration)
                var extra = Math.Min(diff, Math.Max(0, MaxFrameDuration - FrameDuration));

                // Add the spare time to the Frame duration
                duration += extra;
            }
        }

        // Predict what DTS should be on next frame
        _predictNextSmapleTime = dts + duration;
        // _nextDts sums the returned durations and is copied into Dts on the next Flush with
        // frames.
        _nextDts += duration;

        // Return frame duration
        return duration;
    }

    protected void Clear()
    {
        // Clear initialize
        Initialized = false;

        // Clear samples and set DTS to 0
        Frames.Clear();
        // This resets all timing, so the next Flush starts with a fresh init header and sequence
        // 1.
        Dts = _nextDts = 0;

        // Reset sequence
        Sequence = 1;

        // Reset predicted time
        _predictNextSmapleTime = 0;

        // Restart watch
        _watch.Restart();
    }
}
