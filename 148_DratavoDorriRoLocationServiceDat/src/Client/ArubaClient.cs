/*
 * Wraps the Aruba HTTP API for a location service. It builds a campus, building and floor Map,
 * lists client devices and access points on a floor, and fetches floor images. Every read passes
 * through CollectPagedData or GetAsync into SendRequestAsync, which sends a relative URI on the
 * injected HttpClient through one static Polly retry pipeline. On a 401 it refreshes the token
 * once through the injected callback, and it turns HttpRequestException status codes into
 * ArubaBusinessLogicException. GetMapHierarchy must run ProcessCampuses before
 * ProcessBuildingsAndFloors, because the second reads the building queue and dictionary entries
 * the first fills.
 */
using Microsoft.Extensions.Logging;
using Polly;
using Polly.Retry;
using Dratavo.DorriRo.LocationService.DataAdapters.Aruba.Location.Exceptions;
using Dratavo.DorriRo.LocationService.DataAdapters.Aruba.Location.Responses;
using Dratavo.DorriRo.LocationService.DataAdapters.Aruba.Location.Utils;
using Dratavo.DorriRo.LocationService.Framework.Contracts.AccessPoints;
using Dratavo.DorriRo.LocationService.Framework.Contracts.DataProviders;
using Dratavo.DorriRo.LocationService.Framework.Contracts.Locations;
using Dratavo.DorriRo.LocationService.Framework.Contracts.SmartObjectPlacement;
using Dratavo.DorriRo.LocationService.Framework.Core;
using System.Collections.Concurrent;
using System.Globalization;
using System.Net;
using System.Text;
using System.Text.Json;

namespace Dratavo.DorriRo.LocationService.DataAdapters.Aruba.Location.Client
{
    /// <summary>
    /// Interacts with Aruba API
    /// </summary>
    internal sealed class ArubaClient : IArubaClient, IDisposable
    {
        /// <summary>
        /// Page size for every paged request and also the divisor in CollectPagedData's page-count
        /// arithmetic, so changing it changes both the limit sent and the number of pages walked.
        /// It is also formatted into the access point URL's own limit parameter.
        /// </summary>
        internal const int HttpPolicyLimit = 100;
        /// <summary>
        /// Retry timing for HttpPolicyPipeline: base delay of 1.5 seconds, capped at 10 seconds,
        /// with at most three retries, so one logical request can be sent up to four times.
        /// </summary>
        private static readonly TimeSpan HttpPolicyDelay = TimeSpan.FromSeconds(1.5);
        private static readonly TimeSpan HttpPolicyMaxDelay = TimeSpan.FromSeconds(10);
        private const int HttpPolicyMaxRetryAttempts = 3;
        private const string ArubaApiPrefix = "visualrf_api/v1/";
        private const string GetBssIdsUrl = "monitoring/v2/bssids";
        private const string GetCampusesUrl = $"{ArubaApiPrefix}campus";
        /// <summary>
        /// Parsed once and filled with string.Format under the invariant culture; the doubled
        /// braces leave a literal {0}, so campus id "c1" gives "visualrf_api/v1/campus/c1".
        /// </summary>
        private static readonly CompositeFormat GetCampusUrl = CompositeFormat.Parse($"{ArubaApiPrefix}campus/{{0}}");
        private static readonly CompositeFormat GetBuildingUrl = CompositeFormat.Parse($"{ArubaApiPrefix}building/{{0}}");
        private static readonly CompositeFormat GetFloorImageUrl = CompositeFormat.Parse($"{ArubaApiPrefix}floor/{{0}}/image");
        internal static readonly CompositeFormat GetClientsLocationByFloorUrl = CompositeFormat.Parse($"{ArubaApiPrefix}floor/{{0}}/client_location");
        /// <summary>
        /// Takes two arguments, the floor id and a limit, and already holds a '?', so
        /// AddPagingToAddress joins its offset and limit with '&amp;'.
        /// </summary>
        private static readonly CompositeFormat GetAccessPointsByFloorIdUrl = CompositeFormat.Parse($"{ArubaApiPrefix}floor/{{0}}/access_point_location?limit={{1}}&units=METERS");

