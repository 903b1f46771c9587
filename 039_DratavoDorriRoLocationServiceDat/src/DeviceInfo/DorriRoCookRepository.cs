/*
 * Implements IXSightCookRepository by passing each call unchanged to one of two providers. Device
 * queries go to IMcDeviceDataProvider and connection queries to IMcConnectionDataProvider. Nothing
 * is cached, merged or transformed. The providers' tasks are returned without awaiting, so their
 * results, exceptions and cancellation reach the caller exactly as produced.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.DorriRo.LocationService.Framework.Contracts.DeviceInfo;

namespace Dratavo.DorriRo.LocationService.Database.Access.DeviceInfo;

internal class DorriRoCookRepository : IXSightCookRepository
{
    private readonly IMcDeviceDataProvider _mcDeviceDataProvider;
    private readonly IMcConnectionDataProvider _mcConnectionDataProvider;

    public DorriRoCookRepository(IMcDeviceDataProvider mcDeviceDataProvider, IMcConnectionDataProvider mcConnectionDataProvider)
    {
        _mcDeviceDataProvider = mcDeviceDataProvider;
        _mcConnectionDataProvider = mcConnectionDataProvider;
    }

    /// <summary>
    /// A device is looked up by its numeric id together with the connection it belongs to; the
    /// nullable result type leaves room for no match.
    /// </summary>
    public Task<McDeviceInfo?> GetMcDeviceByDeviceId(int deviceId, int mcConnectionId, CancellationToken cancellationToken)
    {
        return _mcDeviceDataProvider.GetMcDeviceByDeviceId(deviceId, mcConnectionId, cancellationToken);
    }

    public Task<McDeviceInfo?> GetMcDeviceById(string mcDeviceId, CancellationToken cancellationToken)
    {
        return _mcDeviceDataProvider.GetMcDeviceById(mcDeviceId, cancellationToken);
    }

    public Task<McDeviceInfo?> GetMcDeviceByMac(string mac, CancellationToken cancellationToken)
    {
        return _mcDeviceDataProvider.GetMcDeviceByMac(mac, cancellationToken);
    }

    public Task<ICollection<McDeviceInfo>> GetAllMcDevices(CancellationToken cancellationToken)
    {
        return _mcDeviceDataProvider.GetAllMcDevices(cancellationToken);
    }

    /// <summary>
    /// The landanixId is passed through as given to select which find profile's device ids are
    /// returned.
    /// </summary>
    public Task<IReadOnlyList<string>> GetFindProfileDeviceIds(short landanixId, CancellationToken cancellationToken = default)
    {
        return _mcDeviceDataProvider.GetFindProfileDeviceIds(landanixId, cancellationToken);
    }

    public Task<bool> IsDeviceInFindProfile(string mcDeviceId, CancellationToken cancellationToken)
    {
        return _mcDeviceDataProvider.IsDeviceInFindProfile(mcDeviceId, cancellationToken);
    }

    /// <summary>
    /// Maps an installation Guid to a connection id through the connection provider; the nullable
    /// int allows for no matching connection.
    /// </summary>
    public Task<int?> GetMcConnectionIdByMcInstallationId(Guid mcInstallationId, CancellationToken cancellationToken)
    {
        return _mcConnectionDataProvider.GetMcConnectionIdByMcInstallationId(mcInstallationId, cancellationToken);
    }

    public Task<ICollection<McConnectionInfo>> GetAllMcConnections(CancellationToken cancellationToken)
    {
        return _mcConnectionDataProvider.GetAllMcConnections(cancellationToken);
    }
}
