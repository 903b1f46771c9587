/*
 * Fetches location data over HTTP from the base URL in a DataProvider configuration and maps it
 * into the service's own models. Every call goes through GetResponse, which uses GetContent to
 * send an authenticated GET, turn HTTP failures into business exceptions and then deserialize the
 * JSON body. The map hierarchy is turned into a MapElement tree by recursion, with each level
 * passing copied ancestor name and id lists down to its children. Clients are streamed page by
 * page until the server reports no more pages. Access points are fetched as one list, filtered to
 * a single floor and then mapped with converted coordinates.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http.Headers;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json;
using NetTopologySuite.Geometries;
using Dratavo.DorriRo.LocationService.Framework.Contracts.AccessPoints;
using Dratavo.DorriRo.LocationService.Framework.Contracts.Data;
using Dratavo.DorriRo.LocationService.Framework.Contracts.DataProviders;
using Dratavo.DorriRo.LocationService.Framework.Contracts.FloorLayering;
using Dratavo.DorriRo.LocationService.Framework.Contracts.Locations;
using Dratavo.DorriRo.LocationService.Framework.Contracts.SmartObjectPlacement;
using Dratavo.DorriRo.LocationService.Framework.Core;
using Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Location.Exceptions;
using Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Location.Responses;
using Dratavo.DorriRo.LocationService.DataAdapters.Common.AccessPoints;

namespace Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Location;

internal class CiscoAdapter : ILocationDataAdapterInternal, ICiscoAdapter
{
    /// <summary>
    /// Placeholders: {0} is the provider base URL, {1} the image path taken from the floor's
    /// OutgoingId, {2} the image MIME type.
    /// </summary>
    internal const string GetFloorImageUrl = "{0}/api/location/v2/map/floor/image?imagePath={1}&imageType={2}";
    internal const string GetMapHierarchyUrl = "{0}/api/location/v2/map/locationhierarchy";
    internal const string GetClientDataUrl = "{0}/api/location/v1/clients?floorId={1}&page={2}";

    /// <summary>
    /// Same template as GetClientDataUrl, parsed once so GetClientsByExternalId can format it
    /// without parsing the template again.
    /// </summary>
    internal static readonly CompositeFormat GetClientDataUrlCompositeFormat =
        CompositeFormat.Parse("{0}/api/location/v1/clients?floorId={1}&page={2}");

    /// <summary>
    /// Despite the Url suffix this is a CompositeFormat; it takes only the base URL, because the
    /// endpoint returns access points for every floor.
    /// </summary>
    internal static readonly CompositeFormat GetAccessPointsUrl =
        CompositeFormat.Parse("{0}/api/location/v1/accessPoints/list");

    private readonly IHttpClientFactory _httpClientFactory;
    public DataProviderType DataProviderType => DataProviderType.CiscoAdapter;

    public CiscoAdapter(IHttpClientFactory httpClientFactory)
    {
        _httpClientFactory = httpClientFactory;
    }

    /// <summary>
    /// OutgoingId holds the image path that MapHierarchyResponseToMapElement copies from the first
    /// map of a hierarchy node, so a floor with no map has no image to request.
    /// </summary>
    public async Task<byte[]> GetFloorImage(FloorReference floorReference, DataProvider configuration, CancellationToken cancellationToken)
    {
        if (string.IsNullOrEmpty(floorReference.OutgoingId))
        {
            throw CiscoSpacesBusinessLogicException.CiscoSpacesFloorImageUnavailable();
        }

        // Passing the formatted string through UriBuilder and AbsoluteUri escapes characters in
        // the image path, such as spaces, before the request is sent.
        var url =
            new UriBuilder(string.Format(CultureInfo.InvariantCulture, GetFloorImageUrl, configuration.Url, floorReference.OutgoingId, "image/png")).Uri
               .AbsoluteUri;
        var imageContent = await GetContent(configuration, url, cancellationToken);
        // A missing Content-Length is treated the same as an empty body, so a response that does
        // not declare its length is rejected as "image unavailable".
        if (imageContent.Headers.ContentLength is null or 0)
        {
            throw CiscoSpacesBusinessLogicException.CiscoSpacesFloorImageUnavailable();
        }

        return await imageContent.ReadAsByteArrayAsync(cancellationToken);
    }

    public async Task<Map> GetMapHierarchy(DataProvider configuration, CancellationToken cancellationToken)
    {
        var map = await GetResponse<MapHierarchyResponse>(configuration, string.Format(GetMapHierarchyUrl, configuration.Url), cancellationToken);

        // A null body or a root with zero children both count as "no hierarchy"; anything else is
        // converted into a Map.
        return map is { ChildCount: not 0 } ? MapFromResponse(map) : throw CiscoSpacesBusinessLogicException.CiscoSpacesMapHierarchyUnavailable();
    }

    public async Task<ConnectionStatus> TestConnection(DataProvider configuration, CancellationToken cancellationToken)
    {
        // Uses the hierarchy endpoint as a probe. HTTP and timeout failures come out of GetContent
        // as exceptions; only a successful response with null Children gives a Disconnected
        // status.
        var mapResponseMessage = await GetResponse<MapHierarchyResponse>(configuration, string.Format(GetMapHierarchyUrl, configuration.Url), cancellationToken);

        return mapResponseMessage?.Children is not null
            ? ConnectionStatus.Connected(configuration.Id)
            : ConnectionStatus.Disconnected(configuration.Id, "ls_Grid_Data_Providers_Status_Disconnected");
    }

    public async Task<List<AccessPoint>> GetAccessPoints(DataProvider configuration, FloorReference floorReference, Guid floorImageId, CancellationToken cancellationToken)
    {
        // IncomingId is the provider-side floor id that GetAccessPointsInternal compares with each
        // access point's FloorId.
        if (floorReference.IncomingId is null)
        {
            throw CiscoSpacesBusinessLogicException.CiscoSpacesAccessPointsUnavailable();
        }

        var apResponse = await GetAccessPointsInternal(configuration, floorReference, cancellationToken);
        return MapToAccessPoint(apResponse, floorImageId);
    }

    public IAsyncEnumerable<Client> GetClientsByExternalId(DataProvider configuration, string incomingFloorId, CancellationToken cancellationToken)
    {
        return GetClients(configuration, string.Format(CultureInfo.InvariantCulture, GetClientDataUrlCompositeFormat, configuration.Url, incomingFloorId, "{0}"), cancellationToken);
    }

    private static Map MapFromResponse(MapHierarchyResponse response)
    {
        // The top-level nodes start with empty ancestor name and id lists.
        var children = MapChildrenToMapElements(response.Children, [], []);

        return new Map(children);
    }

    private static List<MapElement> MapChildrenToMapElements(List<MapHierarchyResponse> children, List<string> ancestorNames, List<string> ancestorIds)
    {
        var childrenList = new List<MapElement>();

        // Leaf nodes have an empty Children list, and this is where the recursion stops.
        if (children.Count == 0)
        {
            return childrenList;
        }

        foreach (var child in children)
        {
            // Pass the accumulated names, the list that is intended to be read only
            var childModel = MapHierarchyResponseToMapElement(child, ancestorNames, ancestorIds);
            childrenList.Add(childModel);
        }

        return childrenList;
    }

    // NetworkId can be null, so we use the Id as fallback
    private static string GetId(MapHierarchyResponse response)
    {
        return string.IsNullOrEmpty(response.NetworkId) ? response.Id : response.NetworkId;
    }

    private static List<string> BuildAncestorIds(MapHierarchyResponse response, List<string> currentAncestorIds)
    {
        // Builds a new list each time, so sibling branches never share or change each other's id
        // paths; the node's own id is added only for its children.
        var ancestorIds = new List<string>(currentAncestorIds) { GetId(response) };
        return ancestorIds;
    }

    private static MapElement MapHierarchyResponseToMapElement(MapHierarchyResponse response, List<string> ancestors, List<string> ancestorIds)
    {
        // Example: under root "Org", node "Bldg" stores Ancestors ["Org"] but passes
        // ["Org","Bldg"] to its children; its own name is never in its own Ancestors.
        var currentAncestors = new List<string>(ancestors) { response.Name };
        var updatedAncestorIds = BuildAncestorIds(response, ancestorIds);
        // Children are built depth-first before their parent element is created, so the whole
        // subtree exists when RelationshipData is set.
        var children = MapChildrenToMapElements(response.Children, currentAncestors, updatedAncestorIds);
        // Only the first map of a node is used; any other maps are ignored.
        var ciscoMap = response.Maps?.FirstOrDefault();

        var model = new MapElement
        {
            Id = GetId(response),
            OutgoingId = ciscoMap?.ImagePath,
            Name = response.Name,
            Level = DetermineMapElementLevel(response),
            Details = MapToMapDetails(ciscoMap),
            RelationshipData = new MapRelationshipData
            {
                Ancestors = ancestors,
                AncestorsIds = ancestorIds,
                Children = children
            }
        };

        return model;
    }

    private static MapDetails? MapToMapDetails(CiscoMap? map)
    {
        if (map == null)
        {
            return null;
        }

        // Copies the raw dimensions and image metadata as the API reports them; the unit comes
        // from the map's Unit string.
        var mapDetails = new MapDetails
        {
            Length = map.Length,
            Width = map.Width,
            OffsetX = map.OffsetX,
            OffsetY = map.OffsetY,
            Image = new MapImage
            {
                ImageName = map.ImagePath,
                Width = map.ImageWidth,
                Height = map.ImageHeight,
                Size = map.MaxDimension,
                MaxResolution = map.MaxResolution,
                ZoomLevel = map.ZoomLevel
            },
            Units = DetermineUnitOfMeasurement(map.Unit)
        };

        // The conversion runs once here, on the freshly built details, before they are attached to
        // an element.
        mapDetails.ConvertToInternalUom();
        return mapDetails;
    }

    /// <summary>
    /// baseUrl must contain a "{0}" page placeholder. Paging starts at 1. Because this is an
    /// iterator, clients from earlier pages have already been yielded when a later page fails with
    /// Success false.
    /// </summary>
    private async IAsyncEnumerable<Client> GetClients(DataProvider configuration, string baseUrl, [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        var page = 1;
        bool morePages;
        do
        {
            // Checked before each page request, so a consumer that cancels between pages stops the
            // loop without another HTTP call.
            cancellationToken.ThrowIfCancellationRequested();
            var getClientDataUrl = string.Format(baseUrl, page);

            var clientsElementResponse = await GetResponse<ClientsElementResponse>(configuration, getClientDataUrl, cancellationToken);
            if (!clientsElementResponse.Success)
            {
                throw CiscoSpacesBusinessLogicException.CiscoSpacesClientsUnavailable();
            }

            foreach (var client in clientsElementResponse.Results)
            {
                yield return client;
            }

            morePages = clientsElementResponse.MorePage;
            page++;
        } while (morePages);
    }

    /// <summary>
    /// Exact, case-sensitive match: "feet" or "Meters" map to Unknown.
    /// </summary>
    private static UnitOfMeasurement DetermineUnitOfMeasurement(string unit)
    {
        return unit switch
        {
            "FEET" => UnitOfMeasurement.Feet,
            "METERS" => UnitOfMeasurement.Meters,
            _ => UnitOfMeasurement.Unknown
        };
    }

    /// <summary>
    /// The checks run in a fixed order, so a node tagged both CAMPUS and FLOOR is classed as
    /// Campus, and one tagged BUILDING and ORG as Building.
    /// </summary>
    private static MapElementLevel DetermineMapElementLevel(MapHierarchyResponse source)
    {
        // The Map is treated as a Campus in ASR
        if (source.InferredLocationTypes.Contains("CAMPUS"))
        {
            return MapElementLevel.Campus;
        }

        // The Building is treated as a Building in ASR
        // The Network is also added to the building level in ASR
        if (source.InferredLocationTypes.Contains("BUILDING") || source.InferredLocationTypes.Contains("NETWORK"))
        {
            return MapElementLevel.Building;
        }

        if (source.InferredLocationTypes.Contains("FLOOR"))
        {
            return MapElementLevel.Floor;
        }

        // The Organization is treated as a location group in ASR
        if (source.InferredLocationTypes.Contains("ORG") || source.InferredLocationTypes.Contains("GROUP"))
        {
            return MapElementLevel.LocationGroup;
        }

        return MapElementLevel.Unknown;
    }

    /// <summary>
    /// A new client comes from the factory on each call. The bearer header is added only when an
    /// OAuth access token credential exists; otherwise the request goes out without authorization.
    /// </summary>
    private async Task<HttpContent> GetContent(DataProvider dataProvider, string url, CancellationToken cancellationToken)
    {
        try
        {
            var httpClient = _httpClientFactory.CreateClient();
            if (dataProvider.Credentials.TryGetValue(CredentialType.OAuthAccessToken, out var credential))
            {
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", credential.Secret);
            }

            var responseMessage = await httpClient.GetAsync(url, cancellationToken);
            responseMessage.EnsureSuccessStatusCode();
            return responseMessage.Content;
        }
        catch (TaskCanceledException exception) when (!cancellationToken.IsCancellationRequested)
        {
            throw CiscoSpacesBusinessLogicException.Timeout(exception);
        }
        catch (HttpRequestException httpRequestException)
        {
            // 401 and 403 map to unauthorized, 404 to URL not found, and any 5xx to unavailable.
            // Other codes, such as 400 or 429, fall through to the checks below.
            switch (httpRequestException.StatusCode)
            {
                case System.Net.HttpStatusCode.Unauthorized:
                case System.Net.HttpStatusCode.Forbidden:
                    throw CiscoSpacesBusinessLogicException.UnauthorizedException(httpRequestException);
                case System.Net.HttpStatusCode.NotFound:
                    throw CiscoSpacesBusinessLogicException.UrlNotFound(httpRequestException);
                case >= System.Net.HttpStatusCode.InternalServerError:
                    throw CiscoSpacesBusinessLogicException.CiscoSpacesIsUnavailable(httpRequestException);
            }

            // Connection failures carry no status code, so a failed host lookup can only be
            // recognized by its message text.
            if (httpRequestException.Message.Contains("No such host is known"))
            {
                throw CiscoSpacesBusinessLogicException.HostNotFound(httpRequestException);
            }

            throw CiscoSpacesBusinessLogicException.UnknownCiscoSpacesException(httpRequestException.Message, httpRequestException);
        }
    }

    /// <summary>
    /// Reads the whole body as a string and matches property names case-insensitively. The result
    /// is null when the body is the JSON literal null.
    /// </summary>
    private async Task<TResponse?> GetResponse<TResponse>(DataProvider dataProvider, string url, CancellationToken cancellationToken)
    {
        var httpContent = await GetContent(dataProvider, url, cancellationToken);
        var responseString = await httpContent.ReadAsStringAsync(cancellationToken);
        var options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };
        var response = JsonSerializer.Deserialize<TResponse>(responseString, options);
        return response;
    }

    /// <summary>
    /// Walks the element tree depth-first. It converts each element's details and resets OutgoingId
    /// to the image name, which is null when the element has no details or image.
    /// </summary>
    private void ConvertToInternalUom(IEnumerable<MapElement> elements)
    {
        foreach (var element in elements)
        {
            element.Details?.ConvertToInternalUom();
            element.OutgoingId = element.Details?.Image?.ImageName;

            // Recursively apply ConvertToInternalUom to child elements
            if (element.RelationshipData != null)
            {
                ConvertToInternalUom(element.RelationshipData.Children);
            }
        }
    }

    private async Task<List<AccessPointResponse>> GetAccessPointsInternal(DataProvider configuration, FloorReference floorReference, CancellationToken cancellationToken)
    {
        // The full list of access points is fetched and then filtered here by FloorId; a null body
        // gives an empty list rather than an exception.
        var result = await GetResponse<List<AccessPointResponse>>(configuration, string.Format(CultureInfo.InvariantCulture, GetAccessPointsUrl, configuration.Url), cancellationToken);
        return result?.FindAll(ap => ap.FloorId == floorReference.IncomingId) ?? [];
    }

    private static List<AccessPoint> MapToAccessPoint(List<AccessPointResponse> apResponse, Guid floorImageId)
    {
        var accessPoints = new List<AccessPoint>();

        foreach (var response in apResponse)
        {
            // Each access point's coordinates are converted using the unit reported in its own
            // MapCoordinates.
            UnitOfMeasurement units = DetermineUnitOfMeasurement(response.MapCoordinates.Unit);
            accessPoints.Add(new AccessPoint
            {
                Name = response.DisplayName,
                Manufacturer = "Cisco",
                Model = response.Model,
                BssIds = BssIdUtils.GenerateBssIds(response.RadioMacAddress, "Unknown", [], 0, 16, false),
                BaseMacAddress = response.RadioMacAddress,
                AccessPointPlacementModel = new AccessPointPlacementModel
                {
                    AccessPointId = Guid.Empty,
                    Position = new Point(
                        (double)response.MapCoordinates.X.Convert(units),
                        (double)response.MapCoordinates.Y.Convert(units)),
                    FloorImageId = floorImageId,
                    DeviceType = SmartObjectType.AccessPoint
                }
            });
        }

        return accessPoints;
    }
}