        internal readonly HttpClient HttpClient;
        /// <summary>
        /// Callback that receives this client's HttpClient to refresh its credentials; ResetToken
        /// calls it after a 401 response.
        /// </summary>
        private readonly Func<HttpClient, CancellationToken, Task> _resetToken;
        private readonly ILogger _logger;

        /// <summary>
        /// Static, so all instances share the single pipeline built in the static constructor.
        /// </summary>
        private static ResiliencePipeline HttpPolicyPipeline { get; }

        public ArubaClient(HttpClient httpClient, Func<HttpClient, CancellationToken, Task> resetToken, ILogger logger)
        {
            HttpClient = httpClient;
            _resetToken = resetToken;
            _logger = logger;
        }

        /// <summary>
        /// The image endpoint returns a JSON string holding base64 data, which is decoded to raw
        /// bytes here; a body that is not valid base64 makes Convert throw FormatException.
        /// </summary>
        public async Task<byte[]> GetFloorImage(string floorId, CancellationToken cancellationToken)
        {
            var imageData = await GetArubaFloorImage(floorId, cancellationToken);
            return Convert.FromBase64String(imageData);
        }

        /// <summary>
        /// GetCampuses always builds a new response object. This therefore returns true whenever
        /// the campus requests succeed, and a failed connection shows up as a thrown exception
        /// rather than false.
        /// </summary>
        public async Task<bool> TestConnection(CancellationToken cancellationToken)
        {
            var response = await GetCampuses(cancellationToken);
            return response != null;
        }

        public async Task<IReadOnlyList<ArubaDevice>> GetClients(FloorReference floorReference, DataProvider configuration, CancellationToken cancellationToken)
        {
            // Pages through the floor's client locations addressed by the reference's OutgoingId;
            // no per-page action is needed.
            return await CollectPagedData<ClientsLocationByFloorResponse, ArubaDevice>(
                string.Format(CultureInfo.InvariantCulture, GetClientsLocationByFloorUrl, floorReference.OutgoingId),
                null,
                cancellationToken
            );
        }

        public async Task<Map> GetMapHierarchy(CancellationToken cancellationToken)
        {
            var mapElements = new ConcurrentDictionary<string, MapElement>();
            var campusesResponse = await GetCampuses(cancellationToken);
            // A null or empty campus list yields an empty Map without any building or floor
            // requests.
            if (campusesResponse == null || campusesResponse.Items.Count == 0)
            {
                return new Map(new List<MapElement>());
            }

            // Buildings are queued while campuses are read, so all building-to-floor requests run
            // only after every campus and building element exists in the dictionary.
            var buildingQueue = new Queue<(string campusId, string buildingId, string campusName, string buildingName)>();
            await ProcessCampuses(campusesResponse, buildingQueue, mapElements, cancellationToken);
            await ProcessBuildingsAndFloors(buildingQueue, mapElements, cancellationToken);
            // Only Location and Region elements are returned at the top; buildings and floors are
            // reached through the Children lists attached during processing.
            var elements = mapElements.Values.Where(ele => ele.Level is MapElementLevel.Location or MapElementLevel.Region).ToList();

            return new Map(elements);
        }

        public async Task<List<AccessPoint>> GetAccessPoints(string floorId, Guid floorImageId, CancellationToken cancellationToken)
        {
            // Fetches the floor's access points and then the BSSID list from the monitoring
            // endpoint, which is not filtered by floor; MapToAccessPoints joins the two by base
            // MAC address.
            var accessPoints = await CollectPagedData<AccessPointResponse, ArubaAccessPoint>(
                string.Format(CultureInfo.InvariantCulture, GetAccessPointsByFloorIdUrl, floorId, HttpPolicyLimit),
                null,
                cancellationToken
            );

            var bssIds = await CollectPagedData<BssIdResponse, ArubaBssIdAccessPoint>(
                GetBssIdsUrl,
                null,
                cancellationToken
            );

            return MapToAccessPoints(accessPoints, bssIds, floorImageId);
        }


