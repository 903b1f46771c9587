/*
 * Adapts an Extreme location service to the location-data contract by building a map hierarchy,
 * downloading floor images and assembling access points for a floor. Every operation except the
 * connection test first validates its floor input where it takes one, then creates a client from
 * the injected factory for the given provider configuration. Map building runs in a fixed order:
 * fetch the location tree, page through all floors, compute each node's ancestors breadth-first,
 * then convert the roots' descendants recursively into map elements. Access points come from three
 * paged queries, which share one generic pagination loop that drops duplicates by key.
 */
using System.Globalization;
using Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client;
using Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions;
using Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Exceptions;
using Dratavo.DorriRo.LocationService.Framework.Contracts.AccessPoints;
using Dratavo.DorriRo.LocationService.Framework.Contracts.DataProviders;
using Dratavo.DorriRo.LocationService.Framework.Contracts.Locations;
using Dratavo.DorriRo.LocationService.Framework.Core;

namespace Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location;

/// <summary>
/// ILocationDataAdapterInternal implementation for Extreme.
/// </summary>
internal sealed class ExtremeAdapter : ILocationDataAdapterInternal
{
    private readonly IExtremeServiceClientFactory _extremeServiceClientFactory;
    /// <summary>
    /// One-based page numbering starts at PageNumber; PageLimit is the default page size for floor
    /// and device paging, while radio queries use the smaller RadioPageLimit.
    /// </summary>
    private const int PageLimit = 100;
    private const int PageNumber = 1;
    private const int RadioPageLimit = 50;
    public DataProviderType DataProviderType { get; } = DataProviderType.Extreme;

    public ExtremeAdapter(IExtremeServiceClientFactory extremeServiceClientFactory)
    {
        _extremeServiceClientFactory = extremeServiceClientFactory;
    }

    public Task<byte[]> GetFloorImage(FloorReference floorReference, DataProvider configuration, CancellationToken cancellationToken)
    {
        // Because this method is not async, a null reference or blank id throws directly to the
        // caller instead of inside the returned task.
        CheckFloorReferenceId(floorReference);
        return GetFloorImageInternal(floorReference, configuration, cancellationToken);
    }

    public async Task<Map> GetMapHierarchy(DataProvider configuration, CancellationToken cancellationToken)
    {
        var extremeClient = await _extremeServiceClientFactory.CreateClient(configuration, cancellationToken);
        var maps = await extremeClient.GetLocationTreeAsync(null, true, cancellationToken);

        // An empty or missing tree stops the whole request with a business exception, and no floor
        // query is made.
        if (maps == null || maps.Count == 0)
        {
            throw ExtremeBusinessLogicException.ExtremeMapHierarchyUnavailable();
        }

        var floorDetails = await GetAllFloors(extremeClient, cancellationToken);
        // Ancestors are computed from the full tree, including the roots, but the roots themselves
        // are not emitted as elements.
        return new Map(FilterOutParentElement(maps, floorDetails, PopulateAncestors(maps)));
    }

    public async Task<ConnectionStatus> TestConnection(DataProvider configuration, CancellationToken cancellationToken)
    {
        var isConnected = await _extremeServiceClientFactory.TestClientConnection(configuration, cancellationToken);

        return isConnected
            ? ConnectionStatus.Connected(configuration.Id)
            : ConnectionStatus.Disconnected(configuration.Id, "ls_Grid_Data_Providers_Status_Disconnected");
    }

    public async Task<List<AccessPoint>> GetAccessPoints(DataProvider configuration, FloorReference floorReference, Guid floorImageId, CancellationToken cancellationToken)
    {
        // The outgoing id must parse as a long under the invariant culture; a failure throws
        // before any client is created.
        var canParseFloorId = long.TryParse(floorReference.OutgoingId, CultureInfo.InvariantCulture, out var parsedFloorId);

        if (!canParseFloorId)
        {
            throw ExtremeBusinessLogicException.UnableToParesFloorId();
        }

        var extremeClient = await _extremeServiceClientFactory.CreateClient(configuration, cancellationToken);
        return await GetAccessPointsInternal(extremeClient, parsedFloorId, floorImageId, cancellationToken);
    }

