namespace Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Devices;

using System.Diagnostics;
using System.Text.Json.Serialization;

using Dratavo.DorriRo.LocationService.Framework.Geometry;

/// <summary>
/// Mutable record shared by reference between a device and its copies made with "with"; value
/// equality compares all four fields.
/// </summary>
public record DevicePosition
{
    /// <summary>
    /// Initializes a new instance of the <see cref="DevicePosition"/> class.
    /// </summary>
    public DevicePosition()
    {
    }

    /// <summary>
    /// Defaults to false, so a parameterless instance is hidden until IsVisible is set.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private bool _isVisible;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private TimedPoint2DF _timedPosition;

    /// <summary>
    /// Null when no geographical coordinate is known; floor-plan coordinates in TimedPosition are
    /// still used.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private GpsCoordinate? _geoCoordinate;

    /// <summary>
    /// Defaults to false, meaning right-handed orientation; filtering reads this to interpret the
    /// floor-plan axes.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private bool _isCoordinateSystemLeftOriented;

    /// <summary>
    /// Gets a value indicating whether the device can be seen on tablet's floor map.
    /// </summary>
    public bool IsVisible
    {
        get => _isVisible;
        set => _isVisible = value;
    }

    /// <summary>
    /// Gets device position and timestamp at a given moment. Coordinates of the position are stored relative
    /// to the floor map and are not dependent on particular canvas size.
    /// </summary>
    public TimedPoint2DF TimedPosition
    {
        get => _timedPosition;
        set => _timedPosition = value;
    }

    /// <summary>
    /// Gets geographical coordinates (longitude, latitude, elevation) of the device.
    /// </summary>
    public GpsCoordinate? GeoCoordinate
    {
        get => _geoCoordinate;
        set => _geoCoordinate = value;
    }

    /// <summary>
    /// Gets device coordinate system orientation (false if right the handed orientation, true if left-handed).
    /// Used in filtering.
    /// </summary>
    public bool IsCoordinateSystemLeftOriented
    {
        get => _isCoordinateSystemLeftOriented;
        set => _isCoordinateSystemLeftOriented = value;
    }
}