        /// <summary>
        /// For each queued building, fetches its floors and turns each into a Floor element. Sizes
        /// are converted to the internal unit, and the building and floor are linked into the tree.
        /// The campus-to-building link is made inside the floor loop, so a building with no floors
        /// is never added to its campus's children.
        /// </summary>
        private async Task ProcessBuildingsAndFloors(Queue<(string campusId, string buildingId, string campusName, string buildingName)> buildingQueue, ConcurrentDictionary<string, MapElement> mapElements, CancellationToken cancellationToken)
        {
            // There should be no duplicate floors, but just in case..
            var knownRelations = new Dictionary<string, HashSet<string>>();
            // The queue is enumerated rather than dequeued, so it still holds every entry
            // afterwards.
            foreach (var data in buildingQueue)
            {
                var (campusId, buildingId, campusName, buildingName) = data;
                var buildingResponse = await GetBuilding(buildingId, cancellationToken);
                foreach (var floor in buildingResponse.Items)
                {
                    var floorElement = CreateMapElement(
                        floor.Id,
                        floor.Name,
                        MapElementLevel.Floor,
                        [campusId, buildingId],
                        [campusName, buildingName]);
                    // Floor length, width and unit come from the API; ConvertToInternalUom then
                    // rescales the details in place, so it must follow this assignment.
                    floorElement.Details = new MapDetails { Length = floor.FloorLength, Width = floor.FloorWidth, Units = DetermineUnitOfMeasurement(floor.Units), Image = new MapImage() };
                    floorElement.Details.ConvertToInternalUom();

                    // handle duplication between floors due to multiple building with the same campus
                    if (!knownRelations.TryGetValue(campusId, out var knownChildren))
                    {
                        knownChildren = new HashSet<string>();
                        knownRelations.Add(campusId, knownChildren);
                    }

                    // HashSet.Add returns false for a building already linked, so a building with
                    // several floors is added to its campus's children only once.
                    if (knownChildren.Add(buildingId))
                    {
                        // Both indexers expect the keys ProcessCampuses added; a missing key would
                        // throw KeyNotFoundException.
                        mapElements[campusId].RelationshipData?.Children.Add(mapElements[buildingId]);
                    }

                    // The floor joins its building's children before the duplicate check below. A
                    // floor whose id is already in the dictionary therefore still appears under
                    // this building, while the dictionary keeps the first element.
                    mapElements[buildingId].RelationshipData?.Children.Add(floorElement);

                    if (!mapElements.TryAdd(floor.Id, floorElement))
                    {
                        _logger.LogWarning("Duplicate floor Id = {FloorId} is ignored", floor.Id);
                    }
                }
            }
        }

        /// <summary>
        /// Adds each campus as a Location element with no ancestors, then fetches its buildings and
        /// adds them with the campus as their only ancestor. A duplicate campus id skips that
        /// campus and all its buildings. A duplicate building id is skipped and not queued, so its
        /// floors are never requested.
        /// </summary>
        private async Task ProcessCampuses(
             CampusesResponse campusesResponse,
             Queue<(string campusId, string buildingId, string campusName, string buildingName)> buildingQueue,
             ConcurrentDictionary<string, MapElement> mapElements,
             CancellationToken cancellationToken)
        {
            foreach (var campus in campusesResponse.Items)
            {
                if (!mapElements.TryAdd(campus.Id, CreateMapElement(campus.Id, campus.Name, MapElementLevel.Location, new List<string>(), new List<string>())))
                {
                    _logger.LogWarning("Duplicate campus Id = {CampusId} is ignored", campus.Id);
                    continue;
                }
                var buildingsResponse = await GetCampus(campus.Id, cancellationToken);

                foreach (var building in buildingsResponse.Items)
                {
                    if (!mapElements.TryAdd(building.Id, CreateMapElement(building.Id, building.Name, MapElementLevel.Building, [campus.Id], [campus.Name])))
                    {
                        _logger.LogWarning("Duplicate building Id = {BuildingId} is ignored", building.Id);
                        continue;
                    }

                    buildingQueue.Enqueue((campus.Id, building.Id, campus.Name, building.Name));
                }
            }
        }

