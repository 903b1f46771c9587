using Dratavo.DorriRo.LocationService.Framework.Contracts.DeviceInfo;

namespace Dratavo.DorriRo.LocationService.Database.Access.DeviceInfo;

/// <summary>
/// Defines a contract for the cook database, providing the list of the MC devices.
/// </summary>
public interface IMcDeviceDataProvider
{
    /// <summary>
    /// Gets a device by its device id and MC connection id.
    /// </summary>
    /// <param name="deviceId">The device id.</param>
    /// <param name="mcConnectionId">The MC connection id.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    Task<McDeviceInfo> GetMcDeviceByDeviceId(int deviceId, int mcConnectionId, CancellationToken cancellationToken);

    /// <summary>
    /// Gets a device by its MC device id.
    /// </summary>
    /// <param name="mcDeviceId">The MC device id.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    Task<McDeviceInfo> GetMcDeviceById(string mcDeviceId, CancellationToken cancellationToken);

    /// <summary>
    /// Gets a device by its mac address.
    /// </summary>
    /// <param name="mac">The mac address.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    Task<McDeviceInfo> GetMcDeviceByMac(string mac, CancellationToken cancellationToken);

    /// <summary>
    /// Gets all the MC devices.
    /// </summary>
    /// <param name="cancellationToken">Cancellation token.</param>
    Task<ICollection<McDeviceInfo>> GetAllMcDevices(CancellationToken cancellationToken);

    /// <summary>
    /// Gets the device ids of the find profile of the given telemetry processor.
    /// </summary>
    /// <param name="landanixId">The id of the telemetry processor server.</param>
    /// <param name="cancellationToken">A token for the async call to cancel the request.</param>
    /// <returns>List of device ids of the <paramref name="landanixId"/>.</returns>
    Task<IReadOnlyList<string>> GetFindProfileDeviceIds(short landanixId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Determines whether the device is in the find profile.
    /// </summary>
    /// <param name="mcDeviceId">The MC device id.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    Task<bool> IsDeviceInFindProfile(string mcDeviceId, CancellationToken cancellationToken = default);
}
