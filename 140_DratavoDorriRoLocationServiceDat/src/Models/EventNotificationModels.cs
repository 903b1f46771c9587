/*
 * Two enums classify position events: the kind of notification, and, for zone crossings, which
 * side of the boundary the device is on.
 */
namespace Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Models;

/// <summary>
/// Describes the notification type (location update or InOut zone breakage)
/// </summary>
public enum EventNotificationType
{
    /// <summary>
    /// Zero is the value an unset field of this enum holds.
    /// </summary>
    Unspecified = 0,
    LocationUpdate = 1,
    InOut = 2,
    DevicePresence = 3,

    // Name the callers use for an unset type.
    Unknown = Unspecified
}

/// <summary>
/// Describes whether the InOut event notification refers to while the target moving 'inside'
/// or 'outside' the zone boundary.
/// </summary>
public enum EventBoundary
{
    Unspecified = 0,
    Outside = 1,
    Inside = 2,

    // Name the callers use for an unset boundary.
    Unknown = Unspecified
}
