/*
 * Decides whether a new live-view result differs enough from the previous one to count as a
 * change, using the topic's SignificantChange threshold. Errors are compared before values.
 * Numbers use an absolute-difference threshold, location strings use distance, and other strings
 * change on any difference.
 */
using System;

using Application.Features.LiveView.Contracts.Incoming;
using Application.Features.LiveView.Contracts.Outgoing;

using Domain.ValueObjects;

namespace Application.Features.LiveView;

public sealed class SignificantChangeComparer : ISignificantChangeComparer
{
    private readonly TopicIn _topic;

    public SignificantChangeComparer(TopicIn topic)
    {
        this._topic = topic;
    }

    public bool Compare(LiveViewResult curr, LiveViewResult prev)
    {
        bool hasCurrError = curr.Error is not null;
        bool hasPrevError = prev.Error is not null;

        // Two errors are significant only when they differ. An error appearing or clearing is
        // always significant.
        if (hasCurrError)
        {
            if (hasPrevError)
            {
                return curr.Error != prev.Error;
            }

            return true;
        }

        if (hasPrevError)
        {
            return true;
        }

        // The variant is chosen from curr, and prev is read as the same variant, so both results
        // must hold the same type.
        return curr.Value.Match(
            _ => CompareStr(curr.Value.AsT0, prev.Value.AsT0),
            _ => CompareInt32(curr.Value.AsT1, prev.Value.AsT1),
            _ => CompareInt64(curr.Value.AsT2, prev.Value.AsT2),
            _ => CompareFloat32(curr.Value.AsT3, prev.Value.AsT3)
        );
    }

    private bool CompareFloat32(float a, float b)
    {
        // A difference equal to the threshold counts as significant. With threshold 5, 20 to 25 is
        // significant and 20 to 24 is not. A threshold of 0 makes every pair significant.
        return Math.Abs(b - a) >= _topic.SignificantChange;
    }

    private bool CompareInt32(int a, int b)
    {
        return Math.Abs(b - a) >= _topic.SignificantChange;
    }

    private bool CompareInt64(long a, long b)
    {
        return Math.Abs(b - a) >= _topic.SignificantChange;
    }

    private bool CompareStr(string a, string b)
    {
        // Topic id 0 holds location strings, so its threshold is applied as a distance between
        // parsed coordinates.
        if (_topic.TopicId.Value == 0)
        {
            return LocationCompare(a, b, _topic.SignificantChange);
        }

        return b != a;
    }

    private static bool LocationCompare(string locationA, string locationB, float tolerance)
    {
        // If either string fails to parse as a coordinate, the change is treated as not
        // significant.
        if (!Coordinate.TryParse(locationA, out var curr))
        {
            return false;
        }

        if (!Coordinate.TryParse(locationB, out var prev))
        {
            return false;
        }

        return curr.DistanceTo(ref prev) >= tolerance;
    }
}
