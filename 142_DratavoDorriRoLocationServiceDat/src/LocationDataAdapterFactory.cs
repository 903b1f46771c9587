/*
 * Routes location requests for a data provider id to the adapter registered for that provider's
 * DataProviderType. Each per-provider operation loads the stored provider configuration, picks the
 * matching adapter and delegates to it. Map hierarchies are pruned of branches with no floors
 * before they are returned. Imported access points are stamped with audit fields and have their
 * "Unknown" SSIDs filled from the data warehouse before the bulk import. Connection tests for
 * several providers run concurrently, and their failures are turned into status values instead of
 * exceptions.
 */
using System.Diagnostics;
using Microsoft.Extensions.Logging;
using Dratavo.DorriRo.LocationService.Database.Access.AccessPoints;
using Dratavo.DorriRo.LocationService.Database.Access.DataProviders;
using Dratavo.DorriRo.LocationService.Database.Access.DataWarehouse;
using Dratavo.DorriRo.LocationService.DataAdapters.Common.Credentials;
using Dratavo.DorriRo.LocationService.Framework.Contracts.AccessPoints;
using Dratavo.DorriRo.LocationService.Framework.Contracts.BusinessException;
using Dratavo.DorriRo.LocationService.Framework.Contracts.DataProviders;
using Dratavo.DorriRo.LocationService.Framework.Contracts.Locations;
using Dratavo.DorriRo.LocationService.Framework.Core;

namespace Dratavo.DorriRo.LocationService.DataAdapters.Common;

/// <summary>
/// Factory class used to access any data provider instance via <see cref="DataProviderType" />.
/// </summary>
internal class LocationDataAdapterFactory : ILocationDataAdapter
{
    private readonly Dictionary<DataProviderType, ILocationDataAdapterInternal> _locationDataAdapters;

    private readonly IDataProviderRepository _dataProviderRepository;
    private readonly IDataProviderEndpointsRepository _dataProviderEndpointsRepository;
    private readonly IAccessPointRepository _accessPointRepository;
    private readonly IBssIdRepository _bssIdRepository;
    private readonly ILogger<LocationDataAdapterFactory> _logger;

    /// <summary>
    /// Create an instance of <see cref="LocationDataAdapterFactory" />.
    /// </summary>
    public LocationDataAdapterFactory(IEnumerable<ILocationDataAdapterInternal> locationDataAdapters,
        IDataProviderRepository dataProviderRepository,
        IDataProviderEndpointsRepository dataProviderEndpointsRepository,
        IAccessPointRepository accessPointRepository,
        IBssIdRepository bssIdRepository,
        ILogger<LocationDataAdapterFactory> logger)
    {
        // ToDictionary throws if two adapters report the same DataProviderType, so each type can
        // be registered at most once or construction fails.
        _locationDataAdapters = locationDataAdapters.ToDictionary(adapter => adapter.DataProviderType);
        _dataProviderRepository = dataProviderRepository;
        _dataProviderEndpointsRepository = dataProviderEndpointsRepository;
        _accessPointRepository = accessPointRepository;
        _bssIdRepository = bssIdRepository;
        _logger = logger;
    }

    /// <inheritdoc />
    public async Task<byte[]> GetFloorImage(FloorReference floorReference,
        Guid dataProviderId, CancellationToken cancellationToken)
    {
        (var dataProviderConfig, var dataAdapter) = await ResolveDataProvider(dataProviderId, cancellationToken);
        return await dataAdapter.GetFloorImage(floorReference, dataProviderConfig, cancellationToken);
    }

    /// <inheritdoc />
    public async Task<Map> GetMapHierarchy(Guid dataProviderId,
        CancellationToken cancellationToken)
    {
        (var dataProviderConfig, var dataAdapter) = await ResolveDataProvider(dataProviderId, cancellationToken);
        var map = await dataAdapter.GetMapHierarchy(dataProviderConfig, cancellationToken);
        // The adapter's list is pruned in place and the boolean result is ignored, so a map with
        // no floors at all comes back with an empty MapElements list.
        RemoveBranchesWithNoFloors(map.MapElements);
        return map;
    }

