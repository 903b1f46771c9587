/*
 * Declares the operations an authenticated Aruba client offers: reading the map hierarchy,
 * fetching floor images, listing clients and access points on a floor, and testing the connection.
 * Instances are disposable, and ArubaClientFactory returns them with a Bearer token already set on
 * their HTTP client.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.DorriRo.LocationService.DataAdapters.Aruba.Location.Responses;
using Dratavo.DorriRo.LocationService.Framework.Contracts.AccessPoints;
using Dratavo.DorriRo.LocationService.Framework.Contracts.DataProviders;
using Dratavo.DorriRo.LocationService.Framework.Contracts.Locations;

namespace Dratavo.DorriRo.LocationService.DataAdapters.Aruba.Location.Client;

/// <summary>
/// Client for calling Aruba Wifi APIs
/// </summary>
public interface IArubaClient : IDisposable
{
    Task<Map> GetMapHierarchy(CancellationToken cancellationToken);

    Task<byte[]> GetFloorImage(string floorId, CancellationToken cancellationToken);

    Task<bool> TestConnection(CancellationToken cancellationToken);

    Task<IReadOnlyList<ArubaDevice>> GetClients(FloorReference floorReference, DataProvider configuration,
        CancellationToken cancellationToken);

    Task<List<AccessPoint>> GetAccessPoints(string floorId, Guid floorImageId, CancellationToken cancellationToken);
}
