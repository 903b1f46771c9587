using Dratavo.DorriRo.LocationService.Framework.Geometry;
using Xunit;

namespace Backend.Tests.Location;

public class GeometryTests
{
    [Fact]
    public void Segment_distance_uses_projection_inside_and_nearest_end_outside()
    {
        var segment = new Segment2DF(new Point2DF(0, 0), new Point2DF(10, 0));

        Assert.Equal(3f, segment.DistanceTo(new Point2DF(5, 3)), 3);
        Assert.Equal(5f, segment.DistanceTo(new Point2DF(13, 4)), 3);
    }

    [Fact]
    public void Crossing_segments_meet_and_apart_ones_do_not()
    {
        var rising = new Segment2DF(new Point2DF(0, 0), new Point2DF(10, 10));

        var crossing = rising.IntersectsAt(new Segment2DF(new Point2DF(0, 10), new Point2DF(10, 0)));
        Assert.Equal(5f, crossing.X, 3);
        Assert.Equal(5f, crossing.Y, 3);
        Assert.Equal(Point2DF.None, rising.IntersectsAt(new Segment2DF(new Point2DF(20, 0), new Point2DF(30, -10))));
    }

    [Fact]
    public void Distinct_parallel_lines_do_not_meet() =>
        Assert.Equal(Point2DF.None, Line2DF.Vertical(1).IntersectsAt(Line2DF.Vertical(-1)));

    [Fact]
    public void Acceleration_of_x_equal_half_t_squared_is_one() =>
        Assert.Equal(1f, new TimedPoint2DF(2, 0, 2).Acceleration(new TimedPoint2DF(0.5f, 0, 1), new TimedPoint2DF(0, 0, 0)).X, 3);
}