    /// <inheritdoc />
    public async Task<IList<ConnectionStatus>> TestConnection(IList<Guid> dataProviderIds,
        CancellationToken cancellationToken)
    {
        List<ConnectionStatus> connectionStatuses = [];
        var dataProviders = await _dataProviderRepository.GetByIds(dataProviderIds, cancellationToken);

        // The public URLs are fetched once, keyed by provider type, and shared by every concurrent
        // test.
        var dataProviderUrls = await _dataProviderEndpointsRepository.GetAllPublicUrls(cancellationToken);

        var dataProviderPublicUrls = dataProviderUrls;

        var taskList = dataProviders
            .Select(dataProvider => TestDataProvider(dataProvider, dataProviderPublicUrls, cancellationToken))
            .ToList();

        // TestDataProvider catches its own exceptions and turns them into statuses, so every
        // provider found normally yields a result here.
        await Task.WhenAll(taskList.ToArray());

        var results = taskList.Where(t => t.IsCompletedSuccessfully).Select(t => t.Result)
            .ToList();

        connectionStatuses.AddRange(results);

        // Handle any task which took an Exception
        var connectionStatusIds = connectionStatuses.Select(cs => cs.Id);

        // Requested ids that have no status are reported as Unknown; for example, if A, B and C
        // are requested and the repository returns only A and B, C gets Unknown.
        var exceptionResults = dataProviderIds.Where(x => !connectionStatusIds.Contains(x));
        connectionStatuses.AddRange(exceptionResults.Select(ConnectionStatus.Unknown));
        return connectionStatuses;
    }

    public async Task<BulkAccessPointConflictResolution> CreateAccessPoints(Guid dataProviderId,
        FloorReference floorReference, Guid userId,
        Guid floorImageId,
        CancellationToken cancellationToken)
    {
        // 1.Get accesspoints
        (var dataProviderConfig, var dataAdapter) = await ResolveDataProvider(dataProviderId, cancellationToken);

        var accessPoints =
            await dataAdapter.GetAccessPoints(dataProviderConfig, floorReference, floorImageId, cancellationToken);

        // All records are stamped before the warehouse lookup and the import, so every imported
        // row carries the caller's user id.
        AddAuditDetails(accessPoints, userId);

        await FindSsIdsFromDataWarehouse(accessPoints, cancellationToken);

        // 2. Create Access Points bulk
        return await _accessPointRepository.ImportBulk(accessPoints, cancellationToken);
    }

    private async Task<(DataProvider dataProviderConfig,
        ILocationDataAdapterInternal dataAdapter)> ResolveDataProvider(Guid dataProviderId,
            CancellationToken cancellationToken)
    {
        // An unknown id becomes an ArgumentException instead of a null configuration being passed
        // on.
        var dataProviderConfig = await _dataProviderRepository.GetById(dataProviderId, cancellationToken)
            ?? throw new ArgumentException("No DataProvider found for provided id.",
                nameof(dataProviderId));

        var dataAdapter = ResolveDataAdapterInternal(dataProviderConfig.DataProviderType);
        return (dataProviderConfig, dataAdapter);
    }

    private ILocationDataAdapterInternal ResolveDataAdapterInternal(DataProviderType dataProviderType)
    {
        if (_locationDataAdapters.TryGetValue(dataProviderType, out var adapter))
        {
            return adapter;
        }

        // A provider whose type has no registered adapter also surfaces as an ArgumentException.
        throw new ArgumentException("No location data adapter found for provided Data Provider Type",
            nameof(dataProviderType));
    }

    private async Task<ConnectionStatus> TestDataProvider(DataProvider dataProvider,
        IDictionary<DataProviderType, string> dataProviderPublicUrls,
        CancellationToken token)
    {
        try
        {
            // The checks run in order: no adapter gives Unknown, a missing or empty public URL for
            // the type gives Disabled, and only then is the adapter's own test run.
            if (!_locationDataAdapters.ContainsKey(dataProvider.DataProviderType))
            {
                return ConnectionStatus.Unknown(dataProvider.Id);
            }

            if (!dataProviderPublicUrls.TryGetValue(dataProvider.DataProviderType, out var url)
                || string.IsNullOrEmpty(url))
            {
                return ConnectionStatus.Disabled(dataProvider.Id);
            }

            var dataAdapter = ResolveDataAdapterInternal(dataProvider.DataProviderType);
            return await dataAdapter.TestConnection(dataProvider, token);
        }
        catch (BusinessLogicException ex)
        {
            // The business error code is passed into the status, while any other exception,
            // cancellation included, is logged and reported with a fixed status code.
            return ConnectionStatus.Disconnected(dataProvider.Id, ex.Code);
        }
        catch (Exception e)
        {
            _logger.LogWarning(e, "Failed to test data provider {ProviderId}", dataProvider.Id);
            return ConnectionStatus.Disconnected(dataProvider.Id, "ls_Grid_Data_Providers_Status_Disconnected");
        }
    }

