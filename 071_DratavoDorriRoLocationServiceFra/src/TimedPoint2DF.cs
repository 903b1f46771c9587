using System;
using System.Diagnostics.CodeAnalysis;
using System.Numerics;

namespace Dratavo.DorriRo.LocationService.Framework.Geometry;

/// <summary>
///     Represents a 2D point in the Cartesian coordinate system, or a position vector.
///     Immutable, compares by value, can be implicitly converted from
///     <see cref="ValueTuple{T1,T2,T3}" />.
/// </summary>
public readonly struct TimedPoint2DF : IEquatable<TimedPoint2DF>, IFormattable
{
    /// <summary>
    ///     An immutable instance encoding absence of coordinates, without defined time.
    /// </summary>
    public static readonly TimedPoint2DF None = new(Point2DF.None, 0);

    /// <summary>
    ///     Initializes the point.
    /// </summary>
    /// <param name="x">Sets to <see cref="Point" />.<see cref="Point2DF.X"/>.</param>
    /// <param name="y">Sets to <see cref="Point" />.<see cref="Point2DF.Y"/>.</param>
    /// <param name="at">Sets to <see cref="At" />.</param>
    public TimedPoint2DF(float x, float y, long at)
        : this(new Point2DF(x, y), at)
    {
    }

    /// <summary>
    ///     Initializes the point.
    /// </summary>
    /// <param name="point">Sets to <see cref="Point" />.</param>
    /// <param name="at">Sets to <see cref="At" />.</param>
    public TimedPoint2DF(Point2DF point, long at)
    {
        // No check of At is done, so negative or zero timestamps are stored as given.
        Point = point;
        At = at;
    }

    /// <summary>
    ///     Initializes the point.
    /// </summary>
    /// <param name="point">Sets to <see cref="Point" />.</param>
    /// <param name="at">Sets to <see cref="At" />.</param>
    public TimedPoint2DF(Point2DF point, DateTimeOffset at)
        : this(point, at.ToUnixTimeMilliseconds())
    {
    }

    /// <summary>
    ///     Initializes the point.
    /// </summary>
    /// <param name="point">Sets to <see cref="Point" />.</param>
    public TimedPoint2DF(Point2DF point)
        : this(point, DateTimeOffset.UtcNow)
    {
    }

    /// <summary>
    ///     Splits the point into its coordinates.
    /// </summary>
    /// <param name="point">Is set to <see cref="Point" />.</param>
    /// <param name="at">Is set to <see cref="At" />.</param>
    public void Deconstruct(out Point2DF point, out long at)
    {
        point = Point;
        at = At;
    }

    /// <summary>
    ///     Splits the point into its coordinates.
    /// </summary>
    /// <param name="x">Is set to <see cref="Point" />.<see cref="Point2DF.X"/>.</param>
    /// <param name="y">Is set to <see cref="Point" />.<see cref="Point2DF.Y"/>.</param>
    /// <param name="at">Is set to <see cref="At" />.</param>
    public void Deconstruct(out float x, out float y, out long at)
    {
        x = Point.X;
        y = Point.Y;
        at = At;
    }

    /// <summary>
    ///     Calculates a next point for this point, predicting its movement
    ///     along <paramref name="velocity" /> over time.
    /// </summary>
    /// <param name="velocity">A movement vector.</param>
    /// <param name="time">A number of milliseconds from <see cref="At" />.</param>
    /// <returns>A predicted point.</returns>
    public TimedPoint2DF Next(Vector2 velocity, long time) =>
        new(Point.X + velocity.X * time, Point.Y + velocity.Y * time, At + time);

    /// <summary>
    ///     Calculates a next point for this point, predicting its movement
    ///     along <paramref name="velocity" /> over time with <paramref name="acceleration" />.
    /// </summary>
    /// <param name="velocity">A movement vector.</param>
    /// <param name="acceleration">An acceleration vector.</param>
    /// <param name="time">A number of milliseconds from <see cref="At" />.</param>
    /// <returns>A predicted point.</returns>
    public TimedPoint2DF Next(Vector2 velocity, Vector2 acceleration, long time) =>
        new(Point.X + velocity.X * time + acceleration.X * time * time / 2,
            Point.Y + velocity.Y * time + acceleration.Y * time * time / 2,
            At + time);

    /// <summary>
    ///     Gets the coordinates.
    /// </summary>
    public Point2DF Point { get; init; }

    /// <summary>
    ///     Gets Unix epoch in milliseconds at which the coordinates were measured.
    /// </summary>
    public long At { get; init; }

    /// <summary>
    ///     Delegates an evaluation to <see cref="Point2DF.IsFinite" />.
    /// </summary>
    public bool IsFinite => Point.IsFinite;

    /// <summary>
    ///     Wraps <see cref="At" /> to <see cref="DateTime" /> instance.
    /// </summary>
    public DateTime DateTime => DateTime.UnixEpoch.AddMilliseconds(At);

    /// <summary>
    ///     Wraps <see cref="At" /> to <see cref="DateTimeOffset" /> instance.
    /// </summary>
    public DateTimeOffset DateTimeOffset => DateTimeOffset.FromUnixTimeMilliseconds(At);

    /// <summary>
    ///     Calculates a velocity, which is the vector of how fast the object is moving now.
    /// </summary>
    /// <param name="prior">Previous position.</param>
    /// <returns>A vector of this moment.</returns>
    public Vector2 Velocity(TimedPoint2DF prior) => new((prior.Point.X - Point.X) / (prior.At - At),
        (prior.Point.Y - Point.Y) / (prior.At - At));

    /// <summary>
    ///     Calculates an acceleration, which is the vector of how fast the object is accelerating now.
    /// </summary>
    /// <param name="prior">Previous position.</param>
    /// <param name="beforePrior">Position before the <paramref name="prior" />, i.e. penultimate.</param>
    /// <returns>A vector of this moment.</returns>
    public Vector2 Acceleration(TimedPoint2DF prior, TimedPoint2DF beforePrior)
    {
        // Timestamps are milliseconds, so velocities are in coordinate units per millisecond.
        // Equal timestamps divide by zero and give infinity or NaN. Example: (0,0) at 1000 to
        // (10,0) at 1500 gives 0.02 per ms.
        var velocityX2 = (Point.X - prior.Point.X) / (At - prior.At);
        var velocityY2 = (Point.Y - prior.Point.Y) / (At - prior.At);
        // The earlier velocity over the interval from beforePrior to prior.
        var velocityX1 = (prior.Point.X - beforePrior.Point.X) / (prior.At - beforePrior.At);
        var velocityY1 = (prior.Point.Y - beforePrior.Point.Y) / (prior.At - beforePrior.At);
        // The velocity change is divided by the gap between the two interval midpoints, which is
        // half the span from beforePrior to now.
        var timeDelta = (At - beforePrior.At) / 2f;
        return new Vector2((velocityX2 - velocityX1) / timeDelta, (velocityY2 - velocityY1) / timeDelta);
    }

    /// <summary>
    ///     An implicit converter from <c>(float,float,long)</c> to <see cref="TimedPoint2DF" />.
    /// </summary>
    [SuppressMessage("Style", "IDE0090:Use \'new(...)\'", Justification = "Implicit operator with explicit name")]
    public static implicit operator TimedPoint2DF((float X, float Y, long At) point) =>
        new(point.X, point.Y, point.At);

    /// <summary>
    ///     An implicit converter from <c>(float,float,DateTime)</c> to <see cref="TimedPoint2DF" />.
    /// </summary>
    [SuppressMessage("Style", "IDE0090:Use \'new(...)\'", Justification = "Implicit operator with explicit name")]
    public static implicit operator TimedPoint2DF((float X, float Y, DateTime At) point) =>
        new((point.X, point.Y), point.At);

    /// <summary>
    ///     An implicit converter from <c>(float,float,DateTimeOffset)</c> to <see cref="TimedPoint2DF" />.
    /// </summary>
    [SuppressMessage("Style", "IDE0090:Use \'new(...)\'", Justification = "Implicit operator with explicit name")]
    public static implicit operator TimedPoint2DF((float X, float Y, DateTimeOffset At) point) =>
        new((point.X, point.Y), point.At);

    /// <summary>
    ///     Gets <see langword="true" /> if two points are equal.
    /// </summary>
    /// <param name="left">A point to compare.</param>
    /// <param name="right">Another point to compare.</param>
    /// <returns><see langword="true" /> if <paramref name="left" /> equals <paramref name="right" /> (by <see cref="Equals(TimedPoint2DF)" />)</returns>
    public static bool operator ==(TimedPoint2DF left, TimedPoint2DF right) => left.Equals(right);

    /// <summary>
    ///     Gets <see langword="true" /> if two points are not equal.
    /// </summary>
    /// <param name="left">A point to compare.</param>
    /// <param name="right">Another point to compare.</param>
    /// <returns><see langword="true" /> if <paramref name="left" /> doesn't equal <paramref name="right" /> (by <see cref="Equals(TimedPoint2DF)" />)</returns>
    public static bool operator !=(TimedPoint2DF left, TimedPoint2DF right) => !left.Equals(right);

    /// <inheritdoc />
    public bool Equals(TimedPoint2DF other) => At == other.At && Point.Equals(other.Point);

    /// <inheritdoc />
    public override bool Equals(object? obj) => obj is TimedPoint2DF point && Equals(point);

    /// <inheritdoc />
    public override int GetHashCode() => HashCode.Combine(Point, At);

    /// <inheritdoc />
    [ExcludeFromCodeCoverage(Justification = "Just a debug information; nothing to test")]
    public string ToString(string? format, IFormatProvider? formatProvider)
    {
        // The format is split at the first ',', ';' or '/' into a coordinate part and a date part.
        // The limit of 2 lets the date part contain those characters. Example: "F2/dd.MM.yyyy"
        // gives "F2" and "dd.MM.yyyy"; null or empty falls back to "G" for both.
        var formats = format?.Split(new[] { ',', ';', '/' }, 2, StringSplitOptions.RemoveEmptyEntries) ?? [];
        var coordinateFormat = formats.Length > 0 ? formats[0] : "G";
        var dateTimeFormat = formats.Length > 1 ? formats[1] : "G";
        // DateTime is built from UnixEpoch and therefore has UTC kind; non-finite points print
        // "NA" regardless of At.
        return IsFinite
            ? $"{Point.ToString(coordinateFormat, formatProvider)} at {DateTime.ToString(dateTimeFormat, formatProvider)}"
            : "NA";
    }

    /// <inheritdoc />
    [ExcludeFromCodeCoverage(Justification = "Just a debug information; nothing to test")]
    public string ToString(string format)
    {
        // Same format splitting as the two-argument overload, without a format provider.
        var formats = format?.Split(new[] { ',', ';', '/' }, 2, StringSplitOptions.RemoveEmptyEntries) ?? [];
        var coordinateFormat = formats.Length > 0 ? formats[0] : "G";
        var dateTimeFormat = formats.Length > 1 ? formats[1] : "G";
        return IsFinite ? $"{Point.ToString(coordinateFormat)} at {DateTime.ToString(dateTimeFormat)}" : "NA";
    }

    /// <inheritdoc />
    [ExcludeFromCodeCoverage(Justification = "Just a debug information; nothing to test")]
    public override string ToString() => ToString("F2/dd.MM.yyyy HH:mm:ss '(UTC)'", default);
}
