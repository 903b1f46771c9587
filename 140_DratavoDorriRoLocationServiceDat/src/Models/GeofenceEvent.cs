/*
 * Both geofence enums reserve zero as Unspecified, marking a default value as not yet set.
 */
namespace Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Models
{
    public enum EventBoundary
    {
        Unspecified = 0,
        Outside = 1,
        Inside = 2
    }

    public enum EventNotificationType
    {
        Unspecified = 0,
        LocationUpdate = 1,
        InOut = 2
    }
}
