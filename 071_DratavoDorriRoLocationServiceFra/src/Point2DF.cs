using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Numerics;
using System.Text.Json.Serialization;

namespace Dratavo.DorriRo.LocationService.Framework.Geometry;

/// <summary>
///     Represents a 2D point in the Cartesian coordinate system, or a position vector.
///     Immutable, compares by value, can be implicitly converted to / from
///     <see cref="ValueTuple{T1,T2}" /> and <see cref="Vector2" />,
///     can calculate an angle and a distance to another point.
/// </summary>
/// <remarks>
///     Only normal <c>struct</c> with <see cref="IEquatable{T}" /> and
///     traditional <see cref="ValueType.Equals(object)" />;
///     not <c>record struct</c> with similar semantics, because it
///     still requires language revision > 11.
///     Should be an initializable property of another DTO group like <c>record</c>, etc.
///     (This is uncomfortable.)
/// </remarks>
public readonly struct Point2DF : IEquatable<Point2DF>, IFormattable
{
    /// <summary>
    ///     A immutable instance encoding absence of coordinates.
    /// </summary>
    public static readonly Point2DF None = new(float.NaN, float.NaN);

    /// <summary>
    ///     A immutable instance encoding points located at origin.
    /// </summary>
    public static readonly Point2DF Zero = new(0, 0);

    /// <summary>
    ///     Initializes the point.
    /// </summary>
    /// <param name="x">Sets to <see cref="X" />.</param>
    /// <param name="y">Sets to <see cref="Y" />.</param>
    [JsonConstructor]
    public Point2DF(float x, float y)
    {
        X = x;
        Y = y;
    }

    /// <summary>
    ///     Initializes the point.
    /// </summary>
    /// <param name="point">A tuple from which <see cref="X" /> and <see cref="Y" /> will be taken.</param>
    public Point2DF((float X, float Y) point)
        : this(point.X, point.Y)
    {
    }

    /// <summary>
    ///     Initializes the point.
    /// </summary>
    /// <param name="point">A vector from which <see cref="X" /> and <see cref="Y" /> will be taken.</param>
    public Point2DF(Vector2 point)
        : this(point.X, point.Y)
    {
    }

    /// <summary>
    ///     Splits the point into its coordinates.
    /// </summary>
    /// <param name="x">Sets to <see cref="X" />.</param>
    /// <param name="y">Sets to <see cref="Y" />.</param>
    public void Deconstruct(out float x, out float y)
    {
        x = X;
        y = Y;
    }

    /// <summary>
    ///     Creates a new instance in the polar coordinate system, which will be converted
    ///     immediately to its <see cref="X" /> and <see cref="Y" />.
    /// </summary>
    /// <param name="r">A distances between <c>0</c> and <see cref="float.PositiveInfinity" />.</param>
    /// <param name="fi">An angle from <c>0</c> to <c>2 * Math.PI</c>.</param>
    /// <remarks>
    ///     To enforce special intent, <see cref="Point2DF" /> doesn't
    ///     have a separate set of constructors with automatic inference
    ///     of polar / Cartesian systems.
    /// </remarks>
    public static Point2DF FromPolar(float r, float fi)
    {
        // Example: r = 2, fi = PI/2 gives about (0, 2); float rounding leaves a tiny non-zero X.
        var (sin, cos) = MathF.SinCos(fi);
        return new Point2DF(r * cos, r * sin);
    }

    /// <summary>
    ///     Gets X coordinate (abscissa).
    /// </summary>
    public float X { get; init; }

    /// <summary>
    ///     Gets Y coordinate (ordinate).
    /// </summary>
    public float Y { get; init; }

    /// <summary>
    ///     Gets a distance from the origin to the point.
    ///     Will always be greater than or equal to <c>0</c> because
    ///     it is based on Pythagoras theorem (<c>sqrt(x * x + y * y)</c>), although
    ///     in particular edge case it may be very imprecise.
    /// </summary>
    /// <returns>A distance between <c>0</c> and <see cref="float.PositiveInfinity" />.</returns>
    [JsonIgnore]
    public float R => MathF.Sqrt(X * X + Y * Y);

    /// <summary>
    ///     Gets an angle between X-axis and the point, measured from
    ///     positive X counter-clockwise.
    /// </summary>
    /// <returns>An angle from <c>PI</c> to <c>-PI</c>.</returns>
    [JsonIgnore]
    public float Fi => MathF.Atan2(Y, X);

    /// <summary>
    ///     Gets <see langword="true" /> if <see cref="X" /> and <see cref="Y" />
    ///     are finite, i.e. not <see cref="float.NaN" />, <see cref="float.PositiveInfinity" />
    ///     or <see cref="float.NegativeInfinity" />. If any of them are not,
    ///     the location is undefined.
    /// </summary>
    [JsonIgnore]
    public bool IsFinite => float.IsFinite(X) && float.IsFinite(Y);

    /// <summary>
    ///     Calculates an angle between X-axis and another point, <paramref name="other" />, counter-clockwise.
    /// </summary>
    /// <param name="other">Another point.</param>
    /// <returns>An angle from <c>PI</c> to <c>-PI</c>.</returns>
    public float AngleTo(Point2DF other) => MathF.Atan2(other.Y - Y, other.X - X);

    /// <summary>
    ///     Calculates a distance between two points.
    /// </summary>
    /// <param name="other">Another point.</param>
    /// <returns>A distance between <c>0</c> and <see cref="float.PositiveInfinity" />.</returns>
    public float DistanceTo(Point2DF other) =>
        MathF.Sqrt((X - other.X) * (X - other.X) + (Y - other.Y) * (Y - other.Y));

    /// <summary>
    ///     Calculates a distance between the point and a line.
    /// </summary>
    /// <param name="line">A line.</param>
    /// <returns>A distance between <c>0</c> and <see cref="float.PositiveInfinity" />.</returns>
    public float DistanceTo(Line2DF line) =>
        MathF.Abs(line.A * X + line.B * Y + line.C) / MathF.Sqrt(line.A * line.A + line.B * line.B);

    /// <summary>
    ///     Calculates a distance between the point and a segment.
    /// </summary>
    /// <param name="segment">A segment.</param>
    /// <returns>A distance between <c>0</c> and <see cref="float.PositiveInfinity" />.</returns>
    public float DistanceTo(Segment2DF segment) => segment.DistanceTo(this);

    /// <summary>
    ///     Checks if <paramref name="other" /> is located within the given
    ///     <paramref name="distance" /> to the point.
    /// </summary>
    /// <param name="other">Some point.</param>
    /// <param name="distance">Limiting distance, between <c>0</c> and <see cref="float.PositiveInfinity" />.</param>
    /// <returns><see langword="true" />, if <paramref name="other" /> is within <paramref name="distance" />, <see langword="false" /> otherwise.</returns>
    /// <remarks>Marginally faster than <see cref="DistanceTo(Point2DF)" /> because doesn't calculate <see cref="MathF.Sqrt(float)" />.</remarks>
    public bool IsNear(Point2DF other, float distance) =>
        ((X - other.X) * (X - other.X) + (Y - other.Y) * (Y - other.Y)) <= distance * distance;

    /// <summary>
    ///     Checks if the point is located within the given
    ///     <paramref name="distance" /> to the point.
    /// </summary>
    /// <param name="line">Some line.</param>
    /// <param name="distance">Limiting distance, between <c>0</c> and <see cref="float.PositiveInfinity" />.</param>
    /// <returns><see langword="true" />, if <paramref name="line" /> is within <paramref name="distance" />, <see langword="false" /> otherwise.</returns>
    public bool IsNear(Line2DF line, float distance) => line.DistanceTo(this) <= distance;

    /// <summary>
    ///     Creates a new instance by shifting <see cref="X" /> and <see cref="Y" /> of this instance.
    /// </summary>
    /// <param name="deltaX">A delta for <see cref="X" />.</param>
    /// <param name="deltaY">A delta for <see cref="Y" />.</param>
    /// <returns>A new instance.</returns>
    public Point2DF MoveTo(float deltaX, float deltaY) => new(X + deltaX, Y + deltaY);

    /// <summary>
    ///     Creates a new instance by shifting <see cref="X" /> and <see cref="Y" /> of this instance,
    ///     given a distance from <see cref="X" />, <see cref="Y" /> to <see cref="X" /> + <c><paramref name="deltaR" /> * Math.Cos(<paramref name="fi" />)</c>.
    ///     and <see cref="Y" /> + <c><paramref name="deltaR" /> * Math.Sin(<paramref name="fi" />)</c>, respectively.
    /// </summary>
    /// <returns>A new instance.</returns>
    public Point2DF MoveToPolar(float deltaR, float fi)
    {
        // Same polar step as FromPolar, applied relative to this point instead of the origin.
        var (sin, cos) = MathF.SinCos(fi);
        return new Point2DF(X + deltaR * cos, Y + deltaR * sin);
    }

    /// <summary>
    ///     Checks if the current point is located within the polygon.
    /// </summary>
    /// <param name="polygon">A polygon, without <paramref name="polygon" />[0] == <paramref name="polygon" />[^1].</param>
    /// <returns><see langword="true" /> if the point lies within the polygon, <see langword="false" /> otherwise.</returns>
    /// <exception cref="ArgumentNullException"><paramref name="polygon" /> is <see langword="null" />.</exception>
    public bool Within(IEnumerable<Point2DF> polygon)
    {
        // Throws before any enumeration, so a null polygon never reaches the iterator.
        ArgumentNullException.ThrowIfNull(polygon);
        // Lists use the indexed path, which avoids the Circular iterator and starts from the last
        // vertex directly.
        if (polygon is IReadOnlyList<Point2DF> list)
        {
            return CoreWithin(list);
        }

        // Winding-number test: an upward edge with the point on its left adds 1, a downward edge
        // with the point on its right subtracts 1. A non-zero total means inside, which also holds
        // for self-overlapping polygons.
        var count = 0;
        foreach (var (p1, p2) in Circular(polygon))
        {
            // The half-open rule (p1.Y <= Y, p2.Y > Y) counts a vertex lying exactly on the
            // horizontal ray only once across its two edges.
            if (p1.Y <= Y)
            {
                if (p2.Y > Y && IsLeft(p1, p2, this) > 0)
                {
                    count++;
                }
            }
            else if (p2.Y <= Y && IsLeft(p1, p2, this) < 0)
            {
                count--;
            }
        }

        // An empty sequence yields no edges, so the count stays 0 and the result is false.
        return count != 0;

        // Sign of the cross product of a->b and a->c: positive when c is left of a->b, 0 when
        // collinear. Collinear points never change the count.
        static int IsLeft(Point2DF a, Point2DF b, Point2DF c) => MathF.Sign((b.X - a.X) * (c.Y - a.Y) - (c.X - a.X) * (b.Y - a.Y));
    }

    /// <summary>
    ///     Gets <see langword="true" /> if two points are equal.
    /// </summary>
    /// <param name="left">A point to compare.</param>
    /// <param name="right">Another point to compare.</param>
    /// <returns><see langword="true" /> if <paramref name="left" /> equals <paramref name="right" /> (by <see cref="Equals(Point2DF)" />)</returns>
    public static bool operator ==(Point2DF left, Point2DF right) => left.Equals(right);

    /// <summary>
    ///     Gets <see langword="true" /> if two points are not equal.
    /// </summary>
    /// <param name="left">A point to compare.</param>
    /// <param name="right">Another point to compare.</param>
    /// <returns><see langword="true" /> if <paramref name="left" /> doesn't equal <paramref name="right" /> (by <see cref="Equals(Point2DF)" />)</returns>
    public static bool operator !=(Point2DF left, Point2DF right) => !left.Equals(right);

    /// <summary>
    ///     An implicit converter from <see cref="ValueTuple{T1,T2}" /> to <see cref="Point2DF" />.
    /// </summary>
    /// <param name="point">A tuple from which <see cref="X" /> and <see cref="Y" /> will be taken.</param>
    [SuppressMessage("Style", "IDE0090:Use \'new(...)\'", Justification = "Implicit operator with explicit name")]
    public static implicit operator Point2DF((float X, float Y) point) => new(point);

    /// <summary>
    ///     An implicit deconstructor to <see cref="ValueTuple{T1,T2}" /> from <see cref="Point2DF" />.
    /// </summary>
    [SuppressMessage("Style", "IDE0090:Use \'new(...)\'", Justification = "Implicit operator with explicit name")]
    public static implicit operator (float X, float Y)(Point2DF point) => new(point.X, point.Y);

    /// <summary>
    ///     An implicit converter from <see cref="Vector2" /> to <see cref="Point2DF" />.
    /// </summary>
    /// <param name="point">A vector from which <see cref="X" /> and <see cref="Y" /> will be taken.</param>
    [SuppressMessage("Style", "IDE0090:Use \'new(...)\'", Justification = "Implicit operator with explicit name")]
    public static implicit operator Point2DF(Vector2 point) => new(point);

    /// <inheritdoc />
    public bool Equals(Point2DF other) => X.Equals(other.X) && Y.Equals(other.Y);

    /// <inheritdoc />
    public override bool Equals(object? obj) => obj is Point2DF point && Equals(point);

    /// <inheritdoc />
    public override int GetHashCode() => HashCode.Combine(X, Y);

    /// <inheritdoc />
    [ExcludeFromCodeCoverage(Justification = "Just a debug information; nothing to test")]
    public string ToString(string? format, IFormatProvider? formatProvider) =>
        IsFinite ? $"X : {X.ToString(format, formatProvider)}; Y : {Y.ToString(format, formatProvider)}" : "NA";

    /// <inheritdoc />
    [ExcludeFromCodeCoverage(Justification = "Just a debug information; nothing to test")]
    public string ToString(string format) => IsFinite ? $"X : {X.ToString(format)}; Y : {Y.ToString(format)}" : "NA";

    /// <inheritdoc />
    [ExcludeFromCodeCoverage(Justification = "Just a debug information; nothing to test")]
    public override string ToString() => ToString("F2", default);

    /// <summary>
    /// Yields consecutive vertex pairs plus the closing pair. Example: [a, b, c] gives (a, b), (b,
    /// c), (c, a); a single point yields (p, p). A repeated closing vertex only adds a zero-length
    /// edge, which can never satisfy both Y tests and so never counts.
    /// </summary>
    private static IEnumerable<(T P1, T P2)> Circular<T>(IEnumerable<T> source)
    {
        // The using disposes the enumerator even when the caller stops iterating early.
        using var en = source.GetEnumerator();
        if (!en.MoveNext())
        {
            yield break;
        }

        // The first vertex is kept so the closing edge back to it can be yielded after the loop.
        var prior = en.Current;
        var first = prior;
        while (en.MoveNext())
        {
            yield return (prior, en.Current);
            prior = en.Current;
        }

        yield return (prior, first);
    }

    private bool CoreWithin(IReadOnlyList<Point2DF> polygon)
    {
        // Without this check, polygon[^1] would throw on an empty list.
        if (polygon.Count == 0)
        {
            return false;
        }

        var count = 0;
        // Starting from the last vertex makes the closing edge (last, first) the first one
        // processed, so no extra pair is needed.
        var p1 = polygon[^1];
        foreach (var p2 in polygon)
        {
            if (p1.Y <= Y)
            {
                if (p2.Y > Y && IsLeft(p1, p2, this) > 0)
                {
                    count++;
                }
            }
            else if (p2.Y <= Y && IsLeft(p1, p2, this) < 0)
            {
                count--;
            }

            // The current vertex becomes the start of the next edge.
            p1 = p2;
        }

        return count != 0;

        // Same orientation test as in Within; the two loops must stay consistent.
        static int IsLeft(Point2DF a, Point2DF b, Point2DF c) => MathF.Sign((b.X - a.X) * (c.Y - a.Y) - (c.X - a.X) * (b.Y - a.Y));
    }
}