    private async Task<byte[]> GetFloorImageInternal(FloorReference floorReference, DataProvider configuration, CancellationToken cancellationToken)
    {
        var extremeClient = await _extremeServiceClientFactory.CreateClient(configuration, cancellationToken);
        // Parse is used here, so an id that passed the blank check but is not numeric throws
        // FormatException.
        var floorImages = await extremeClient.GetLocationMapsListAsync(floorId: long.Parse(floorReference.OutgoingId, CultureInfo.InvariantCulture), maps: false, ct: cancellationToken);

        // The null-conditional chain yields null when the response, its list or its first entry is
        // missing; only the first map entry's data is used.
        var imageData = floorImages?.Data?.FirstOrDefault()?.Data;

        // When imageData is non-blank, floorImages cannot be null, so the count check is only
        // reached on a real response.
        if (string.IsNullOrWhiteSpace(imageData) || floorImages.Total_count == 0)
        {
            throw ExtremeBusinessLogicException.ExtremeFloorImageUnavailable();
        }

        // The image arrives as a base64 string; malformed text makes FromBase64String throw
        // FormatException.
        return Convert.FromBase64String(imageData);
    }

    /// <summary>
    /// Populates a dictionary that maps an <see cref="XiqLocation"/> to its ancestors.
    /// The dictionary represents a hierarchical structure where each key is a child (of type <see cref="XiqLocation"/>),
    /// and the associated value is an array of ancestors (of type <see cref="XiqLocation"/>) starting from the root to the immediate parent.
    /// </summary>
    /// <param name="items">
    /// The collection of items representing the flattened hierarchical data. Each item contains a reference to its parent and its own child elements.
    /// </param>
    /// <returns>A dictionary mapping each <see cref="XiqLocation"/> to its ancestors.</returns>
    private static Dictionary<XiqLocation, XiqLocation[]> PopulateAncestors(IEnumerable<XiqLocation> items)
    {
        var result = new Dictionary<XiqLocation, List<XiqLocation>>();
        // Every root is seeded with a null parent, so roots end up with an empty ancestor array.
        var queue = new Queue<(XiqLocation? Parent, XiqLocation Child)>(items.Select(item => ((XiqLocation?)null, item)));

        while (queue.Count > 0)
        {
            // Breadth-first order guarantees a parent is dequeued before its children, so its
            // ancestor list is already complete when a child copies it.
            var (parent, child) = queue.Dequeue();
            AddAncestorDictObj(child);

            if (parent != null)
            {
                // The parent's ancestors are copied before the parent itself is appended, keeping
                // the order from root to immediate parent; for site S, building B and floor F, F
                // ends with [S, B].
                result[child].AddRange(result[parent]);
                result[child].Add(parent);
            }

            // A null Children list is treated as empty, so leaves end the walk.
            foreach (var element in child.Children ?? new List<XiqLocation>())
            {
                queue.Enqueue((child, element));
            }
        }

        // The working lists are turned into arrays only after the queue is drained, once every
        // list is final.
        return result.ToDictionary(pair => pair.Key, pair => pair.Value.ToArray());

        void AddAncestorDictObj(XiqLocation item)
        {
            if (item != null && !result.ContainsKey(item))
            {
                result.Add(item, new List<XiqLocation>());
            }
        }
    }

    private static void CheckFloorReferenceId(FloorReference floorReference)
    {
        // A null reference throws ArgumentNullException; a null, empty or whitespace OutgoingId
        // throws ArgumentException.
        ArgumentNullException.ThrowIfNull(floorReference);

        if (string.IsNullOrWhiteSpace(floorReference.OutgoingId))
        {
            throw new ArgumentException("Please provide a valid Extreme Floor Id.");
        }
    }

