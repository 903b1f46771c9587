/*
 * Adds indoor positions to device feed payloads and track-start responses, and fills find-start
 * records with tracking state and home-location boundaries. InspectPayload checks the connection,
 * parses the payload with a caller-supplied factory, and asks GetIndoorPositions for one device.
 * It then looks up the floor through GetLocation and rewrites the JSON. A disconnect, invalid
 * input, an unexpected result count or an exception returns the original payload unchanged. Floor
 * and boundary lookups share the default cache provider when LocationCacheTimeoutSeconds is
 * positive. When the client disconnects, devices with a find profile on the hosting server are
 * reported with an empty floor id.
 */
using System.Collections.Concurrent;
using System.Text.Json.Serialization;

using EasyCaching.Core;

using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

using Dratavo.DorriRo.LocationService.Database.Access.DeviceInfo;
using Dratavo.DorriRo.LocationService.Database.Access.Locations;
using Dratavo.DorriRo.LocationService.Framework.Contracts.Comm;
using Dratavo.DorriRo.LocationService.Framework.Contracts.FindDevice;
using Dratavo.DorriRo.LocationService.Framework.Contracts.Locations;
using Dratavo.DorriRo.LocationService.Framework.Contracts.Positions;
using Dratavo.DorriRo.LocationService.Framework.Core;
using Dratavo.DorriRo.LocationService.Framework.Core.Caching;

namespace Dratavo.DorriRo.LocationService.Integration.AgentService.FindDevice;

/// <summary>
/// IsTracked stays null until FillFindStartData sets it, and HomeLocation is filled in place by the
/// same call.
/// </summary>
public record FindStartData(string DeviceId, LocationBoundary HomeLocation)
{
    public bool? IsTracked { get; set; }
}

/// <summary>
/// Serializable view of a floor: Floor itself is excluded from JSON, and each property is read from
/// it on access, so GeoLocation builds a new FloorPolygon every time it is serialized.
/// </summary>
internal record FloorData([property: JsonIgnore] FloorWithTransformation Floor)
{
    [JsonPropertyName("addr")]
    public string Address => Floor.Building.Address;

    [JsonPropertyName("flId")]
    public Guid Id => Floor.Id;

    [JsonPropertyName("flName")]
    public string Name => Floor.Name;

    [JsonPropertyName("flLvl")]
    public int FloorLevel => Floor.FloorLevel;

    [JsonPropertyName("locImgId")]
    public Guid LocationImageId => Floor.LocationImageId;

    [JsonPropertyName("geoLoc")]
    public FloorPolygon GeoLocation => new (Floor);
}

internal class FindDeviceInspector : IFindDeviceInspector
{
    private readonly ILocationServiceClient _client;
    private readonly ILocationRepository _locationRepository;
    private readonly IOptions<LocationInspectorConfiguration> _config;
    private readonly IXSightCookRepository _cookRepository;
    private readonly IFindDeviceIndoorService _findDeviceService;
    private readonly ILogger<FindDeviceInspector> _logger;
    private readonly IEasyCachingProvider _cache;

    public FindDeviceInspector(
        ILocationServiceClient client,
        IEasyCachingProviderFactory cacheFactory,
        ILocationRepository locationRepository,
        IOptions<LocationInspectorConfiguration> config,
        TimeProvider timeProvider,
        IXSightCookRepository cookRepository,
        IFindDeviceIndoorService findDeviceService,
        ILogger<FindDeviceInspector> logger)
    {
        // A positive ConnectionTimeoutSeconds wraps the client in
        // LocationServiceConnectionWrapper, while zero or less uses the injected client directly;
        // every later call, including the event subscription, goes through _client.
        _client = config.Value.ConnectionTimeoutSeconds > 0
            ? new LocationServiceConnectionWrapper(client, timeProvider, TimeSpan.FromSeconds(config.Value.ConnectionTimeoutSeconds))
            : client;
        _locationRepository = locationRepository;
        _config = config;
        _cookRepository = cookRepository;
        _findDeviceService = findDeviceService;
        _logger = logger;
        _cache = cacheFactory.GetDefaultCacheProvider();
        _client.OnServiceConnectionChanged += OnServiceConnectionChanged;
    }

