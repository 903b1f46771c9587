using System;
using NetTopologySuite.Geometries;

namespace Dratavo.DorriRo.LocationService.Framework.Core;

/// <summary>
/// A class that holds all the logic for performing coordinate conversions between euclidean and geo coordinate systems.  The
/// conversion is done according to two reference points, given in both geo (g1, g2) and euclidean (e1, e2) systems.
/// </summary>
public sealed class GeoCoordinateConverter
{
    /// <summary>
    /// A flag by default indicating whether the euclidean system must be left-oriented for floor orientation.
    /// </summary>
    public const bool IsLeftOrientedDefault = true;

    private double ScaleX { get; } = double.NaN;

    private double ScaleY { get; } = double.NaN;

    private double TranslateX { get; } = double.NaN;

    private double TranslateY { get; } = double.NaN;

    private double Angle { get; } = double.NaN;

    private Matrix2X3 Direct { get; }

    private Matrix2X3 Reverse { get; }

    private double ScaleFactor { get; }

    private double GpsOffsetX { get; }

    private double GpsOffsetY { get; }

    private double OffsetX { get; }

    private double OffsetY { get; }

    /// <summary>
    /// A flag showing whether the euclidean system must be left-oriented for floor orientation.
    /// </summary>
    public bool LeftOriented { get; }

    /// <summary>
    /// A constructor.  The operation is a pre-computation step, which should be done only once.
    /// </summary>
    /// <param name="g1">Bottom-left coordinate in geo system.</param>
    /// <param name="g2">Bottom-right coordinate in geo system.</param>
    /// <param name="e1">Bottom-left coordinate in euclidean system.</param>
    /// <param name="e2">Bottom-right coordinate in euclidean system.</param>
    /// <param name="leftOriented">Whether the euclidean system must be left-oriented for floor orientation.</param>
    public GeoCoordinateConverter(
        (double X, double Y) g1,
        (double X, double Y) g2,
        (double X, double Y) e1,
        (double X, double Y) e2,
        bool leftOriented = IsLeftOrientedDefault)
    {
        (LeftOriented, OffsetX, OffsetY) = (leftOriented, e1.X, e1.Y);
        (GpsOffsetX, GpsOffsetY) = g1;

        // Shift both systems so the first reference point becomes the origin: e1 and g1 are (0, 0)
        // from here on, keeping the arithmetic on small differences.
        e1 = (e1.X - OffsetX, e1.Y - OffsetY);
        e2 = (e2.X - OffsetX, e2.Y - OffsetY);

        g1 = (g1.X - GpsOffsetX, g1.Y - GpsOffsetY);
        g2 = (g2.X - GpsOffsetX, g2.Y - GpsOffsetY);

        var bigArrayOfThings = new[]
        {
                g1.X, g1.Y, g2.X, g2.Y,
                e1.X, e1.Y, e2.X, e2.Y
            };

        Span<double> bigArrayAsSpan = bigArrayOfThings;

        // A missing point arrives as NaN; any non-finite input leaves both matrices as None, so
        // IsFinite is false and every conversion yields NaN.
        foreach (var arrayElement in bigArrayAsSpan)
        {
            if (!double.IsFinite(arrayElement))
            {
                Direct = Matrix2X3.None;
                Reverse = Matrix2X3.None;

                return;
            }
        }

        // When left orientation is specified, the euclidean axes are swapped.
        if (LeftOriented)
        {
            // Both reference points are swapped so the input positions, swapped the same way in
            // ToGeoLocation, match them.
            e1 = Swap(e1);
            e2 = Swap(e2);
        }

        // Longitude distances shrink with the cosine of the latitude.
        ScaleFactor = Math.Cos(
            (g2.Y + g1.Y + 2 * GpsOffsetY)
            / 360
            * Math.PI);

        // ScaleFactor is the cosine of the two points' mean Y: (Y1 + Y2) / 360 * π is their
        // average in radians, e.g. both at 60 gives 0.5. The X difference is scaled by it before
        // measuring the geo distance.
        var distanceG = Math.Sqrt(
            ((g1.Y - g2.Y) * (g1.Y - g2.Y)) +
            ((g1.X - g2.X) * (g1.X - g2.X)) *
                    ScaleFactor * ScaleFactor);
        var distanceE = Math.Sqrt(
            ((e1.Y - e2.Y) * (e1.Y - e2.Y)) +
            ((e1.X - e2.X) * (e1.X - e2.X)));

        // Euclidean units per geo unit along Y; along X it is smaller by ScaleFactor. Identical
        // reference points give a zero or infinite scale, which the check after Direct turns into
        // None.
        ScaleY = distanceE / distanceG;
        ScaleX = ScaleY * ScaleFactor;

        // Angle rotates the euclidean reference direction onto the geo one, with geo X scaled so
        // both axes share a unit.
        var inverseAxialAngleE = Math.Atan2(e2.Y - e1.Y, e2.X - e1.X);
        var angularAxialAngleG = Math.Atan2(g2.Y - g1.Y, (g2.X * ScaleFactor) - (g1.X * ScaleFactor));
        Angle = angularAxialAngleG - inverseAxialAngleE;

        var (angularAxialAngleSinG, angularAxialAngleCosG) = Math.SinCos(Angle);

        // With e1 and g1 both at the origin these come out as zero; the real offsets are applied
        // in ToGeoLocation and ToOfficeLocation.
        TranslateX = -((e1.X * angularAxialAngleCosG) - (e1.Y * angularAxialAngleSinG) - g1.X);
        TranslateY = -((e1.X * angularAxialAngleSinG) + (e1.Y * angularAxialAngleCosG) - g1.Y);

        var matrixOfRotations = Matrix2X3.Rotate(Angle);
        var matrixOfScales = Matrix2X3.Scale(1 / ScaleX, 1 / ScaleY);
        var matrixOfTranslations = Matrix2X3.Translate(TranslateX, TranslateY);
        // Applied right to left: rotate, then scale to geo units, then translate.
        Direct = matrixOfTranslations * matrixOfScales * matrixOfRotations;

        // A singular or non-finite transform cannot be inverted, so both directions are marked
        // unusable together.
        if ((Direct.Determinant == 0) | !Direct.IsFinite)
        {
            Direct = Matrix2X3.None;
            Reverse = Matrix2X3.None;
        }
        else
        {
            // Undoes Direct step by step in reverse order: translate back, rescale, rotate by
            // -Angle.
            Reverse = Matrix2X3.Rotate(-Angle) * Matrix2X3.Scale(ScaleX, ScaleY) * Matrix2X3.Translate(-TranslateX, -TranslateY);
        }
    }

