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
        var horizontal = new Segment2DF(new Point2DF(0, 0), new Point2DF(10, 0));

        Assert.Equal(new Point2DF(5, 0), horizontal.IntersectsAt(new Segment2DF(new Point2DF(5, -5), new Point2DF(5, 5))));
        Assert.Equal(Point2DF.None, horizontal.IntersectsAt(new Segment2DF(new Point2DF(20, -5), new Point2DF(20, 5))));
    }
}
