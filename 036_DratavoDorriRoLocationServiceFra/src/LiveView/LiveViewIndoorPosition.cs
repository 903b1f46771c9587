/*
 * Carries one device's indoor position for live view, extending IndoorPosition with a tracking
 * flag fixed at construction and an IsActive flag that stays null until set. The constructor
 * passes all other values to the base, and Deconstruct returns the same nine values in constructor
 * order, leaving IsActive out of both.
 */
using System;

using Dratavo.DorriRo.LocationService.Framework.Contracts.DataProviders;
using Dratavo.DorriRo.LocationService.Framework.Contracts.Positions;

namespace Dratavo.DorriRo.LocationService.Framework.Contracts.LiveView;

public record LiveViewIndoorPosition : IndoorPosition, IEquatable<LiveViewIndoorPosition>
{
    private readonly bool _isTracked;
    /// <summary>
    /// Record equality compares instance fields, so setting IsActive later changes Equals and
    /// GetHashCode of an instance already held in a set or used as a key.
    /// </summary>
    private bool? _isActive;

    public LiveViewIndoorPosition(
        string McDeviceId,
        DateTime Timestamp,
        double Latitude,
        double Longitude,
        bool IsTracked,
        int DeviceId,
        int McInstanceId,
        Guid LocationId,
        DataProviderType DataProviderType)
        : base(Timestamp, Latitude, Longitude, DeviceId, McInstanceId, McDeviceId, LocationId, DataProviderType)
        => _isTracked = IsTracked;

    public bool IsTracked
    {
        get => _isTracked;
        init => _isTracked = value;
    }

    public bool? IsActive
    {
        get => _isActive;
        set => _isActive = value;
    }

    public void Deconstruct(
        out string McDeviceId,
        out DateTime Timestamp,
        out double Latitude,
        out double Longitude,
        out bool IsTracked,
        out int DeviceId,
        out int McInstanceId,
        out Guid LocationId,
        out DataProviderType DataProviderType)
    {
        McDeviceId = this.McDeviceId;
        Timestamp = this.Timestamp;
        Latitude = this.Latitude;
        Longitude = this.Longitude;
        IsTracked = this.IsTracked;
        DeviceId = this.DeviceId;
        McInstanceId = this.McInstanceId;
        LocationId = this.LocationId;
        DataProviderType = this.DataProviderType;
    }
}