    /// <summary>
    /// A constructor taking the reference points as geometry points.  A missing point makes the converter non-finite.
    /// </summary>
    /// <param name="gps1">Bottom-left coordinate in geo system.</param>
    /// <param name="gps2">Bottom-right coordinate in geo system.</param>
    /// <param name="euclidean1">Bottom-left coordinate in euclidean system.</param>
    /// <param name="euclidean2">Bottom-right coordinate in euclidean system.</param>
    /// <param name="leftOriented">Whether the euclidean system must be left-oriented for floor orientation.</param>
    public GeoCoordinateConverter(Point? gps1, Point? gps2, Point? euclidean1, Point? euclidean2, bool leftOriented)
        : this(
            (gps1?.X ?? double.NaN, gps1?.Y ?? double.NaN),
            (gps2?.X ?? double.NaN, gps2?.Y ?? double.NaN),
            (euclidean1?.X ?? double.NaN, euclidean1?.Y ?? double.NaN),
            (euclidean2?.X ?? double.NaN, euclidean2?.Y ?? double.NaN),
            leftOriented)
    {
    }

    /// <summary>
    /// Given a position from the euclidean system, defined by x and z fields (if left-oriented is specified, x and z will get
    /// swapped), converts value into geo system (x, y).
    /// </summary>
    /// <param name="position"/>
    public (double X, double Y) ToGeoLocation((float X, float Z) position)
    {
        if (!IsFloatFinite(position))
        {
            return (double.NaN, double.NaN);
        }

        // Offsets are taken off before the swap, matching the unswapped e1 they were read from.
        var newPosition = Direct * (LeftOriented
            ? (position.Z - OffsetY, position.X - OffsetX) : (position.X - OffsetX, position.Z - OffsetY));

        // The pair returned has the geo Y component first and X second; ToOfficeLocation expects
        // the same order.
        return (newPosition.Y + GpsOffsetY, newPosition.X + GpsOffsetX);
    }