        /// <summary>
        /// OutgoingId mirrors the Aruba id, and every element starts with empty Details and its own
        /// relationship data holding the given ancestor lists.
        /// </summary>
        private static MapElement CreateMapElement(string id, string name, MapElementLevel level, List<string> ancestorIds, List<string> ancestors)
        {
            return new MapElement
            {
                Id = id,
                Name = name,
                Level = level,
                OutgoingId = id,
                Details = new MapDetails(),
                RelationshipData = new MapRelationshipData
                {
                    AncestorsIds = ancestorIds,
                    Ancestors = ancestors
                }
            };
        }

        private static UnitOfMeasurement DetermineUnitOfMeasurement(string unit)
        {
            return UnitOfMeasurementUtil.GetUnitOfMeasurement(unit);
        }

        /// <summary>
        /// Returns the campuses response, note campus objects hold only name and id, for campus information use <see cref="GetCampus" />.
        /// </summary>
        private async Task<CampusesResponse> GetCampuses(CancellationToken cancellationToken)
        {
            // The response is rebuilt from all pages, so TotalCount here is the number of items
            // collected, not a server value.
            var campuses = await CollectPagedData<CampusesResponse, ArubaCampus>(GetCampusesUrl, null, cancellationToken);
            return new CampusesResponse
            {
                Items = campuses,
                TotalCount = campuses.Count,
            };
        }

        /// <summary>
        /// Returns buildings starting on campus id.
        /// </summary>
        private async Task<CampusResponse> GetCampus(string campusId, CancellationToken cancellationToken)
        {
            // Captured by the per-page callback; ??= keeps the first non-null campus across pages.
            ArubaCampus? campus = null;
            var buildings = await CollectPagedData<CampusResponse, ArubaBuilding>(
                string.Format(CultureInfo.InvariantCulture, GetCampusUrl, campusId),
                chunk =>
                {
                    campus ??= chunk.Campus;
                },
                cancellationToken);

            return new CampusResponse
            {
                Campus = campus,
                Items = buildings,
                TotalCount = buildings.Count
            };
        }

        /// <summary>
        /// Returns floors starting on buildings.
        /// </summary>
        private async Task<BuildingResponse> GetBuilding(string buildingId, CancellationToken cancellationToken)
        {
            // Same pattern as GetCampus: the first non-null building seen on any page is kept.
            ArubaBuilding? building = null;
            var floors = await CollectPagedData<BuildingResponse, ArubaFloor>(
                string.Format(CultureInfo.InvariantCulture, GetBuildingUrl, buildingId),
                chunk =>
                {
                    building ??= chunk.Building;
                },
                cancellationToken);

            return new BuildingResponse
            {
                Building = building,
                Items = floors,
                TotalCount = floors.Count
            };
        }

        /// <summary>
        /// Appends paging with '?' or, when the address already has a query, '&amp;'. For example
        /// ("visualrf_api/v1/campus", 200, 100) gives
        /// "visualrf_api/v1/campus?offset=200&amp;limit=100".
        /// </summary>
        private static string AddPagingToAddress(string endPoint, int offset = 0, int limit = HttpPolicyLimit)
        {
            return $"{endPoint}{(endPoint.Contains('?') ? '&' : '?')}offset={offset}&limit={limit}";
        }

        /// <summary>
        /// pageCount starts at int.MaxValue so the first page is always requested, then it is
        /// recomputed from each page's TotalCount. With TotalCount 250: 250/100 = 2, plus
        /// Math.Sign(50) = 1, gives 3 pages at offsets 0, 100 and 200. With 200 it gives 2. With 0
        /// the loop stops after the first request.
        /// </summary>
        private async Task<List<TChild>> CollectPagedData<TItem, TChild>(string endPoint, Action<TItem>? extraAction, CancellationToken cancellationToken)
            where TItem : IArubaResponse<TChild>
        {
            var pageCount = int.MaxValue;
            var collectedItems = new List<TChild>();
            for (var page = 0; page < pageCount; page++)
            {
                var endpoint = AddPagingToAddress(endPoint, offset: page * HttpPolicyLimit, limit: HttpPolicyLimit);
                var chunk = await GetAsync<TItem>(endpoint, cancellationToken);
                pageCount = chunk.TotalCount / HttpPolicyLimit + Math.Sign(chunk.TotalCount % HttpPolicyLimit);
                collectedItems.AddRange(chunk.Items);
                // Runs after the page's items are added, once per page, so callers can read
                // page-level fields such as the parent object.
                extraAction?.Invoke(chunk);
            }

            return collectedItems;
        }

