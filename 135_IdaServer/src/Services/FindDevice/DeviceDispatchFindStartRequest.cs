using System.Collections.Generic;

namespace Ida.Server.Services.FindDevice;

/// <summary>
/// A dispatch that starts a find; devices listed here have a home location.
/// </summary>
internal record DeviceDispatchFindStartRequest : DeviceDispatchRequest
{
    /// <summary>
    ///  Gets the device ids for devices with home location.
    /// </summary>
    public HashSet<string> DeviceIdsWithHomeLocation { get; init; } = new();
}
