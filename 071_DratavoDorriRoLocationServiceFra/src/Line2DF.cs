using System;
using System.Diagnostics.CodeAnalysis;
using System.Text;

namespace Dratavo.DorriRo.LocationService.Framework.Geometry;

/// <summary>
///     Represents just an infinite 2D line, doesn't carries any data than
///     just the line. Immutable, compares by value.
/// </summary>
/// <remarks>
///     <para>
///     A math operations on non-finite lines can produce undefined results.
///     </para>
///     <para>
///     Note that usage of float type leads to some level of imprecision.
///     </para>
/// </remarks>
public readonly struct Line2DF : IEquatable<Line2DF>, IFormattable
{
    /// <summary>
    ///     A non-existing line with NaN slope and offset.
    /// </summary>
    public static readonly Line2DF None = new(float.NaN, float.NaN, float.NaN);

    /// <summary>
    ///     A line on the X axis (Y = 0)
    /// </summary>
    public static readonly Line2DF AxisX = Horizontal(0);

    /// <summary>
    ///     A line on the Y axis (X = 0)
    /// </summary>
    public static readonly Line2DF AxisY = Vertical(0);

    /// <summary>
    ///     Initializes the line.
    /// </summary>
    /// <param name="a">First parameter of the line: A * X + B * Y + C = 0.</param>
    /// <param name="b">Second parameter of the line: A * X + B * Y + C = 0.</param>
    /// <param name="c">Third parameter of the line: A * X + B * Y + C = 0.</param>
    public Line2DF(float a, float b, float c)
    {
        // Without A or B the equation names no line. NaN inputs pass this check because
        // comparisons with NaN are false, which is how None is built.
        if (a == 0f && b == 0f)
        {
            throw new ArgumentException("Both a and b can't be 0.", nameof(a));
        }

        // Coefficients are scaled by their L1 norm so that proportional equations give identical
        // A, B and C. Example: (2, -4, 6) has norm 12 and becomes (1/6, -1/3, 1/2); (-1, 2, -3) is
        // flipped to (1, -2, 3), has norm 6, and ends up the same.
        var length = MathF.Abs(a) + MathF.Abs(b) + MathF.Abs(c);
        // The sign is made canonical: A positive, or B positive when A is zero. Without this, (1,
        // 1, 1) and (-1, -1, -1) would compare unequal.
        if (a < 0f || a == 0f && b < 0f)
        {
            a = -a;
            b = -b;
            c = -c;
        }

        // Equals and GetHashCode depend on this normalization, so every constructor path must go
        // through it.
        A = a / length;
        B = b / length;
        C = c / length;
    }

    /// <summary>
    ///     Initializes the line.
    /// </summary>
    /// <param name="k">K-coefficient (<c>Y = k * X + b</c>).</param>
    /// <param name="b">Y-offset (<c>Y = k * X + b</c>).</param>
    public Line2DF(float k, float b)
        : this(k, -1f, b)
    {
    }

    /// <summary>
    ///     Initializes the line using two points.
    /// </summary>
    /// <param name="a">A point.</param>
    /// <param name="b">Another point.</param>
    /// <exception cref="ArgumentException">The line is undefined for particular <paramref name="a" /> and <paramref name="b" /> combination.</exception>
    public Line2DF(Point2DF a, Point2DF b)
        : this(a.Y - b.Y, b.X - a.X, a.Y * (a.X - b.X) + a.X * (b.Y - a.Y))
    {
    }

    /// <summary>
    ///     Initializes the line using one point and the angle.
    /// </summary>
    /// <param name="p">A point.</param>
    /// <param name="angle">Angle in radians. (PI/2 for the vertical line, PI for the horizontal one, 0.7853981633974483 -- PI/4 -- for the one on a bisector.)</param>
    public Line2DF(Point2DF p, float angle)
        : this(-MathF.Sin(angle), MathF.Cos(angle), p.X * MathF.Sin(angle) - p.Y * MathF.Cos(angle))
    {
    }

    /// <summary>
    ///     Creates a horizontal line (X-axis parallel) with just a Y coordinate.
    /// </summary>
    /// <param name="y">Y-offset.</param>
    public static Line2DF Horizontal(float y) => new(0, 1, -y);

    /// <summary>
    ///     Creates a vertical line (Y-axis parallel) with just a X coordinate.
    /// </summary>
    /// <param name="x">X-offset.</param>
    public static Line2DF Vertical(float x) => new(1, 0, -x);

    /// <summary>
    ///     Gets the line coefficient A.
    /// </summary>
    public float A { get; }

    /// <summary>
    ///     Gets the line coefficient B.
    /// </summary>
    public float B { get; }

    /// <summary>
    ///     Gets the line coefficient C.
    /// </summary>
    public float C { get; }

    /// <summary>
    ///     Gets the slope coefficient (<c>y = k * x + b</c>).
    /// </summary>
    public float Steep
    {
        get
        {
            // A vertical line has B = 0, so the quotient is ±infinity. Abs makes it always
            // +infinity; NaN stays NaN.
            var steep = -A / B;
            return float.IsFinite(steep) ? steep : MathF.Abs(steep);
        }
    }

    /// <summary>
    ///     Gets the offset (cut) coefficient (<c>y = k * x + b</c>).
    /// </summary>
    public float Offset
    {
        get
        {
            // Same convention as Steep: a vertical line gives +infinity instead of a signed
            // infinity.
            var offset = -C / B;
            return float.IsFinite(offset) ? offset : MathF.Abs(offset);
        }
    }

    /// <summary>
    ///     Calculates the Y, given X.
    /// </summary>
    /// <param name="x">X.</param>
    /// <returns>Y as per the line.</returns>
    public float Y(float x)
    {
        // For a vertical line B is 0, so the result is +infinity or NaN, never a negative
        // infinity.
        var y = (-C - A * x) / B;
        return float.IsFinite(y) ? y : MathF.Abs(y);
    }

    /// <summary>
    ///     Calculates the X, given Y.
    /// </summary>
    /// <param name="y">Y.</param>
    /// <returns>X as per the line.</returns>
    public float X(float y)
    {
        // For a horizontal line A is 0, so the result is +infinity or NaN.
        var x = (-C - B * y) / A;
        return float.IsFinite(x) ? x : MathF.Abs(x);
    }

    /// <summary>
    ///     Gets <see langword="true" /> if all of the line
    ///     coefficients are finite.
    /// </summary>
    public bool IsFinite => float.IsFinite(A) && float.IsFinite(B) && float.IsFinite(C);

    /// <summary>
    ///     Gets a coordinate of a 2D crossing point of two lines.
    /// </summary>
    /// <param name="other">Another line.</param>
    /// <returns>The coordinate if lines are not parallel, <see cref="Point2DF.None" /> otherwise.</returns>
    public Point2DF IntersectsAt(Line2DF other)
    {
        // The denominator is NaN whenever a coefficient is NaN, for example with None. It must be
        // caught here because NaN != 0 would otherwise take the crossing branch.
        var denominator = A * other.B - B * other.A;
        if (float.IsNaN(denominator))
        {
            return Point2DF.None;
        }

        // A zero denominator means the lines are parallel. When A, B and C also match exactly, a
        // point on this line is returned instead of None: the X-intercept when B is 0, otherwise
        // the Y-intercept.
        return denominator != 0
            ? new Point2DF((B * other.C - C * other.B) / denominator, (C * other.A - A * other.C) / denominator)
            : !A.Equals(other.A) || !B.Equals(other.B) || !C.Equals(other.C)
                ? Point2DF.None
                : B == 0
                    ? new Point2DF(-C / A, 0)
                    : new Point2DF(0, -C / B);
    }

    /// <summary>
    ///     Finds a crossing point of the line with the segment.
    /// </summary>
    /// <param name="segment">Line segment to check.</param>
    /// <returns>The coordinate of the crossing point if there is one, <see cref="Point2DF.None" /> otherwise.</returns>
    public Point2DF IntersectsAt(Segment2DF segment) => segment.IntersectsAt(this);

    /// <summary>
    ///     Creates a line orthogonal to a point (a perpendicular that goes through the point).
    /// </summary>
    /// <param name="point">Some point on the current line.</param>
    /// <returns>A new line, orthogonal (perpendicular) to the current line, and that goes through the point.</returns>
    public Line2DF Orthogonal(Point2DF point) => new(B, -A, A * point.Y - B * point.X);

    /// <summary>
    ///     Creates a parallel line going through the point.
    /// </summary>
    /// <param name="point">Some point not on the current line.</param>
    /// <returns>A new line, parallel to the current line, and going through the point.</returns>
    public Line2DF Parallel(Point2DF point) => new(A, B, -A * point.X - B * point.Y);

    /// <summary>
    ///     Calculates the distance from a point to the current line.
    /// </summary>
    /// <param name="point">Some point.</param>
    /// <returns>The distance.</returns>
    public float DistanceTo(Point2DF point) =>
        MathF.Abs(A * point.X + B * point.Y + C) / MathF.Sqrt(A * A + B * B);

    /// <summary>
    ///     Calculates a projection of a point onto the current line.
    /// </summary>
    /// <param name="point">Some point, may or may not be on the line.</param>
    /// <returns>A projection, which can be the point itself if it lies on the line.</returns>
    public Point2DF Projection(Point2DF point)
    {
        // An exact float test; points merely close to the line still go through the perpendicular
        // intersection, which gives nearly the same point.
        if (A * point.X + B * point.Y + C == 0)
        {
            return point;
        }

        // The perpendicular through the point meets this line at the foot of the perpendicular.
        var ortho = Orthogonal(point);
        return IntersectsAt(ortho);
    }

    /// <summary>
    ///     Checks if <paramref name="other" /> is located within the given
    ///     <paramref name="distance" /> to the current line.
    /// </summary>
    /// <param name="other">Some point.</param>
    /// <param name="distance">Limiting distance, between <c>0</c> and <see cref="float.PositiveInfinity" />.</param>
    /// <returns><see langword="true" />, if <paramref name="other" /> is within <paramref name="distance" />, <see langword="false" /> otherwise.</returns>
    public bool IsNear(Point2DF other, float distance) => DistanceTo(other) <= distance;

    /// <summary>
    ///     Calculates an angle in radians between the current line and
    ///     <paramref name="other" />.
    /// </summary>
    /// <param name="other">Another line.</param>
    /// <returns>Angle from <c>0</c> to <c>PI/2</c>.</returns>
    public float Angle(Line2DF other)
    {
        // The absolute value ignores line direction, so the angle stays within 0..PI/2.
        var cos = MathF.Abs(A * other.A + B * other.B) / MathF.Sqrt(A * A + B * B) /
                  MathF.Sqrt(other.A * other.A + other.B * other.B);
        // Rounding can push the cosine slightly above 1, where Acos would return NaN; clamping
        // yields 0 for parallel lines.
        return MathF.Acos(cos > 1 ? 1 : cos);
    }

    /// <summary>
    ///     Gets <see langword="true" /> if two lines are equal.
    /// </summary>
    /// <param name="left">A line to compare.</param>
    /// <param name="right">Another line to compare.</param>
    /// <returns><see langword="true" /> if <paramref name="left" /> equals <paramref name="right" /> (by <see cref="Equals(Line2DF)" />)</returns>
    public static bool operator ==(Line2DF left, Line2DF right) => left.Equals(right);

    /// <summary>
    ///     Gets <see langword="true" /> if two lines are not equal.
    /// </summary>
    /// <param name="left">A line to compare.</param>
    /// <param name="right">Another line to compare.</param>
    /// <returns><see langword="true" /> if <paramref name="left" /> doesn't equal <paramref name="right" /> (by <see cref="Equals(Line2DF)" />)</returns>
    public static bool operator !=(Line2DF left, Line2DF right) => !left.Equals(right);

    /// <inheritdoc />
    public bool Equals(Line2DF other) => A.Equals(other.A) && B.Equals(other.B) && C.Equals(other.C);

    /// <inheritdoc />
    public override bool Equals(object? obj) => obj is Line2DF line && Equals(line);

    /// <inheritdoc />
    public override int GetHashCode() => HashCode.Combine(A, B);

    /// <inheritdoc />
    [ExcludeFromCodeCoverage(Justification = "Just a debug information; nothing to test")]
    public string ToString(string? format, IFormatProvider? formatProvider)
    {
        // A NaN or infinite coefficient would print meaningless terms, so a fixed text is returned
        // instead.
        if (!IsFinite)
        {
            return "Non-existing line";
        }

        var builder = new StringBuilder();
        // Zero terms are omitted. When A is 0, the B term comes first and is written without a
        // leading sign.
        if (A != 0)
        {
            builder.Append($"{A.ToString(format, formatProvider)} * x");
        }

        // A is never negative after normalization, so only B and C need sign handling.
        if (B > 0)
        {
            builder.Append($"{(builder.Length > 0 ? " + " : "")}{B.ToString(format, formatProvider)} * y");
        }
        else if (B < 0)
        {
            builder.Append($"{(builder.Length > 0 ? " - " : "")}{MathF.Abs(B).ToString(format, formatProvider)} * y");
        }

        if (C > 0)
        {
            builder.Append($" + {C.ToString(format, formatProvider)}");
        }
        else if (C < 0)
        {
            builder.Append($" - {MathF.Abs(C).ToString(format, formatProvider)}");
        }

        // With A, B and C all zero after formatting, only " = 0" would remain, but the constructor
        // rejects A and B both being zero.
        builder.Append(" = 0");
        return builder.ToString();
    }

    /// <inheritdoc />
    [ExcludeFromCodeCoverage(Justification = "Just a debug information; nothing to test")]
    public string ToString(string format) => ToString(format, default);

    /// <inheritdoc />
    [ExcludeFromCodeCoverage(Justification = "Just a debug information; nothing to test")]
    public override string ToString() => ToString("F2", default);
}
