using System.ComponentModel;

namespace Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Position.Models;

/// <summary>
/// Represents the events from Extreme Live Locate API.
/// </summary>
public enum ExtremeEvents
{
    /// <summary>
    /// Equivalent to Arrived.
    /// </summary>
    [Description("DEVICE_EXIT")]
    DeviceExit,

    /// <summary>
    /// Equivalent to Leaving.
    /// </summary>
    [Description("DEVICE_ENTERED")]
    DeviceEntered,

    /// <summary>
    /// Equivalent to Arrived.
    /// </summary>
    [Description("BSS_LOCATION_EVENT")]
    BssLocationEvent,

    /// <summary>
    /// Equivalent to Arrived.
    /// </summary>
    [Description("LOCATION_EVENT")]
    LocationEvent,

    /// <summary>
    /// Represents a category entered event.
    /// </summary>
    [Description("CATEGORY_ENTERED")]
    CategoryEntered,

    /// <summary>
    /// Represents a category exit event.
    /// </summary>
    [Description("CATEGORY_EXIT")]
    CategoryExit,

    /// <summary>
    /// Represents an asset device entered event.
    /// </summary>
    [Description("ASSET_DEVICE_ENTERED")]
    AssetEntered,

    /// <summary>
    /// Represents an asset location event.
    /// </summary>
    [Description("ASSET_LOCATION_EVENT")]
    AssetLocationEvent,

    /// <summary>
    /// Represents an asset device exit event.
    /// </summary>
    [Description("ASSET_DEVICE_EXIT")]
    AssetDeviceExit
}