    /// <summary>
    /// The handler is async void, so the try/catch keeps exceptions from escaping the event; any
    /// failure is only logged.
    /// </summary>
    private async void OnServiceConnectionChanged(object? sender, bool isConnected)
    {
        try
        {
            // Only a disconnect with a known hosting server triggers work; connecting, or a
            // missing HostingServerId, is ignored.
            if (isConnected || _client.ClientId.HostingServerId is null)
            {
                return;
            }

            var deviceIds = await _cookRepository.GetFindProfileDeviceIds((short)_client.ClientId.HostingServerId.Value);
            // Guid.Empty is passed as the floor for every device found for this hosting server.
            await _findDeviceService.DeviceFloorChanged(deviceIds, Guid.Empty);
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Exception while trying to handle LocationService connection changed event.");
        }
    }

    public Task<string?> InspectFindFeed(string? payload, string? building, string? location)
    {
        // building and location are passed on with the null-forgiving operator, so null values
        // reach FindFeedPayload as they are.
        return InspectPayload(payload, (p) => new FindFeedPayload(building!, location!, p!, _logger));
    }

    public Task<string?> EnrichTrackStartResponse(string? payload)
    {
        return InspectPayload(payload, (p) => new TrackStartResponsePayload(p, _logger));
    }

    /// <summary>
    /// When updateLandanixReference is true, the position provider's device cache is updated instead of
    /// only read.
    /// </summary>
    public async Task FillFindStartData(IReadOnlyList<FindStartData> data, bool updateLandanixReference = false)
    {
        _logger.LogDebug("Filling start data for {ItemCount}.", data.Count);
        IReadOnlyList<IndoorPosition> positions = Array.Empty<IndoorPosition>();
        try
        {
            // A provider failure is logged and leaves positions empty, so every item is then
            // marked untracked instead of the call failing.
            positions = await GetIndoorPositions(updateLandanixReference, data.Select(d => d.DeviceId).ToArray());
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error while retrieving indoor positions");
        }

        for (int i = 0; i < data.Count; i++)
        {
            // Positions are paired with requests by index and used only when the counts match. For
            // example, 3 requests and 2 results mark all 3 items as untracked.
            var position = positions.Count == data.Count ? positions[i] : null!;
            data[i].IsTracked = position != null;
            // Boundaries are filled for every item, one after another, whether or not its position
            // was found.
            await FillLocationBoundary(data[i].HomeLocation);
        }
    }

    /// <summary>
    /// Returns exactly one entry per requested id, in request order, with null wherever no position
    /// was available or the result count did not match.
    /// </summary>
    public async Task<IReadOnlyList<IndoorData>> GetIndoorPositions(string[] mcDeviceIds)
    {
        IReadOnlyList<IndoorPosition> positions = Array.Empty<IndoorPosition>();
        try
        {
            positions = await GetIndoorPositions(false, mcDeviceIds);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error while retrieving indoor positions");
        }

        List<IndoorData> data = new();
        for (int i = 0; i < mcDeviceIds.Length; i++)
        {
            var position = positions.Count == mcDeviceIds.Length ? positions[i] : null;
            data.Add(await GetIndoorData(position));
        }

        return data;
    }

    private async Task<IndoorData?> GetIndoorData(IndoorPosition? position)
    {
        if (position is null)
        {
            return null;
        }

        var location = await GetLocation(position.LocationId);
        // LocationImageId is null when the floor lookup finds nothing or the position has no
        // location.
        return new IndoorData(position, location?.LocationImageId);
    }

    internal static string LocationCacheKey(Guid locationId)
    {
        return $"Location_{locationId}";
    }

    internal static string LocationBoundaryCacheKey(LocationBoundary boundary)
    {
        // Two boundaries share a cached entry exactly when their ToString output is equal.
        return boundary.ToString();
    }

    private async Task<string?> InspectPayload(string? payload, Func<string?, BaseFindDevicePayload> parser)
    {
        if (!_client.IsConnected)
        {
            _logger.LogDebug("No connection to LocationService, payload will not be inspected");
            return payload;
        }

        _logger.LogTrace("Inspecting incoming payload {Payload}", payload);
        var parsedFeed = parser(payload);

        // Invalid payloads are returned untouched, with no position lookup.
        if (!parsedFeed.IsValid)
        {
            return payload;
        }

        string? result;
        try
        {
            var positions = await GetIndoorPositions(false, parsedFeed.McDeviceId);
            // Anything other than one result (no provider, or a count mismatch) leaves the payload
            // unchanged.
            if (positions.Count != 1)
            {
                return payload;
            }

            // A null position falls back to Guid.Empty, which makes GetLocation return null
            // without touching the cache or database.
            var location = await GetLocation(positions[0]?.LocationId ?? Guid.Empty);
            parsedFeed.ReplacePosition(positions[0]);
            parsedFeed.AddFloorData(location);
            result = parsedFeed.ToJsonString();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Indoor position retrieval failed for {MacAddress}", parsedFeed.McDeviceId);
            result = payload;
        }

        return result;
    }