        private async Task<string> GetArubaFloorImage(string floorId, CancellationToken cancellationToken)
        {
            var endpoint = string.Format(CultureInfo.InvariantCulture, GetFloorImageUrl, floorId);
            // The body is deserialized as a JSON string, which GetFloorImage then decodes from
            // base64.
            return await GetAsync<string>(endpoint, cancellationToken);
        }

        private async Task<T> GetAsync<T>(string endpoint, CancellationToken cancellationToken)
        {
            return await SendRequestAsync<T>(HttpMethod.Get, endpoint, null, cancellationToken);
        }

        /// <summary>
        /// Sends once. On 401 it refreshes the token and sends a single more time without checking
        /// that second response for 401, leaving ReadValue's EnsureSuccessStatusCode to throw. Only
        /// HttpRequestException is translated: 500–511 means unavailable, then 404, 429, and 401 or
        /// 403 each map to their own exception, and anything else, including a missing status,
        /// becomes UnknownException. JSON errors and InvalidFormat pass through unchanged.
        /// </summary>
        private async Task<T> SendRequestAsync<T>(HttpMethod method, string endpoint, HttpContent? content, CancellationToken cancellationToken)
        {
            try
            {
                using var response = await SendRequestAsync(method, endpoint, content, cancellationToken);
                if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    _logger.LogDebug("Aruba request to {Endpoint} returned unauthorized. Will try to refresh access token", endpoint);
                    await ResetToken(cancellationToken);
                    using var retry = await SendRequestAsync(method, endpoint, content, cancellationToken);
                    return await ReadValue<T>(retry, cancellationToken);
                }

                return await ReadValue<T>(response, cancellationToken);
            }
            catch (HttpRequestException requestException)
            {
                throw requestException.StatusCode switch
                {
                    >= HttpStatusCode.InternalServerError and <= HttpStatusCode.NetworkAuthenticationRequired => ArubaBusinessLogicException.ArubaIsUnavailable(requestException),
                    HttpStatusCode.NotFound => ArubaBusinessLogicException.NotFound(requestException),
                    HttpStatusCode.TooManyRequests => ArubaBusinessLogicException.TooManyRequests(requestException),
                    HttpStatusCode.Unauthorized or HttpStatusCode.Forbidden => ArubaBusinessLogicException.Unauthorized(requestException),
                    _ => ArubaBusinessLogicException.UnknownException(requestException.Message, requestException),
                };
            }
        }

        /// <summary>
        /// A new HttpRequestMessage is built inside the pipeline delegate for each attempt because
        /// HttpClient does not allow one message to be sent twice. The relative URI is resolved
        /// against the HttpClient's BaseAddress.
        /// </summary>
        private async Task<HttpResponseMessage> SendRequestAsync(HttpMethod method, string endpoint, HttpContent? content, CancellationToken cancellationToken)
        {
            return await HttpPolicyPipeline.ExecuteAsync(async (token) =>
            {
                using var httpRequest = new HttpRequestMessage();
                httpRequest.Content = content;
                httpRequest.Method = method;
                httpRequest.RequestUri = new Uri(endpoint, UriKind.Relative);
                return await HttpClient.SendAsync(httpRequest, token);
            }, cancellationToken);
        }

        private async Task ResetToken(CancellationToken cancellationToken)
        {
            // The token refresh goes through the same retry pipeline. Only failures whose
            // HttpRequestException status matches IsRetryRequired are retried.
            await HttpPolicyPipeline.ExecuteAsync(async token => await _resetToken(HttpClient, token), cancellationToken);
        }