    private static List<MapElement> FilterOutParentElement(
        IReadOnlyCollection<XiqLocation>? extremeMapElements,
        IList<XiqFloor>? floors,
        Dictionary<XiqLocation, XiqLocation[]> parents)
    {
        var mapElements = new List<MapElement>();
        if (extremeMapElements == null || extremeMapElements.Count == 0)
        {
            return mapElements;
        }

        // Only the children of each root are converted, so the result is one flat list of the
        // root-level children of all roots, each carrying its own subtree.
        foreach (var extremeMapElement in extremeMapElements.Select(extremeMapElement => ToMapElements(extremeMapElement.Children, floors, parents)))
        {
            mapElements.AddRange(extremeMapElement);
        }

        return mapElements;
    }

    private static List<MapElement> ToMapElements(ICollection<XiqLocation>? extremeMapElements, IList<XiqFloor>? floors, Dictionary<XiqLocation, XiqLocation[]> parents)
    {
        if (extremeMapElements == null || extremeMapElements.Count == 0)
        {
            return [];
        }

        // Null entries are removed, which is why the null-forgiving operator on the final list
        // holds.
        return extremeMapElements
            .Select(mapElement => ToMapElement(mapElement, floors, parents))
            .Where(item => item != null)
            .ToList()!;
    }

    private static MapElement? ToMapElement(XiqLocation? extremeMapElement, IList<XiqFloor>? floors, Dictionary<XiqLocation, XiqLocation[]> parents)
    {
        if (extremeMapElement == null)
        {
            return null;
        }

        // A node missing from the ancestor map gets no ancestors, so its ancestor names and ids
        // become empty arrays.
        var ancestors = parents.TryGetValue(extremeMapElement, out var value) ? value : Array.Empty<XiqLocation>();
        // Children are converted recursively through ToMapElements, so each element carries its
        // whole subtree.
        var children = extremeMapElement.Children?.Count > 0 ? ToMapElements(extremeMapElement.Children, floors, parents) : [];
        var level = ToElementLevel(extremeMapElement.Type);
        var isFloor = level == MapElementLevel.Floor;
        var outgoingId = extremeMapElement.Id.ToString(CultureInfo.InvariantCulture);
        var mapDetails = GetMapDetails(extremeMapElement, floors, isFloor);
        mapDetails.ConvertToInternalUom();
        // Floors get an id composed from their parent's name and their own name; every other level
        // uses its numeric id as text.
        var id = isFloor
            ? GetIncomingId(extremeMapElement, ancestors)
            : outgoingId;

        return new MapElement
        {
            Id = id,
            OutgoingId = outgoingId,
            Name = extremeMapElement.Name,
            Details = mapDetails,
            Level = level,
            RelationshipData = new MapRelationshipData
            {
                Children = children,
                Ancestors = ancestors.Select(item => item.Name).ToArray(),
                AncestorsIds = ancestors.Select(item => item.Id.ToString(CultureInfo.InvariantCulture)).ToArray()
            }
        };
    }

    private static string GetIncomingId(XiqLocation element, XiqLocation[] ancestors)
    {
        // The last ancestor is the immediate parent; with no ancestors an empty string is passed,
        // so a floor under building "HQ" named "2" yields BuildIncomingId("HQ", "2").
        var buildingIncomingId = ancestors.Any() ? ancestors[^1].Name : "";
        return ExtremeIdMapper.BuildIncomingId(buildingIncomingId, element.Name);
    }

