/*
 * Provides the location adapter that calls a vendor location API over HTTP and turns its JSON into
 * the platform's map, access point and client models. Every call goes through GetContent, which
 * attaches an optional bearer token and converts HTTP failures into
 * CiscoSpacesBusinessLogicException. GetResponse then deserializes the body. The map hierarchy is
 * walked recursively into MapElement trees, and each element's OutgoingId is the image path that
 * GetFloorImage later sends back. Access points are read first from the list endpoint filtered by
 * floor, falling back to the per-floor v2 endpoint. Clients are streamed lazily, page by page.
 */
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Text;
using Microsoft.Extensions.Logging;
using NetTopologySuite.Geometries;
using Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Location.Exceptions;
using Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Location.Responses;
using Dratavo.DorriRo.LocationService.DataAdapters.Common.AccessPoints;
using Dratavo.DorriRo.LocationService.Framework.Contracts.AccessPoints;
using Dratavo.DorriRo.LocationService.Framework.Contracts.DataProviders;
using Dratavo.DorriRo.LocationService.Framework.Contracts.Locations;
using Dratavo.DorriRo.LocationService.Framework.Contracts.SmartObjectPlacement;
using Dratavo.DorriRo.LocationService.Framework.Core;

namespace Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Location;

internal class CiscoAdapter(
	IHttpClientFactory httpClientFactory,
	ILogger<CiscoAdapter> logger
) : ILocationDataAdapterInternal, ICiscoAdapter
{
	/// <summary>
	/// URL templates whose first placeholder is always the provider's base Url; the remaining
	/// placeholders are filled by the method that uses each template.
	/// </summary>
	internal const string GetFloorImageUrl = "{0}/api/location/v2/map/floor/image?imagePath={1}&imageType={2}";
	internal const string GetMapHierarchyUrl = "{0}/api/location/v2/map/locationhierarchy";
	internal const string GetClientDataUrl = "{0}/api/location/v1/clients?floorId={1}&page={2}";
	internal const string GetAccessPointsUrl = "{0}/api/location/v1/accessPoints/list";
	internal const string GetAccessPointsUrlV2 = "{0}/api/location/v2/map/floor/{1}";

	/// <summary>
	/// Parsed once so repeated formatting of these templates skips re-parsing the format string.
	/// </summary>
	internal static readonly CompositeFormat GetClientDataUrlCompositeFormat = CompositeFormat.Parse(GetClientDataUrl);
	internal static readonly CompositeFormat GetAccessPointsUrlCompositeFormat = CompositeFormat.Parse(GetAccessPointsUrl);
	internal static readonly CompositeFormat GetAccessPointsUrlV2CompositeFormat = CompositeFormat.Parse(GetAccessPointsUrlV2);

	public DataProviderType DataProviderType => DataProviderType.Cisco;

	public async Task<byte[]> GetFloorImage(
		FloorReference floorReference,
		DataProvider configuration,
		CancellationToken cancellationToken)
	{
		// OutgoingId holds the first map's ImagePath from the hierarchy, so a floor without a map
		// image fails here before any request is sent.
		if (string.IsNullOrEmpty(floorReference.OutgoingId)) throw CiscoSpacesBusinessLogicException.CiscoSpacesFloorImageUnavailable();
		// UriBuilder turns the formatted string into an absolute URI; the image type is fixed to
		// PNG.
		var url = new UriBuilder(string.Format(CultureInfo.InvariantCulture, GetFloorImageUrl, configuration.Url, floorReference.OutgoingId, "image/png")).Uri.AbsoluteUri;
		var imageContent = await GetContent(configuration, url, cancellationToken);

		// A missing Content-Length header counts the same as an empty body, so a response without
		// that header is reported as unavailable.
		if (imageContent.Headers.ContentLength is null or 0) throw CiscoSpacesBusinessLogicException.CiscoSpacesFloorImageUnavailable();

		return await imageContent.ReadAsByteArrayAsync(cancellationToken);
	}

	public async Task<Map> GetMapHierarchy(DataProvider configuration, CancellationToken cancellationToken)
	{
		var map = await GetResponse<MapHierarchyResponse>(configuration, string.Format(GetMapHierarchyUrl, configuration.Url), cancellationToken);
		// A null body or one reporting zero children is treated as no hierarchy rather than an
		// empty map.
		if (map != null && map.ChildCount != 0) return MapFromResponse(map);
		throw CiscoSpacesBusinessLogicException.CiscoSpacesMapHierarchyUnavailable();
	}

	public async Task<ConnectionStatus> TestConnection(DataProvider configuration, CancellationToken cancellationToken)
	{
		var mapResponseMessage = await GetResponse<MapHierarchyResponse>(configuration, string.Format(GetMapHierarchyUrl, configuration.Url), cancellationToken);
		// Only a non-null Children list counts as connected; HTTP and timeout failures from
		// GetContent are thrown, not turned into a Disconnected status.
		return mapResponseMessage?.Children != null ? ConnectionStatus.Connected(configuration.Id) : ConnectionStatus.Disconnected(configuration.Id, "ls_Grid_Data_Providers_Status_Disconnected");
	}

	public async Task<List<AccessPoint>> GetAccessPoints(DataProvider configuration, FloorReference floorReference, Guid floorImageId, CancellationToken cancellationToken)
	{
		if (floorReference.IncomingId is null)
		{
			throw CiscoSpacesBusinessLogicException.CiscoSpacesAccessPointsUnavailable();
		}

		// The list endpoint returns access points for all floors, filtered here by IncomingId; the
		// v2 floor endpoint is tried only when that filter leaves nothing.
		var apResponse = await GetAccessPointsInternal(configuration, floorReference, cancellationToken);

		if (apResponse.Count != 0)
		{
			return MapToAccessPoint(apResponse, floorImageId);
		}

		var versionTwoResponse = await GetAccessPointsInternalVersionTwo(configuration, floorReference, cancellationToken);

		return versionTwoResponse is null ? [] : MapVersionTwoToAccessPoint(versionTwoResponse, floorImageId);
	}

	public IAsyncEnumerable<Client> GetClientsByExternalId(DataProvider configuration, string incomingFloorId, CancellationToken cancellationToken)
	{
		// Passing the literal "{0}" as the page argument keeps a placeholder for GetClients; with
		// Url "U" and floor "F7" this yields "U/api/location/v1/clients?floorId=F7&page={0}".
		return GetClients(configuration, string.Format(CultureInfo.InvariantCulture, GetClientDataUrlCompositeFormat, configuration.Url, incomingFloorId, "{0}"), cancellationToken);
	}

	/// <summary>
	/// Runs lazily: no request is made until the caller enumerates, and each page is fetched only
	/// after the previous page's clients have been yielded.
	/// </summary>
	private async IAsyncEnumerable<Client> GetClients(DataProvider configuration, string baseUrl, [EnumeratorCancellation] CancellationToken cancellationToken)
	{
		var page = 1;
		var hasMorePages = true;

		while (hasMorePages)
		{
			cancellationToken.ThrowIfCancellationRequested();
			// Fills the page placeholder left by GetClientsByExternalId, starting at page 1.
			var url = string.Format(baseUrl, page);
			var clientsResponse = await GetResponse<ClientsElementResponse>(configuration, url, cancellationToken);

			// A page with Success false stops the stream with an exception, even after earlier
			// pages were already yielded.
			if (!clientsResponse!.Success)
			{
				throw CiscoSpacesBusinessLogicException.CiscoSpacesClientsUnavailable();
			}

			foreach (var client in clientsResponse.Results)
			{
				yield return client;
			}

			// Paging continues only while the service sets MorePage, so a page without that flag
			// ends the stream.
			hasMorePages = clientsResponse.MorePage;
			page++;
		}
	}

	private static Map MapFromResponse(MapHierarchyResponse response)
	{
		// Top-level nodes start with empty ancestor lists, so they carry no ancestors.
		var elements = MapChildrenToMapElements(response.Children, [], []);
		return new Map(elements);
	}

	/// <summary>
	/// Recurses through MapHierarchyResponseToMapElement, which calls back here for each node's
	/// children, so the result mirrors the full tree depth.
	/// </summary>
	private static List<MapElement> MapChildrenToMapElements(List<MapHierarchyResponse> children, List<string> ancestorNames, List<string> ancestorIds)
	{
		List<MapElement> mapChildrenToMapElements = [];

		if (children.Count == 0) return mapChildrenToMapElements;

		foreach (var child in children)
		{
			var item = MapHierarchyResponseToMapElement(child, ancestorNames, ancestorIds);
			mapChildrenToMapElements.Add(item);
		}

		return mapChildrenToMapElements;
	}

	/// <summary>
	/// NetworkId takes precedence over Id whenever it is non-empty.
	/// </summary>
	private static string GetId(MapHierarchyResponse response) => string.IsNullOrEmpty(response.NetworkId) ? response.Id : response.NetworkId;
	private static List<string> BuildAncestorIds(MapHierarchyResponse response, List<string> currentAncestorIds) => [.. currentAncestorIds, GetId(response)];

	private static MapElement MapHierarchyResponseToMapElement(
		MapHierarchyResponse response,
		List<string> ancestors,
		List<string> ancestorIds)
	{
		// Each element stores its parent's ancestor lists, while its children receive copies
		// extended with this node. For Campus "C" > Building "B" > Floor "F", F gets Ancestors [C,
		// B] and its own name is not included.
		var updatedAncestors = new List<string>(ancestors) { response.Name! };
		// BuildAncestorIds returns a new list, so siblings never see each other's ids appended to
		// a shared list.
		var updatedAncestorIds = BuildAncestorIds(response, ancestorIds);
		var children = MapChildrenToMapElements(response.Children, updatedAncestors, updatedAncestorIds);

		// Only the first map of a node is used for details and for the OutgoingId that
		// GetFloorImage sends back.
		var firstMap = response.Maps?.FirstOrDefault();

		return new MapElement
		{
			Id = GetId(response),
			OutgoingId = firstMap?.ImagePath,
			Name = response.Name!,
			Level = DetermineMapElementLevel(response),
			Details = MapToMapDetails(firstMap),
			RelationshipData = new MapRelationshipData
			{
				Ancestors = ancestors,
				AncestorsIds = ancestorIds,
				Children = children
			}
		};
	}

	/// <summary>
	/// Returns null for nodes without a map, so Details stays null on elements such as campuses or
	/// buildings that have no image.
	/// </summary>
	private static MapDetails? MapToMapDetails(CiscoMap? map)
	{
		if (map == null)
		{
			return null;
		}

		var mapDetails = new MapDetails
		{
			Length = (float)map.Length,
			Width = (float)map.Width,
			OffsetX = (float)map.OffsetX,
			OffsetY = (float)map.OffsetY,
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

		// ConvertToInternalUom runs on every details object built here, after all fields including
		// Units are set.
		mapDetails.ConvertToInternalUom();

		return mapDetails;
	}

	/// <summary>
	/// Matching is exact and case-sensitive; null, lowercase or any other text maps to None.
	/// </summary>
	private static UnitOfMeasurement DetermineUnitOfMeasurement(string? unit) => unit switch
	{
		"FEET" => UnitOfMeasurement.Imperial,
		"METERS" => UnitOfMeasurement.Metric,
		_ => UnitOfMeasurement.None
	};

	/// <summary>
	/// Checks run in a fixed order, so a node listing several types gets the first match: CAMPUS
	/// beats BUILDING, which beats FLOOR, which beats ORG or GROUP. NETWORK counts as a building.
	/// </summary>
	private static MapElementLevel DetermineMapElementLevel(MapHierarchyResponse source)
	{
		if (source.InferredLocationTypes.Contains("CAMPUS")) return MapElementLevel.Campus;
		if (source.InferredLocationTypes.Contains("BUILDING") || source.InferredLocationTypes.Contains("NETWORK")) return MapElementLevel.Building;
		if (source.InferredLocationTypes.Contains("FLOOR")) return MapElementLevel.Floor;
		if (source.InferredLocationTypes.Contains("ORG") || source.InferredLocationTypes.Contains("GROUP")) return MapElementLevel.Folder;
		return MapElementLevel.None;
	}

	private async Task<HttpContent> GetContent(DataProvider dataProvider, string url, CancellationToken cancellationToken)
	{
		try
		{
			// A new client is created for every request, so the authorization header set below
			// applies only to this call.
			var httpClient = httpClientFactory.CreateClient();

			// Without a Secret credential the request is sent with no Authorization header.
			if (dataProvider.Credentials.TryGetValue(CredentialType.Secret, out var credential))
			{
				httpClient.DefaultRequestHeaders.Authorization = new("Bearer", credential.Secret);
			}

			var httpResponseMessage = await httpClient.GetAsync(url, cancellationToken);
			// Non-success statuses throw HttpRequestException with StatusCode set, which the catch
			// below maps to specific exceptions.
			httpResponseMessage.EnsureSuccessStatusCode();
			return httpResponseMessage.Content;
		}
		catch (TaskCanceledException ex) when (!cancellationToken.IsCancellationRequested)
		{
			// A TaskCanceledException not caused by the caller's token is reported as a timeout.
			throw CiscoSpacesBusinessLogicException.Timeout(ex);
		}
		catch (HttpRequestException httpRequestException)
		{
			switch (httpRequestException.StatusCode)
			{
				case System.Net.HttpStatusCode.Unauthorized or System.Net.HttpStatusCode.Forbidden:
					throw CiscoSpacesBusinessLogicException.UnauthorizedException(httpRequestException);
				case System.Net.HttpStatusCode.NotFound:
					throw CiscoSpacesBusinessLogicException.UrlNotFound(httpRequestException);
				// Covers every status from 500 upward; other statuses such as 400 fall through to
				// the message checks below.
				case >= System.Net.HttpStatusCode.InternalServerError:
					throw CiscoSpacesBusinessLogicException.CiscoSpacesIsUnavailable(httpRequestException);
			}

			// Requests that fail before any response have no status code, so host-resolution
			// failures are recognized by their error kind or their message text.
			if (httpRequestException.HttpRequestError == HttpRequestError.NameResolutionError || httpRequestException.Message.Contains("No such host is known"))
			{
				throw CiscoSpacesBusinessLogicException.HostNotFound(httpRequestException);
			}

			throw CiscoSpacesBusinessLogicException.UnknownCiscoSpacesException(httpRequestException.Message, httpRequestException);
		}
	}

	private async Task<TResponse?> GetResponse<TResponse>(DataProvider dataProvider, string url, CancellationToken cancellationToken)
	{
		var httpContent = await GetContent(dataProvider, url, cancellationToken);
		var responseString = await httpContent.ReadAsStringAsync(cancellationToken);
		// Case-insensitive matching lets the response's property names bind regardless of casing;
		// a JSON body of null deserializes to null, which callers must handle.
		var options = new System.Text.Json.JsonSerializerOptions { PropertyNameCaseInsensitive = true };
		return System.Text.Json.JsonSerializer.Deserialize<TResponse>(responseString, options);
	}

	private void ConvertToInternalUom(IEnumerable<MapElement> elements)
	{
		foreach (var element in elements)
		{
			element.Details?.ConvertToInternalUom();
			element.OutgoingId = element.Details?.Image?.ImageName;
			if (element.RelationshipData != null)
			{
				ConvertToInternalUom(element.RelationshipData.Children);
			}
		}
	}

	private async Task<List<AccessPointResponse>> GetAccessPointsInternal(DataProvider configuration, FloorReference floorReference, CancellationToken cancellationToken)
	{
		var result = await GetResponse<List<AccessPointResponse>>(
			configuration,
			string.Format(CultureInfo.InvariantCulture, GetAccessPointsUrlCompositeFormat, configuration.Url),
			cancellationToken);

		// A null body yields an empty list, which makes GetAccessPoints fall back to the v2
		// endpoint.
		return result != null
			? result.FindAll(ap => ap.FloorId == floorReference.IncomingId)
			: [];
	}

	private async Task<AccessPointParentResponseV2?> GetAccessPointsInternalVersionTwo(DataProvider configuration, FloorReference floorReference, CancellationToken cancellationToken) => await GetResponse<AccessPointParentResponseV2>(
		configuration,
		string.Format(CultureInfo.InvariantCulture, GetAccessPointsUrlV2CompositeFormat, configuration.Url, floorReference.IncomingId),
		cancellationToken);

	private List<AccessPoint> MapToAccessPoint(List<AccessPointResponse> apResponse, Guid floorImageId)
	{
		List<AccessPoint> accessPoints = [];
		foreach (var response in apResponse)
		{
			// SkipAccessPoint has already verified MapCoordinates, Unit, X and Y for every entry
			// that gets past this check, so the null-forgiving accesses below cannot hit null.
			if (SkipAccessPoint(response.DisplayName, response.RadioMacAddress, response.MapCoordinates))
			{
				continue;
			}

			var unitOfMeasurement = DetermineUnitOfMeasurement(response.MapCoordinates!.Unit);

			var nameIsNullOrEmpty = string.IsNullOrEmpty(response.DisplayName);
			var modelIsNullOrEmpty = string.IsNullOrEmpty(response.Model);

			if (nameIsNullOrEmpty)
			{
				logger.LogDebug("No name given for Access Point, defaulting to 'Unknown'");
			}

			if (modelIsNullOrEmpty)
			{
				logger.LogDebug("No model given for Access Point, defaulting to 'Unknown'");
			}

			var name = nameIsNullOrEmpty ? "Unknown" : response.DisplayName;
			var model = modelIsNullOrEmpty ? "Unknown" : response.Model;

			// AccessPointId is left empty, and the position is converted from the response's unit
			// through UnitConverter.
			accessPoints.Add(new AccessPoint
			{
				Name = name!,
				Manufacturer = "Cisco",
				Model = model!,
				BssIds = BssIdUtils.GenerateBssIds(response.RadioMacAddress, "Unknown", []),
				BaseMacAddress = response.RadioMacAddress,
				AccessPointPlacementModel = new AccessPointPlacementModel
				{
					AccessPointId = Guid.Empty,
					Position = new Point(UnitConverter.Convert(response.MapCoordinates.X!.Value, unitOfMeasurement), UnitConverter.Convert(response.MapCoordinates.Y!.Value, unitOfMeasurement)),
					FloorImageId = floorImageId,
					DeviceType = SmartObjectType.AccessPoint
				}
			});
		}

		return accessPoints;
	}

	private List<AccessPoint> MapVersionTwoToAccessPoint(AccessPointParentResponseV2 apResponse, Guid floorImageId)
	{
		List<AccessPoint> accessPoints = [];

		foreach (var response in apResponse.AccessPoints)
		{
			// The flat X, Y and Unit fields are wrapped in a MapCoordinates so both response
			// versions share the same skip checks.
			if (SkipAccessPoint(response.Name, response.MacAddress, new MapCoordinates { X = response.X, Y = response.Y, Unit = response.Unit }))
			{
				continue;
			}

			var unitOfMeasurement = DetermineUnitOfMeasurement(response.Unit!);
			var nameIsNullOrEmpty = string.IsNullOrEmpty(response.Name);
			var modelIsNullOrEmpty = string.IsNullOrEmpty(response.Model);

			if (nameIsNullOrEmpty)
			{
				logger.LogDebug("No name given for Access Point, defaulting to 'Unknown'");
			}

			if (modelIsNullOrEmpty)
			{
				logger.LogDebug("No model given for Access Point, defaulting to 'Unknown'");
			}

			var name = nameIsNullOrEmpty ? "Unknown" : response.Name;
			var model = modelIsNullOrEmpty ? "Unknown" : response.Model;

			accessPoints.Add(new AccessPoint
			{
				Name = name!,
				Manufacturer = "Cisco",
				Model = model!,
				BssIds = BssIdUtils.GenerateBssIds(response.MacAddress, "Unknown", []),
				BaseMacAddress = response.MacAddress,
				AccessPointPlacementModel = new AccessPointPlacementModel
				{
					AccessPointId = Guid.Empty,
					Position = new Point(UnitConverter.Convert(response.X!.Value, unitOfMeasurement), UnitConverter.Convert(response.Y!.Value, unitOfMeasurement)),
					FloorImageId = floorImageId,
					DeviceType = SmartObjectType.AccessPoint
				}
			});
		}

		return accessPoints;
	}

	/// <summary>
	/// Returns true at the first missing value in the order MAC, coordinates, unit, X, Y, and logs
	/// only that reason. A non-empty unit that DetermineUnitOfMeasurement does not recognize still
	/// passes and maps to None.
	/// </summary>
	private bool SkipAccessPoint(string? name, string? mac, MapCoordinates? mapCoordinates)
	{
		if (string.IsNullOrEmpty(mac))
		{
			logger.LogError("No BaseMacAddress could be found for access point with Name {Name}, skipping", name);
			return true;
		}

		if (mapCoordinates == null)
		{
			logger.LogError("Access Point with Name {Name} must be skipped due to missing MapCoordinates.", name);
			return true;
		}

		if (string.IsNullOrEmpty(mapCoordinates.Unit))
		{
			logger.LogError("No Unit could be found for access point with Name {Name}, skipping as we will be unable to calculate correct co-ordinate", name);
			return true;
		}

		if (mapCoordinates.X is null)
		{
			logger.LogError("Access Point with Name {Name} must be skipped due to missing X coordinate.", name);
			return true;
		}

		if (mapCoordinates.Y is null)
		{
			logger.LogError("Access Point with Name {Name} must be skipped due to missing Y coordinate.", name);
			return true;
		}

		return false;
	}
}
