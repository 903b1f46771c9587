namespace Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Devices;

using System;
using System.Diagnostics;

using Dratavo.DorriRo.LocationService.Framework.Contracts.DataProviders;
using Dratavo.DorriRo.LocationService.Framework.Geometry;

/// <summary>
/// Mutable record: value equality compares every field, including Position, so two devices with
/// equal data compare equal even when they are different instances.
/// </summary>
public record CoreDevice
{
    /// <summary>
    /// Position holds one shared DevicePosition; the record copy made by "with" copies the
    /// reference, so changing the copy's Position properties also changes the original's.
    /// </summary>
    private DevicePosition _position;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private Guid _internalFloorId;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string _mcDeviceId;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string _macAddress;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private bool _isConnected;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private int _deviceId;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private DataProviderType _dataProviderType;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private int _mcConnectionId;

    /// <summary>
    /// Gets the internal floor identifier.
    /// </summary>
    public Guid InternalFloorId
    {
        get => _internalFloorId;
        set => _internalFloorId = value;
    }

    /// <summary>
    /// Gets the x and y coordinate of the canvas or Cartesian coordinate system.
    /// </summary>
    /// <remarks>
    /// You might expect position to be of CanvasPoint2DF type, but CanvasPoint2DF doesn't support
    /// positions which go over the tablet boundaries (range from (0,0) to (1,1)). This class can store points of
    /// any position and is created to replace the CanvasPosition in the future. Please use TimedPosition instead.
    /// </remarks>
    public virtual DevicePosition Position
    {
        get => _position;
        set => _position = value;
    }

    /// <summary>
    /// Gets MobiControl device ID.
    /// </summary>
    public string McDeviceId
    {
        get => _mcDeviceId;
        set => _mcDeviceId = value;
    }

    /// <summary>
    /// Gets the device MAC address.
    /// </summary>
    public string MacAddress
    {
        get => _macAddress;
        set => _macAddress = value;
    }

    /// <summary>
    /// Gets a value indicating whether the device is connected or not.
    /// </summary>
    public bool IsConnected
    {
        get => _isConnected;
        set => _isConnected = value;
    }

    /// <summary>
    /// Gets a value indicating whether the device is managed or not.
    /// </summary>
    public bool IsManaged => DeviceId > 0;

    /// <summary>
    /// Gets the ID of Dorriro device.
    /// </summary>
    public int DeviceId
    {
        get => _deviceId;
        set => _deviceId = value;
    }

    /// <summary>
    /// Gets DataProviderType of the device.
    /// </summary>
    public DataProviderType DataProviderType
    {
        get => _dataProviderType;
        set => _dataProviderType = value;
    }

    /// <summary>
    /// Gets MobiControl connection ID.
    /// </summary>
    public int McConnectionId
    {
        get => _mcConnectionId;
        set => _mcConnectionId = value;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="CoreDevice"/> class.
    /// </summary>
    /// <param name="position">The x and y coordinate along with a timestamp of the device in the floor plan.</param>
    /// <param name="floorId">Gets the identifier of the floor where device is located at.</param>
    /// <param name="macAddress">Gets the device MAC address.</param>
    /// <param name="isVisible">Gets a value indicating whether the device should be shown on the floor map.</param>
    /// <param name="geoCoordinate">Geographical coordinates (longitude, latitude, elevation) of the device</param>
    /// <param name="isCoordinateSystemLeftOriented">Device coordinate system orientation (false if right the handed orientation, true if left-handed).</param>
    public CoreDevice(
        TimedPoint2DF position,
        Guid floorId,
        string macAddress,
        bool isVisible = false,
        GpsCoordinate? geoCoordinate = null,
        bool isCoordinateSystemLeftOriented = false)
    {
        // All position parameters are gathered into one DevicePosition so time, visibility, GPS
        // and orientation are set together; isVisible defaults to false here, unlike Device.
        _position = new DevicePosition
        {
            TimedPosition = position,
            IsVisible = isVisible,
            GeoCoordinate = geoCoordinate,
            IsCoordinateSystemLeftOriented = isCoordinateSystemLeftOriented
        };
        InternalFloorId = floorId;
        MacAddress = macAddress;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="CoreDevice"/> class.
    /// </summary>
    public CoreDevice()
    {
        // Always creates a position so Position is never null on a fresh instance; MacAddress is
        // set to an empty string, while McDeviceId stays null.
        _position = new DevicePosition();
        MacAddress = string.Empty;
    }
}