    private static MapDetails? GetMapDetails(XiqLocation extremeMapElement, IEnumerable<XiqFloor>? floors, bool isFloor)
    {
        // Only floors carry details; other levels and floors without a matching floor record get
        // null.
        if (!isFloor)
        {
            return null;
        }

        // The floor record is matched to the tree node by numeric id.
        var currentFloor = floors.FirstOrDefault(f => f.Id == extremeMapElement.Id);

        if (currentFloor == null)
        {
            return null;
        }

        // Any unit other than feet or meters maps to None.
        var uomValue = currentFloor.Measurement_unit switch
        {
            XiqMeasurementUnit.FEET => UnitOfMeasurement.Feet,
            XiqMeasurementUnit.METERS => UnitOfMeasurement.Meters,
            _ => UnitOfMeasurement.None
        };

        return new MapDetails
        {
            Length = currentFloor.Map_size_height,
            Width = currentFloor.Map_size_width,
            Units = uomValue,
            Image = new MapImage
            {
                ImageName = currentFloor.Map_name
            }
        };
    }

    /// <summary>
    /// Pages are fetched recursively until an empty or missing page, ignoring any page count; with
    /// 250 floors at 100 per page, pages 1 to 3 return 100, 100 and 50, and page 4 ends the
    /// recursion after four calls.
    /// </summary>
    private static async Task<IList<XiqFloor>?> GetAllFloors(IExtremeServiceClient extremeClient, CancellationToken cancellationToken, int pageNo = PageNumber, int pageLimit = PageLimit)
    {
        var currentFloorData = await extremeClient.ListFloorsAsync(pageNo, pageLimit, string.Empty, default, cancellationToken);
        var data = currentFloorData?.Data;

        if (data is not { Count: > 0 })
        {
            return new List<XiqFloor>();
        }

        var currentFloors = currentFloorData.Data.ToList();
        // The recursive call passes only the next page number, so later pages use the default
        // PageLimit.
        var nextPageFloors = await GetAllFloors(extremeClient, cancellationToken, pageNo + 1);
        currentFloors.AddRange(nextPageFloors!);

        return currentFloors;
    }

    /// <summary>
    /// Matching is case-insensitive through ToLowerInvariant; a null or unrecognized type becomes
    /// Unknown.
    /// </summary>
    private static MapElementLevel ToElementLevel(string? elementType) => (elementType?.ToLowerInvariant()) switch
    {
        "floor" => MapElementLevel.Floor,
        "building" => MapElementLevel.Building,
        "site" => MapElementLevel.Site,
        "site_group" => MapElementLevel.SiteGroup,
        _ => MapElementLevel.Unknown
    };

    private static async Task<List<AccessPoint>> GetAccessPointsInternal(IExtremeServiceClient extremeClient, long floorId, Guid floorImageId, CancellationToken cancellationToken)
    {
        // The two device queries are independent and run concurrently; the radio query needs
        // device ids and so waits for both.
        var devicesWithCoordinatesTask = GetAllLocationDevices(extremeClient, floorId, cancellationToken);
        var devicesTask = GetAllDevices(extremeClient, floorId, cancellationToken);

        await Task.WhenAll(devicesWithCoordinatesTask, devicesTask);

        // Both tasks have already completed here, so these awaits only take their results.
        var devicesWithCoordinates = await devicesWithCoordinatesTask;
        var devices = await devicesTask;

        var deviceIds = devices.Select(d => d.Id).ToList();
        // The radio query is made even when the device list is empty, with an empty id list.
        var radioInformation = await GetAllRadioEntities(extremeClient, deviceIds, cancellationToken, RadioPageLimit);

        return ExtremeAccessPointMapper.ToAccessPoints(devicesWithCoordinates, devices, radioInformation, floorImageId);
    }

