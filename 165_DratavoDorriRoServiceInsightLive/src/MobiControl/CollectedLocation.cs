/*
 * A location reading from a device: coordinates, altitude, speed and heading, all as floats, with
 * Kind fixed to Location.
 */
namespace Dratavo.DorriRo.Service.Insight.LiveView.Xds.MobiControl;

public class CollectedLocation : CollectedDataItem
{
    public float Latitude { get; set; }

    public float Longitude { get; set; }

    public float Altitude { get; set; }

    public float Speed { get; set; }

    public float Heading { get; set; }

    public override CollectedDataKind Kind => CollectedDataKind.Location;
}
