/*
 * Collects the byte segments that make up one MP4 sample, adding up their size and recording
 * whether any segment was flagged as a key frame. The flag getters derive their per-sample values
 * only from that key-frame state, and the rest are fixed at 0.
 */
using System;
using System.Collections.Generic;

namespace Dratavo.DorriRo.VideoAgent.RTSP.Implementation.MP4;

public sealed class Mp4Frame
{
    public ICollection<ArraySegment<byte>> Samples { get; } = new List<ArraySegment<byte>>();
    public int IsLeading
    {
        get
        {
            return 0;
        }
    }

    public int IsDependedOn
    {
        get
        {
            return 0;
        }
    }

    public int HasRedundancy
    {
        get
        {
            return 0;
        }
    }

    public int DegradPrio
    {
        get
        {
            return 0;
        }
    }

    public int IsNonSync
    {
        get
        {
            // Key frames report 0 here and 2 from DependsOn, while other frames report 1 from
            // both.
            return (byte)(IsKeyFrame ? 0 : 1);
        }
    }

    public int DependsOn
    {
        get
        {
            return (byte)(IsKeyFrame ? 2 : 1);
        }
    }

    public int Cts
    {
        get;
        set;
    }

    public bool IsKeyFrame
    {
        get;
        private set;
    }

    public int Size
    {
        get;
        private set;
    }

    public int Duration
    {
        get;
        set;
    }

    public void AddSample(ArraySegment<byte> sample, bool isKeyFrame = false)
    {
        // The segment itself is stored, not its bytes, so its array must stay unchanged until the
        // frame is written.
        Size += sample.Count;
        Samples.Add(sample);
        // Once any segment sets the key-frame flag, it stays set until Clear.
        IsKeyFrame = IsKeyFrame || isKeyFrame;
    }

    public void Clear()
    {
        IsKeyFrame = false;

        Size = 0;
        Samples.Clear();
    }
}
