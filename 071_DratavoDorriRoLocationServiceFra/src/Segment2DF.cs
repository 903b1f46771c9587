using System;
using System.Diagnostics.CodeAnalysis;

namespace Dratavo.DorriRo.LocationService.Framework.Geometry;

/// <summary>
///     Represents a 2D segment, a line between two points.
///     Immutable, compares by value.
/// </summary>
/// <remarks>
///     <para>
///     Note that usage of float type leads to some level of imprecision.
///     </para>
/// </remarks>
public readonly struct Segment2DF : IEquatable<Segment2DF>, IFormattable
{
    /// <summary>
    ///     An immutable instance encoding absence of points.
    /// </summary>
    public static Segment2DF None { get; } = new(Point2DF.None, Point2DF.None);

    /// <summary>
    ///     Initializes the segment.
    /// </summary>
    /// <param name="a">A point, which coordinates do not exceed those of <paramref name="b" />.</param>
    /// <param name="b">A point, which coordinates are greater or equal to those of <paramref name="a" />.</param>
    public Segment2DF(Point2DF a, Point2DF b)
    {
        (A, B) = a.X < b.X || a.X.Equals(b.X) && a.Y < b.Y ? (a, b) : (b, a);
    }

    /// <summary>
    ///     Creates a line extending from a point with the angle.
    /// </summary>
    /// <param name="point">A starting point.</param>
    /// <param name="length">Segment length.</param>
    /// <param name="angle">Angle in radians. (PI/2 for the vertical line, PI for the horizontal one, 0.7853981633974483 -- PI/4 -- for the one on a bisector.)</param>
    public Segment2DF(Point2DF point, float length, float angle)
    {
        // The far endpoint lies length units from point along angle; the constructor then orders
        // the two endpoints.
        var (sin, cos) = MathF.SinCos(angle);
        var extreme = point.MoveTo(length * cos, length * sin);
        (A, B) = point.X < extreme.X || point.X.Equals(extreme.X) && point.Y < extreme.Y ? (point, extreme) : (extreme, point);
    }

    /// <summary>
    ///     Gets <see langword="true" /> if both <see cref="A" /> and <see cref="B" />
    ///     are finite, as per <see cref="Point2DF.IsFinite" />.
    /// </summary>
    public bool IsFinite => A.IsFinite && B.IsFinite;

    /// <summary>
    ///     Gets one side of the segment.
    /// </summary>
    public Point2DF A { get; }

    /// <summary>
    ///     Gets another side of the segment.
    /// </summary>
    public Point2DF B { get; }

    /// <summary>
    ///     Calculates a distance from a point to the segment.
    /// </summary>
    /// <param name="point">Some arbitrary point.</param>
    /// <returns>A distance from <paramref name="point" /> to the segment.</returns>
    public float DistanceTo(Point2DF point)
    {
        // The foot of the perpendicular is used only when it falls within the segment's bounds;
        // otherwise the nearer endpoint gives the distance.
        var projection = ToLine().Projection(point);
        // Example: segment (0,0)..(4,0) and point (6,3): the projection (6,0) is outside, so the
        // result is the distance to (4,0), about 3.61.
        return !CoreContains(projection) ? MathF.Min(point.DistanceTo(A), point.DistanceTo(B)) : projection.DistanceTo(point);
    }

    /// <summary>
    ///     Finds a crossing point of two segments.
    /// </summary>
    /// <param name="other">Another segment to check.</param>
    /// <returns>The coordinate of the crossing point if there is one, <see cref="Point2DF.None" /> otherwise.</returns>
    public Point2DF IntersectsAt(Segment2DF other)
    {
        // A zero-length segment has no direction, so it is treated as a point lying on the other
        // segment or not.
        if (A.Equals(B))
        {
            return A.DistanceTo(other) == 0 ? A : Point2DF.None;
        }

        var self = ToLine();
        var rest = other.ToLine();
        // Same determinant as Line2DF.IntersectsAt; non-zero means the supporting lines cross at
        // exactly one point.
        var denominator = self.A * rest.B - self.B * rest.A;
        if (denominator != 0)
        {
            var single = self.IntersectsAt(rest);
            // The crossing point of the lines counts only if it lies within both segments.
            return CoreContains(single) && other.CoreContains(single) ? single : Point2DF.None;
        }

        // Parallel case: if no endpoint lies within 0.0001 of the other segment, the segments are
        // on distinct lines or are collinear but disjoint.
        if (Math.Abs(A.DistanceTo(other)) > 0.0001f && Math.Abs(B.DistanceTo(other)) > 0.0001f && Math.Abs(DistanceTo(other.A)) > 0.0001f && Math.Abs(DistanceTo(other.B)) > 0.0001f)
        {
            return Point2DF.None;
        }

        // For overlapping collinear segments, the mean of the two middle sorted coordinates is the
        // centre of the overlap. Example: X values 0, 4, 2, 6 sort to 0, 2, 4, 6, giving X = 3.
        Span<float> linearX = [A.X, B.X, other.A.X, other.B.X];
        linearX.Sort();
        var x = (linearX[1] + linearX[2]) / 2;
        Span<float> linearY = [A.Y, B.Y, other.A.Y, other.B.Y];
        linearY.Sort();
        var y = (linearY[1] + linearY[2]) / 2;
        // The overlap centre must still fall inside both bounding boxes; otherwise the segments
        // only come near each other and None is returned.
        return x >= Math.Min(A.X, B.X) && x <= Math.Max(A.X, B.X)
                                       && x >= Math.Min(other.A.X, other.B.X) && x <= Math.Max(other.A.X, other.B.X)
                                       && y >= Math.Min(A.Y, B.Y) && y <= Math.Max(A.Y, B.Y)
                                       && y >= Math.Min(other.A.Y, other.B.Y) && y <= Math.Max(other.A.Y, other.B.Y)
            ? new Point2DF(x, y)
            : Point2DF.None;
    }

    /// <summary>
    ///     Finds a crossing point of the segment with a line.
    /// </summary>
    /// <param name="other">Line to check.</param>
    /// <returns>The coordinate of the crossing point if there is one, <see cref="Point2DF.None" /> otherwise.</returns>
    public Point2DF IntersectsAt(Line2DF other)
    {
        var single = ToLine().IntersectsAt(other);
        return CoreContains(single) ? single : Point2DF.None;
    }

    /// <summary>
    ///     Gets the angle of the segment.
    /// </summary>
    public float Angle => MathF.Atan2(B.Y - A.Y, B.X - A.X);

    /// <summary>
    ///     Gets the segment's length from <see cref="A" /> to <see cref="B" />.
    /// </summary>
    public float Length => A.DistanceTo(B);

    /// <summary>
    ///     Constructs a <see cref="Line2DF" /> that passes through both points of the segment.
    /// </summary>
    public Line2DF ToLine()
    {
        // With equal endpoints the two-point Line2DF constructor would get A = B = 0 and throw, so
        // a horizontal line through the point is used instead.
        return A.Equals(B) ? Line2DF.Horizontal(A.Y) : new Line2DF(A, B);
    }

    /// <inheritdoc />
    public static bool operator ==(Segment2DF left, Segment2DF right) => left.Equals(right);

    /// <inheritdoc />
    public static bool operator !=(Segment2DF left, Segment2DF right) => !left.Equals(right);

    /// <inheritdoc />
    public bool Equals(Segment2DF other) => A.Equals(other.A) && B.Equals(other.B);

    /// <inheritdoc />
    public override bool Equals(object? obj) => obj is Segment2DF segment && Equals(segment);

    /// <inheritdoc />
    public override int GetHashCode() => HashCode.Combine(A, B);

    /// <summary>
    /// A bounding-box test only, not an on-line test. Callers pass points already on the supporting
    /// line, such as projections or crossing points.
    /// </summary>
    private bool CoreContains(Point2DF point) =>
        (point.X >= A.X && point.X <= B.X || point.X >= B.X && point.X <= A.X)
        && (point.Y >= A.Y && point.Y <= B.Y || point.Y >= B.Y && point.Y <= A.Y);

    /// <inheritdoc />
    [ExcludeFromCodeCoverage(Justification = "Just a debug information; nothing to test")]
    public string ToString(string? format, IFormatProvider? formatProvider) =>
        $"[{A.ToString(format, formatProvider)} .. {B.ToString(format, formatProvider)}]";

    /// <inheritdoc />
    [ExcludeFromCodeCoverage(Justification = "Just a debug information; nothing to test")]
    public string ToString(string format) => $"[{A.ToString(format)} .. {B.ToString(format)}]";

    /// <inheritdoc />
    [ExcludeFromCodeCoverage(Justification = "Just a debug information; nothing to test")]
    public override string ToString() => ToString("F2", default);
}