    /// <summary>
    /// Walks backwards so that RemoveAt does not shift elements not yet visited. An element is kept
    /// if it is a Floor, or if it has children and the recursive call finds a Floor among them,
    /// which also prunes those children in place. A Floor's own children are not examined, because
    /// || stops early. The method returns true if anything in the list was kept. For example, a
    /// building with children [floor, empty area] loses the area and is kept itself.
    /// </summary>
    private static bool RemoveBranchesWithNoFloors(IList<MapElement> elements)
    {
        var foundFloor = false;
        for (var i = elements.Count - 1; i >= 0; i--)
        {
            MapElement element = elements[i];
            if (element.Level == MapElementLevel.Floor ||
                element.RelationshipData?.Children.Count > 0 &&
                RemoveBranchesWithNoFloors(element.RelationshipData.Children))
            {
                foundFloor = true;
                continue;
            }

            elements.RemoveAt(i);
        }

        return foundFloor;
    }
    private static void AddAuditDetails(IList<AccessPoint> accessPoints, Guid userId)
    {
        // One timestamp is shared by the whole batch so that all records created together have the
        // same CreatedDate; ModifiedBy mirrors CreatedBy, and ModifiedDate is not set here.
        var date = DateTime.UtcNow;
        foreach (var accessPoint in accessPoints)
        {
            accessPoint.CreatedBy = userId;
            accessPoint.CreatedDate = date;
            accessPoint.ModifiedBy = accessPoint.CreatedBy;
            if (accessPoint.AccessPointPlacementModel != null)
            {
                accessPoint.AccessPointPlacementModel.CreatedBy = userId;
                accessPoint.AccessPointPlacementModel.ModifiedBy = accessPoint.AccessPointPlacementModel.CreatedBy;
                accessPoint.AccessPointPlacementModel.CreatedDate = date;
            }

            // Each BSSID record under the access point is stamped the same way.
            foreach (var ap in accessPoint.BssIds)
            {
                ap.CreatedBy = userId;
                ap.CreatedDate = date;
                ap.ModifiedBy = ap.CreatedBy;
            }
        }
    }

    private async Task FindSsIdsFromDataWarehouse(IList<AccessPoint> accessPoints, CancellationToken cancellationToken)
    {
        // Only entries whose SsId equals "Unknown", ignoring case, are looked up; addresses that
        // ConvertToBytes cannot convert are dropped, and the throwing Select only narrows the
        // nullable type after that filter.
        var ids = accessPoints.SelectMany(ap => ap.BssIds)
            .Where(b => b.SsId.Equals("Unknown", StringComparison.OrdinalIgnoreCase))
            .Select(b => b.BssId)
            .Select(MacAddressValidator.ConvertToBytes)
            .Where(bytes => bytes != null)
            .Select(bytes => bytes ?? throw new UnreachableException("Must not be thrown"))
            .ToHashSet();
        // When nothing needs a lookup, the warehouse call is skipped.
        if (ids.Count == 0)
        {
            return;
        }

        var bssIdsFromDw = await _bssIdRepository.GetSpecificDataWarehouseBssIds(ids, cancellationToken);

        // The same BSSID may appear more than once across the access points, so entries are grouped.
        // Keys use the converted form where conversion succeeds, so they match warehouse entries.
        var apFromBssId = accessPoints
            .SelectMany(ap => ap.BssIds)
            .ToLookup(bss => MacAddressValidator.ConvertToBytes(bss.BssId) is { } bytes
                ? MacAddressValidator.ConvertToString(bytes)
                : bss.BssId);

        foreach (var bssId in bssIdsFromDw)
        {
            // Warehouse addresses are normalised the same way as the lookup keys; a key with no
            // match yields an empty group, so warehouse entries that match nothing change nothing.
            var normalizedBssId = MacAddressValidator.ConvertToString(bssId.BSSID);
            foreach (var bssIdToUpdate in apFromBssId[normalizedBssId])
            {
                // Every record with this address is updated, including ones whose SsId was not
                // "Unknown", because the lookup groups all BSSID records.
                bssIdToUpdate.SsId = bssId.SSID;
            }
        }
    }
}