        /// <summary>
        /// Non-success statuses throw HttpRequestException for the caller's catch. A body that
        /// deserializes to null, such as the JSON literal null, is logged at trace level with the
        /// endpoint and body, then rejected as InvalidFormat.
        /// </summary>
        private async Task<T> ReadValue<T>(HttpResponseMessage response, CancellationToken cancellationToken)
        {
            response.EnsureSuccessStatusCode();
            var responseContent = await response.Content.ReadAsStringAsync(cancellationToken);
            var result = JsonSerializer.Deserialize<T>(responseContent);
            if (result != null)
            {
                return result;
            }

            _logger.LogTrace("Unexpected Aruba response from {Endpoint}: {Response}", response.RequestMessage?.RequestUri?.AbsoluteUri, responseContent);
            throw ArubaBusinessLogicException.InvalidFormat("Unable to parse http response");
        }

        /// <summary>
        /// Retries on 429, 408 and any 5xx code. The status comes from the exception or the
        /// response; a null status matches no pattern, so failures without a status code are not
        /// retried.
        /// </summary>
        private static bool IsRetryRequired(HttpStatusCode? statusCode)
            => statusCode is
                HttpStatusCode.TooManyRequests or
                HttpStatusCode.RequestTimeout or
                >= HttpStatusCode.InternalServerError and <= (HttpStatusCode)599;

        static ArubaClient()
        {
            // Built once for the type. UseJitter randomizes each delay so concurrent callers do
            // not retry in step.
            HttpPolicyPipeline = new ResiliencePipelineBuilder()
                .AddRetry(
                    new RetryStrategyOptions
                    {
                        Delay = HttpPolicyDelay,
                        MaxDelay = HttpPolicyMaxDelay,
                        MaxRetryAttempts = HttpPolicyMaxRetryAttempts,
                        ShouldHandle = args => ValueTask.FromResult(IsRetryRequired(
                            (args.Outcome.Exception as HttpRequestException)?.StatusCode ?? (args.Outcome.Result as HttpResponseMessage)?.StatusCode)),
                        UseJitter = true
                    }).Build();
        }

        /// <summary>
        /// Each access point is matched to the first BSSID record with the same normalized base MAC
        /// by linear search. Access points with no match, or whose match has no BSSIDs, are left
        /// out. Positions come straight from X and Y, which the request asks for in meters, and
        /// AccessPointId is left as Guid.Empty.
        /// </summary>
        private static List<AccessPoint> MapToAccessPoints(List<ArubaAccessPoint> accessPoints, List<ArubaBssIdAccessPoint> bssIdAp, Guid floorImageId)
        {
            var res = new List<AccessPoint>();
            foreach (var accessPoint in accessPoints)
            {
                var matchingBssId = bssIdAp.FirstOrDefault(ap => ap.BaseMacAddress.GetValidOrDefault() == accessPoint.BaseMacAddress.GetValidOrDefault());
                if (matchingBssId == null)
                {
                    continue;
                }

                var bssId = MapToBssId(matchingBssId);
                if (bssId == null)
                {
                    continue;
                }

                res.Add(new AccessPoint
                {
                    Name = accessPoint.Name,
                    Manufacturer = ModelData.ArubaManufacturerName,
                    Model = accessPoint.Model,
                    BssIds = bssId,
                    BaseMacAddress = accessPoint.BaseMacAddress,
                    AccessPointPlacementModel = new AccessPointPlacementModel
                    {
                        AccessPointId = Guid.Empty,
                        Position = new NetTopologySuite.Geometries.Point(accessPoint.X, accessPoint.Y),
                        FloorImageId = floorImageId,
                        DeviceType = SmartObjectType.AccessPoint
                    }
                });
            }
            return res;
        }

        /// <summary>
        /// Flattens the BSSID lists of all radios, skipping radios whose list is null. It returns
        /// null instead of an empty list so MapToAccessPoints can drop that access point.
        /// </summary>
        private static List<BssIdInfo>? MapToBssId(ArubaBssIdAccessPoint bssIdAp)
        {
            var res = bssIdAp.Radios
                .Where(radio => radio.BssIds != null)
                .SelectMany(radio => radio.BssIds!)
                .Select(bssId => BssIdInfo.CreateDataProviderBssId(bssId.BssId, bssId.Ssid))
                .ToList();

            return res.Count > 0 ? res : null;
        }

        /// <summary>
        /// Disposes the HttpClient passed to the constructor, so it must not be used by others
        /// after this client is disposed.
        /// </summary>
        public void Dispose()
        {
            HttpClient.Dispose();
        }
    }
}