    /// <summary>
    /// Given a geo system coordinate (x, y), convert it into the euclidean system position.
    /// </summary>
    /// <param name="position"></param>
    public (float X, float Z) ToOfficeLocation((double X, double Y) position)
    {
        if (!IsDoubleFinite(position))
        {
            return (float.NaN, float.NaN);
        }

        // Reads Y first to match the order returned by ToGeoLocation.
        var newPosition = Reverse * (position.Y - GpsOffsetX, position.X - GpsOffsetY);
        var(x, y) = newPosition;

        if (LeftOriented)
        {
            (y, x) = (x, y);
        }

        // Offsets are added in double before narrowing, so float rounding happens once.
        return ((float)(x + OffsetX), (float)(y + OffsetY));
    }

    /// <summary>
    /// A flag indicating whether the converter was initialized successfully.
    /// </summary>
    public bool IsFinite => Direct.IsFinite && Reverse.IsFinite;

    private static (double X, double Y) Swap((double X, double Y) value) => (value.Y, value.X);

    private static bool IsFloatFinite((float X, float Y) point)
        => float.IsFinite(point.X) && float.IsFinite(point.Y);

    private static bool IsDoubleFinite((double X, double Y) coordinate)
        => double.IsFinite(coordinate.X) && double.IsFinite(coordinate.Y);

    private sealed record Matrix2X3
    {
        /// <summary>
        /// Every entry is NaN, so any product with None is NaN as well.
        /// </summary>
        internal static readonly Matrix2X3 None = new(double.NaN, double.NaN, double.NaN, double.NaN, double.NaN, double.NaN);

        private double A11 { get; }

        private double A12 { get; }

        private double A13 { get; }

        private double A21 { get; }

        private double A22 { get; }

        private double A23 { get; }

        public bool IsFinite => double.IsFinite(A11);

        internal double Determinant { get; }

        private Matrix2X3(double a11, double a12, double a13, double a21, double a22, double a23)
        {
            (A11, A12, A13, A21, A22, A23) = (a11, a12, a13, a21, a22, a23);
            // Only the 2×2 linear part decides invertibility; the translation column does not.
            Determinant = (A11 * A22) - (A12 * A21);
        }

        internal static Matrix2X3 Rotate(double angle)
        {
            var (sin, cos) = Math.SinCos(angle);
            return new Matrix2X3(cos, -sin, 0, sin, cos, 0);
        }

        internal static Matrix2X3 Scale(double scaleY, double scaleX)
        {
            return new Matrix2X3(scaleY, 0, 0, 0, scaleX, 0);
        }

        /// <param name="dx">Translation along the x axis</param>
        /// <param name="dy">Translation along the y axis</param>
        internal static Matrix2X3 Translate(double dx, double dy)
        {
            return new Matrix2X3(1, 0, dy, 0, 1, dx);
        }

        /// <summary>
        /// Affine transform: linear part times the vector, plus the translation column.
        /// </summary>
        private (double X, double Y) MultiplyVector((double X, double Y) vector)
            => (((A11 * vector.X) + (A12 * vector.Y)) + A13,
                ((A21 * vector.X) + (A22 * vector.Y)) + A23);

        /// <summary>
        /// The product applies matrix2 first and matrix1 second, treating both as 3×3 with an
        /// implicit last row (0, 0, 1).
        /// </summary>
        private static Matrix2X3 MultiplyMatrix(Matrix2X3 matrix1, Matrix2X3 matrix2)
        {
            return new Matrix2X3(
                (matrix1.A11 * matrix2.A11) + (matrix1.A12 * matrix2.A21),
                (matrix1.A11 * matrix2.A12) + (matrix1.A12 * matrix2.A22),
                (matrix1.A11 * matrix2.A13) + (matrix1.A12 * matrix2.A23) + matrix1.A13,
                (matrix1.A21 * matrix2.A11) + (matrix1.A22 * matrix2.A21),
                (matrix1.A21 * matrix2.A12) + (matrix1.A22 * matrix2.A22),
                (matrix1.A21 * matrix2.A13) + (matrix1.A22 * matrix2.A23) + matrix1.A23);
        }

        public static Matrix2X3 operator *(Matrix2X3 left, Matrix2X3 right) => MultiplyMatrix(left, right);

        public static (double X, double Y) operator *(Matrix2X3 matrix, (double X, double Y) vector) => matrix.MultiplyVector(vector);
    }
}
