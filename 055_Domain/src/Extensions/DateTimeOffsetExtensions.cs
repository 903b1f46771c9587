/*
 * Snaps a timestamp to period boundaries counted from the Unix epoch in UTC. LeftPeriod is built
 * from RightPeriod, and WithinTolerance checks whether two instants are close.
 */
namespace Domain.Extensions;

public static class DateTimeOffsetExtensions
{
    public static (TimeSpan TimeSpan, DateTimeOffset DateTimeOffset) RightPeriod(this DateTimeOffset offset, TimeSpan period)
    {
        if (period == TimeSpan.Zero || period.TotalMinutes <= 0)
        {
            return (period, offset);
        }

        // For example, at Unix second 1000 with a 300-second period: ceil(1000/300) is 4, and 4
        // times 300 gives a boundary at 1200, which is 200 seconds ahead.
        var rightPeriod = DateTimeOffset.FromUnixTimeSeconds(
            ((int)Math.Ceiling(offset.ToUniversalTime().ToUnixTimeSeconds() / period.TotalSeconds) *
             (int)Math.Ceiling(period.TotalSeconds)));

        // ToUnixTimeSeconds drops sub-second parts, so an instant on or just past a boundary moves
        // to the next boundary.
        if (rightPeriod <= offset)
        {
            rightPeriod = rightPeriod.Add(period);
        }
        
        return (rightPeriod.Subtract(offset), rightPeriod.ToOffset(offset.Offset));
    }

    public static (TimeSpan TimeSpan, DateTimeOffset DateTimeOffset) LeftPeriod(this DateTimeOffset offset, TimeSpan period)
    {
        var rightPeriod = offset.RightPeriod(period).DateTimeOffset;
        var leftPeriod = rightPeriod.Subtract(period.Multiply(1));

        return (leftPeriod.Subtract(offset), leftPeriod);
    }

    public static bool WithinTolerance(this DateTimeOffset offset, DateTimeOffset other, TimeSpan tolerance)
    {
        return offset - tolerance <= other && other <= offset + tolerance;
    }
}
