namespace Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Devices;

using System;
using System.Diagnostics;

using Dratavo.DorriRo.LocationService.Framework.Geometry;

/// <summary>
/// Extends CoreDevice with signal data (confidence, RSSI, access point) and an OS ID.
/// </summary>
public record Device : CoreDevice
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private int _confidenceFactor;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private float? _rssi;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string _apMacAddress;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private int _osId;

    /// <summary>
    /// Initializes a new instance of the <see cref="Device"/> class based on the given arguments.
    /// </summary>
    /// <param name="macAddress">Gets the device MAC address.</param>
    /// <param name="position">The x and y coordinate along with a timestamp of the device in the floor plan.</param>
    /// <param name="geoCoordinate">Geographical coordinates (longitude, latitude, elevation) of the device.</param>
    /// <param name="isCoordinateSystemLeftOriented">Device coordinate system orientation (false if right the handed orientation, true if left-handed).</param>
    public Device(
        string macAddress,
        TimedPoint2DF position,
        GpsCoordinate? geoCoordinate = null,
        bool isCoordinateSystemLeftOriented = false)
        => SetProperties(macAddress, position, geoCoordinate, isCoordinateSystemLeftOriented);

    /// <summary>
    /// Initializes a new instance of the <see cref="Device"/> class.
    /// </summary>
    /// <remarks>
    /// This is a copy constructor which will copy devices that were read through a connection.
    /// </remarks>
    /// <param name="original">The device that will be copied.</param>
    public Device(CoreDevice original)
    {
        // Throws before any field is read, so a null original never yields a partially copied
        // device.
        ArgumentNullException.ThrowIfNull(original);

        // SetProperties always marks the copy visible, so IsVisible from the original is not
        // carried over.
        SetProperties(
            original.MacAddress,
            original.Position.TimedPosition,
            original.Position.GeoCoordinate,
            original.Position.IsCoordinateSystemLeftOriented);

        DataProviderType = original.DataProviderType;
        InternalFloorId = original.InternalFloorId;
        McDeviceId = original.McDeviceId;
        IsConnected = original.IsConnected;
        DeviceId = original.DeviceId;
        McConnectionId = original.McConnectionId;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="Device"/> class.
    /// </summary>
    public Device()
    {
    }

    /// <summary>
    /// Gets difference between strength of signal received from mobile device and the strength of signal that was received to the nearest access point.
    /// </summary>
    public int ConfidenceFactor
    {
        get => _confidenceFactor;
        set => _confidenceFactor = value;
    }

    /// <summary>
    /// Gets the RSSI measurement of the device from its latest connected access point in decibels.
    /// </summary>
    public float? Rssi
    {
        get => _rssi;
        set => _rssi = value;
    }

    /// <summary>
    /// Gets MAC address of the device's latest connected access point.
    /// </summary>
    public string ApMacAddress
    {
        get => _apMacAddress;
        set => _apMacAddress = value;
    }

    /// <summary>
    /// Gets operative system of the device.
    /// </summary>
    public int OsId
    {
        get => _osId;
        set => _osId = value;
    }

    /// <summary>
    /// Builds a new DevicePosition instead of reusing the caller's, so the copy constructor never
    /// shares a position object with the original.
    /// </summary>
    private void SetProperties(
        string macAddress,
        TimedPoint2DF position,
        GpsCoordinate? geoCoordinate,
        bool isCoordinateSystemLeftOriented)
    {
        Position = new DevicePosition
        {
            TimedPosition = position,
            IsVisible = true,
            GeoCoordinate = geoCoordinate,
            IsCoordinateSystemLeftOriented = isCoordinateSystemLeftOriented
        };
        MacAddress = macAddress;
    }
}