    private async Task<FloorWithTransformation?> GetLocation(Guid locationId)
    {
        if (locationId == Guid.Empty)
        {
            return null;
        }

        // With a positive timeout, the floor is read from the cache under LocationCacheKey and
        // loaded from the database on a miss. With zero or less, every call reads the database.
        var floor = _config.Value.LocationCacheTimeoutSeconds > 0
            ? (await _cache.GetAsync(LocationCacheKey(locationId), () => ReadLocationFromDb(locationId), TimeSpan.FromSeconds(_config.Value.LocationCacheTimeoutSeconds)))?.Value
            : await ReadLocationFromDb(locationId);

        if (floor is null)
        {
            _logger.LogWarning("No location found for ID {LocationId}", locationId);
        }

        return floor;
    }

    private async Task FillLocationBoundary(LocationBoundary boundary)
    {
        // Boundaries are computed only for records with a building name and no boundaries yet, so
        // an already filled record is never recalculated.
        if (string.IsNullOrWhiteSpace(boundary.BuildingName) || boundary.Boundaries.Length > 0)
        {
            _logger.LogDebug("Location boundaries retrieval will be skipped. Building name: '{BuildingName}'", boundary.BuildingName);
            return;
        }

        try
        {
            string cacheKey = LocationBoundaryCacheKey(boundary);
            // Any cache or repository exception is caught below and leaves Boundaries as it was.
            boundary.Boundaries = _config.Value.LocationCacheTimeoutSeconds > 0 ?
                (await _cache.GetAsync(cacheKey, () => CalculateBoundaries(boundary.BuildingName, boundary.FloorName), TimeSpan.FromSeconds(_config.Value.LocationCacheTimeoutSeconds))).Value :
                await CalculateBoundaries(boundary.BuildingName, boundary.FloorName);

            _logger.LogDebug("Boundary for '{BuildingName}|{LocationName}' has now {BoundaryLength} items.", boundary.BuildingName, boundary.FloorName, boundary.Boundaries.Length);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error while populating location boundaries");
        }
    }

    private async Task<double[][][][]> CalculateBoundaries(string buildingName, string locationName)
    {
        var locations = await _locationRepository.GetAll(new LocationRequestFilter
        {
            BuildingName = buildingName,
            LocationName = locationName
        });

        _logger.LogDebug("Found {LocationCount} locations for '{BuildingName}|{LocationName}'", locations.Count, buildingName, locationName);
        // Produces one polygon coordinate set per matching location; two matching floors give an
        // outer array of length 2.
        return locations.Select(l => new FloorPolygon(new FloorWithTransformation(l)).Coordinates).ToArray();
    }

    private async Task<FloorWithTransformation?> ReadLocationFromDb(Guid locationId)
    {
        var floor = await _locationRepository.Get(locationId);
        return floor == null
            ? null
            : new FloorWithTransformation(floor);
    }

    /// <summary>
    /// updateCache chooses between UpdateDeviceCache, which also passes this client's id, and a
    /// read-only GetDevicePositions.
    /// </summary>
    private async Task<IReadOnlyList<IndoorPosition>> GetIndoorPositions(bool updateCache, params string?[] mcDeviceIds)
    {
        // Get Position Provider Service
        var positionProvider = await _client.GetService<IIndoorPositionProvider>(Guid.Empty);

        if (positionProvider != null)
        {
            var devicePositions = updateCache ?
                await positionProvider.UpdateDeviceCache(mcDeviceIds, _client.ClientId) :
                await positionProvider.GetDevicePositions(mcDeviceIds);

            // A count mismatch is only logged and the partial list is still returned; callers
            // detect the mismatch and discard it.
            if (devicePositions.Count != mcDeviceIds.Length)
            {
                _logger.LogWarning("Requested {MacCount} positioned, but received {PositionsCount} results.", mcDeviceIds.Length, devicePositions.Count);
            }
            else
            {
                _logger.LogTrace("Received Indoor Position: {@IndoorPositions}", devicePositions);
            }

            return devicePositions;
        }

        // The IsEnabled check skips building the joined id string when warnings are not logged.
        if (_logger.IsEnabled(LogLevel.Warning))
        {
            _logger.LogWarning("Could not call IndoorPositionProvider while inspecting feed for {MacAddresses}", string.Join(',', mcDeviceIds));
        }
        return Array.Empty<IndoorPosition>();
    }
}