    // Generic method to handle repetitive API call pagination.
    private static async Task<IList<TItem>> GetAllPagesAsync<TResponse, TItem, TKey>(
        Func<int, int, CancellationToken, Task<TResponse?>> fetchPage,
        Func<TResponse?, ICollection<TItem>?> getData,
        Func<TResponse?, int> getTotalPages,
        Func<TItem, TKey> keySelector,
        CancellationToken cancellationToken,
        int pageLimit = PageLimit,
        IEqualityComparer<TKey>? comparer = null)
    {
        var results = new List<TItem>();
        // A null comparer makes the set use the default equality comparer for the key type.
        var seenKeys = new HashSet<TKey>(comparer);
        var pageNo = PageNumber;
        int totalPages;

        // The loop stops on a null page, an empty page, a page with no unseen keys, or when the
        // page number passes the latest reported total; with a total of 3, pages 1 to 3 are
        // fetched and the loop ends at page 4.
        do
        {
            var page = await fetchPage(pageNo, pageLimit, cancellationToken);
            if (page is null)
            {
                break;
            }

            // The total is re-read from every page, so a changing total takes effect on the next
            // check; a missing total becomes 0 in the callers and stops after the first page.
            totalPages = getTotalPages(page);

            var (shouldStop, data) = ShouldStop(page, getData);
            if (shouldStop)
            {
                break;
            }

            // Stopping when a page adds nothing new ends the loop if the service keeps returning
            // the same page.
            var hasNewElements = AddUniqueElements(data, results, seenKeys, keySelector);
            if (!hasNewElements)
            {
                break;
            }

            pageNo++;
        }
        while (pageNo <= totalPages);

        return results;
    }

    private static (bool ShouldStop, ICollection<TItem> Data) ShouldStop<TResponse, TItem>(
        TResponse? page, Func<TResponse?, ICollection<TItem>?> getData)
    {
        if (page is null)
        {
            return (true, []);
        }

        var data = getData(page);
        return data is { Count: > 0 }
            ? (false, data)
            : (true, []);
    }

    private static bool AddUniqueElements<TItem, TKey>(
        ICollection<TItem> data, List<TItem> results, HashSet<TKey> seenKeys, Func<TItem, TKey> keySelector)
    {
        var previousCount = results.Count;

        // HashSet.Add returns false for a key already seen, so duplicates within and across pages
        // are dropped, keeping each key's first item in arrival order.
        results.AddRange(data.Where(item => seenKeys.Add(keySelector(item))));

        // The count comparison reports whether this page added at least one new item.
        return previousCount < results.Count;
    }

    private static async Task<IList<XiqLocationTreeDevice>> GetAllLocationDevices(
        IExtremeServiceClient extremeClient, long floorId, CancellationToken cancellationToken)
        => await GetAllPagesAsync<PagedXiqLocationTreeDevice, XiqLocationTreeDevice, string>(
            fetchPage: (pageNo, pageLimit, ct) =>
                extremeClient.GetLocationDevicesListAsync(pageNo, pageLimit, floorId, true, ct),
            getData: page => page?.Data,
            getTotalPages: page => page?.Total_pages ?? 0,
            keySelector: d => $"{d.Mac_address}|{d.Device_name}|{d.Location_id}",
            cancellationToken: cancellationToken,
            comparer: StringComparer.OrdinalIgnoreCase);

    private static async Task<IList<XiqDevice>> GetAllDevices(
        IExtremeServiceClient extremeClient, long floorId, CancellationToken cancellationToken)
        => await GetAllPagesAsync<PagedXiqDevice, XiqDevice, long>(
            fetchPage: (pageNo, pageLimit, ct) =>
                extremeClient.ListDevicesAsync(pageNo, pageLimit, floorId, ct: ct),
            getData: page => page?.Data,
            getTotalPages: page => page?.Total_pages ?? 0,
            keySelector: d => d.Id,
            cancellationToken: cancellationToken);

    private static async Task<IList<XiqRadioEntity>> GetAllRadioEntities(
        IExtremeServiceClient extremeClient, ICollection<long> deviceIds, CancellationToken cancellationToken, int pageLimit = RadioPageLimit)
        => await GetAllPagesAsync<PagedXiqRadioEntity, XiqRadioEntity, long>(
            fetchPage: (pageNo, limit, ct) =>
                extremeClient.ListDevicesRadioInformationAsync(pageNo, limit, deviceIds, true, ct),
            getData: page => page?.Data,
            getTotalPages: page => page?.Total_pages ?? 0,
            keySelector: r => r.Device_id,
            cancellationToken: cancellationToken,
            pageLimit: pageLimit);
}
