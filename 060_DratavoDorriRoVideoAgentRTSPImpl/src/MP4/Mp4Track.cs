/*
 * Base for one track of a fragmented MP4. Subclasses fill Frames through Write, and Flush writes
 * the init segment once, then one moof and mdat per call for all pending frames. Timing runs on a
 * stopwatch: GetFrameDuration works out each frame's duration and advances _nextDts, which Flush
 * copies into Dts after writing. Clear restarts the timing, the sequence numbers and the init
 * segment.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace Dratavo.DorriRo.VideoAgent.RTSP.Implementation.MP4;

public abstract class Mp4Track
{
    public enum TrackType
    {
        Video,
        Audio
    }

    /// <summary>
    /// Shared by all tracks, so ids are unique within the process, and 0 is skipped if the counter
    /// wraps around.
    /// </summary>
    private static int _nextId;
    private readonly Stopwatch _watch;
    private long _predictNextSmapleTime;
    private int _nextDts;

    public abstract TrackType Type { get; }

    public abstract bool IsReady { get; }

    public int TrackId { get; }

    public int FrameDuration { get; set; }

    public uint Duration { get; set; } = uint.MaxValue;

    public int MaxFrameDuration { get; set; } = 34;

    public int TimeScale { get; set; } = 1000;

    public string Codec { get; protected set; }

    public int Width { get; protected set; }

    public int Height { get; protected set; }

    public IList<Mp4Frame> Frames { get; }

    public int Sequence { get; private set; } = 1;

    public int Dts { get; private set; }

    protected bool Initialized { get; set; }

    public Mp4Track()
    {
        _watch = Stopwatch.StartNew();
        int id = Interlocked.Increment(ref _nextId);
        if (id == 0)
        {
            id = Interlocked.Increment(ref _nextId);
        }

        TrackId = id;
        Frames = new List<Mp4Frame>();
    }

    public virtual void Flush(Stream stream)
    {
        if (this.IsReady)
        {
            // The init segment is written once, and again only after Clear resets Initialized.
            if (!Initialized)
            {
                byte[] data = Mp4Box.Init(this);
                stream.Write(data, 0, data.Length);
                Initialized = true;
            }

            if (Frames.Count > 0)
            {
                byte[] moof = Mp4Box.Moof(this);
                stream.Write(moof, 0, moof.Length);
                Mp4Box.Mdat(this, stream);
                // The next fragment starts at the decode time reached after the frames just
                // written.
                Dts = _nextDts;
                ++Sequence;
                Frames.Clear();
            }
        }
    }

    public abstract int Write(byte[] samples, int offset, int length);

    protected int GetFrameDuration()
    {
        long elapsed = _watch.ElapsedMilliseconds;
        int duration = FrameDuration;
        // The first frame after a start or a Clear takes FrameDuration unchanged.
        if (_nextDts != 0)
        {
            // Example with FrameDuration 33 and MaxFrameDuration 34: a frame expected at 33 ms
            // that arrives at 50 gives diff 17, so add is min(17, 1) = 1 and the duration is 34.
            // If it arrives at 28, diff is -5, Dts and _nextDts both move back by 5, and the
            // duration stays 33. With FrameDuration 40 and the default 34, no time is ever added.
            int diff = (int)(elapsed - _predictNextSmapleTime);
            if (diff < 0 || MaxFrameDuration == 0)
            {
                // Use elapsed time
                Dts += diff;
                _nextDts += diff;
            }
            else
            {
                if (diff > 0)
                {
                    // Add time to keep stream buffered
                    int add = Math.Min(diff, Math.Max(0, MaxFrameDuration - FrameDuration));
                    duration += add;
                }
            }
        }

        _predictNextSmapleTime = elapsed + duration;
        _nextDts += duration;
        return duration;
    }

    protected void Clear()
    {
        Initialized = false;
        Frames.Clear();
        Dts = _nextDts = 0;
        Sequence = 1;
        _predictNextSmapleTime = 0;
        _watch.Restart();
    }
}
