/*
 * Serves the location service from the Juniper cloud REST API: floor images, an
 * organization/site/map hierarchy, clients on a map, access points and a connection check. Each
 * public method issues GET requests through Request or RequestWithHeaders. Both share GetResponse,
 * which builds the address, adds the token header and turns error statuses into business
 * exceptions. Cancellations are rethrown as a Timeout business exception. The hierarchy is fetched
 * in two concurrent stages: organization and site lookups push site ids into a channel, and a
 * second parallel loop drains it to fetch maps, all into one shared concurrent dictionary that
 * BuildLocations then links into parents and children.
 */
using System.Collections.Concurrent;
using System.Globalization;
using System.Net;
using System.Net.Http.Headers;
using System.Text.Json;
using System.Threading.Channels;
using Microsoft.Extensions.Logging;
using Dratavo.DorriRo.LocationService.DataAdapters.Juniper.Location.Exceptions;
using Dratavo.DorriRo.LocationService.DataAdapters.Juniper.Location.Responses;
using Dratavo.DorriRo.LocationService.Framework.Contracts.AccessPoints;
using Dratavo.DorriRo.LocationService.Framework.Contracts.DataProviders;
using Dratavo.DorriRo.LocationService.Framework.Contracts.Locations;

namespace Dratavo.DorriRo.LocationService.DataAdapters.Juniper.Location;

/// <inheritdoc cref="IJuniperAdapter"/>
internal sealed class JuniperAdapter : ILocationDataAdapterInternal, IJuniperAdapter
{
    private readonly IHttpClientFactory _httpClientFactory;
    private readonly ILogger<JuniperAdapter> _logger;
    /// <summary>
    /// Sent as the limit query parameter when paging devices; the header-reported page count
    /// decides how many pages are read.
    /// </summary>
    private const int DefaultPageLimit = 100;

    public DataProviderType DataProviderType => DataProviderType.Juniper;

    /// <summary>
    /// Case-insensitive matching lets API property names bind to the response types whatever their
    /// casing.
    /// </summary>
    private readonly JsonSerializerOptions _jsonOptions = new()
    {
        PropertyNameCaseInsensitive = true
    };

    public JuniperAdapter(IHttpClientFactory httpClientFactory, ILogger<JuniperAdapter> logger)
    {
        _httpClientFactory = httpClientFactory;
        _logger = logger;
    }

    /// <inheritdoc />
    public async Task<byte[]> GetFloorImage(FloorReference floorReference, DataProvider configuration, CancellationToken cancellationToken)
    {
        try
        {
            // Only the site and map ids are needed here; the organization id is discarded.
            var (_, siteId, mapId) = JuniperHelper.ParseFloorReferenceForAddress(floorReference);

            var map = await Request<JuniperMapResponse>(configuration, $"sites/{siteId}/maps/{mapId}", cancellationToken);

            // An empty or missing Url means the map has no image, so the dedicated exception is
            // raised instead of trying to build a Uri from it.
            if (string.IsNullOrEmpty(map.Url))
            {
                throw JuniperBusinessLogicException.FloorImageUnavailable();
            }

            // The image Url is absolute and is fetched without the Authorization token header.
            return await Download(map.Url, cancellationToken);
        }
        catch (Exception ex) when (ex is TaskCanceledException or OperationCanceledException)
        {
            // Covers both a cancelled token and an HttpClient timeout (which surfaces as
            // TaskCanceledException), reporting either as Timeout with the original as inner
            // exception.
            throw JuniperBusinessLogicException.Timeout(ex);
        }
    }

    /// <inheritdoc />
    public async Task<Map> GetMapHierarchy(DataProvider configuration, CancellationToken cancellationToken)
    {
        try
        {
            var locations = await BuildLocationDictionary(configuration, cancellationToken);

            // Roots are the elements with no ancestors, which are the organizations. An element
            // whose RelationshipData is null compares as not equal to 0 and is left out.
            return new Map(
                BuildLocations(locations).Values.Where(item => item.RelationshipData?.Ancestors.Count == 0).ToList());
        }
        catch (Exception ex) when (ex is TaskCanceledException or OperationCanceledException)
        {
            throw JuniperBusinessLogicException.Timeout(ex);
        }
    }

    /// <inheritdoc />
    public async Task<IReadOnlyList<JuniperClient>> GetClients(FloorReference floorReference, DataProvider configuration, CancellationToken cancellationToken)
    {
        try
        {
            // The organization id is passed to each client; Guid.Parse throws FormatException if
            // it is not a Guid, and that exception is not converted.
            var (orgId, siteId, mapId) = JuniperHelper.ParseFloorReferenceForAddress(floorReference);
            var address = $"sites/{siteId}/stats/maps/{mapId}/clients";
            var clients = await Request<JuniperClientResponse[]>(configuration, address, cancellationToken);

            return clients.Select(item => item.ToJuniperClient(Guid.Parse(orgId))).ToList();
        }
        catch (Exception ex) when (ex is TaskCanceledException or OperationCanceledException)
        {
            throw JuniperBusinessLogicException.Timeout(ex);
        }
    }

    /// <inheritdoc />
    public async Task<ConnectionStatus> TestConnection(DataProvider configuration, CancellationToken cancellationToken)
    {
        try
        {
            var result = await Request<JuniperSelfResponse>(configuration, "self", cancellationToken);
            // A token with no privileges reaches nothing, so the provider is reported disconnected
            // with a localization key.
            if (result.Privileges.Length == 0)
            {
                return ConnectionStatus.Disconnected(configuration.Id, "ls_Grid_Data_Providers_Status_Disconnected");
            }

            // The API is reachable, but without a stored Location credential the provider is
            // flagged as needing attention rather than connected.
            return configuration.Credentials.ContainsKey(CredentialType.Location) ? ConnectionStatus.Connected(configuration.Id) :
                ConnectionStatus.AttentionRequired(configuration.Id, "ls_Data_Providers_Secret_Attention_Required_Message");
        }
        catch (Exception ex) when (ex is TaskCanceledException or OperationCanceledException)
        {
            throw JuniperBusinessLogicException.Timeout(ex);
        }
    }

    /// <inheritdoc />
    public async Task<List<AccessPoint>> GetAccessPoints(
        DataProvider configuration, FloorReference floorReference, Guid floorImageId, CancellationToken cancellationToken)
    {
        try
        {
            var (_, siteId, mapId) = JuniperHelper.ParseFloorReferenceForAddress(floorReference);
            // Devices are paged site-wide and filtered to this map, while WLANs and tags are
            // fetched for the whole site; the three calls run one after another.
            var devices = await GetDevicesFilteredByMapId(siteId, mapId, configuration, cancellationToken);

            var wlans = await GetWlans(siteId, configuration, cancellationToken);
            var wxTags = await GetWxTags(siteId, configuration, cancellationToken);

            return JuniperAccessPointMapper.MapToAccessPoints(devices, wlans, wxTags, floorImageId);
        }
        catch (Exception ex) when (ex is TaskCanceledException or OperationCanceledException)
        {
            throw JuniperBusinessLogicException.Timeout(ex);
        }
    }

    /// <summary>
    /// Creates a client per call and disposes it in finally, so each single-shot request is
    /// independent of the paged requests that share a client.
    /// </summary>
    private async Task<T> Request<T>(DataProvider dataProvider, string address, CancellationToken cancellationToken)
    {
        var httpClient = _httpClientFactory.CreateClient();

        try
        {
            // GetResponse throws for non-success statuses, so only successful bodies reach
            // deserialization.
            using var response = await GetResponse(httpClient, dataProvider, address, cancellationToken);

            await using var stream = await response.Content.ReadAsStreamAsync(cancellationToken);

            T result;

            try
            {
                // A body of JSON null deserializes to null and is treated as an invalid format,
                // the same as malformed JSON.
                result = await JsonSerializer.DeserializeAsync<T>(stream, _jsonOptions, cancellationToken)
                         ?? throw JuniperBusinessLogicException.InvalidFormat();
            }
            catch (JsonException ex)
            {
                throw JuniperBusinessLogicException.InvalidFormat(ex);
            }

            return result;
        }
        finally
        {
            httpClient.Dispose();
        }
    }

    /// <summary>
    /// The caller owns the HttpClient so several pages reuse one client; the headers are returned
    /// so paging can read x-page-total.
    /// </summary>
    private async Task<(T data, HttpResponseHeaders headers)> RequestWithHeaders<T>(HttpClient httpClient, DataProvider dataProvider, string address, CancellationToken cancellationToken)
    {
        using var response = await GetResponse(httpClient, dataProvider, address, cancellationToken);

        await using var stream = await response.Content.ReadAsStreamAsync(cancellationToken);

        T result;

        try
        {
            result = await JsonSerializer.DeserializeAsync<T>(stream, _jsonOptions, cancellationToken)
                     ?? throw JuniperBusinessLogicException.InvalidFormat();
        }
        catch (JsonException ex)
        {
            throw JuniperBusinessLogicException.InvalidFormat(ex);
        }

        return (result, response.Headers);
    }

    private static async Task<HttpResponseMessage> GetResponse(HttpClient httpClient, DataProvider dataProvider, string address, CancellationToken cancellationToken)
    {
        // Yields null when no Organization credential has a non-blank secret; the header value is
        // then just "Token ".
        var organizationToken = OrganizationToken(dataProvider);
        address = MakeAddress(address, dataProvider);

        using var request = new HttpRequestMessage();
        request.Method = HttpMethod.Get;
        request.RequestUri = new Uri(address);
        request.Headers.Add("Accept", "application/json");
        request.Headers.Add("Authorization", $"Token {organizationToken}");

        // Checking first makes an already-cancelled token throw OperationCanceledException before
        // any network work.
        cancellationToken.ThrowIfCancellationRequested();
        var response = await httpClient.SendAsync(request, cancellationToken);

        if (response.IsSuccessStatusCode)
        {
            return response;
        }

        // The response is disposed here because the caller never receives it; its StatusCode is
        // still readable afterwards.
        response.Dispose();
        throw GetExceptionForWebError(response.StatusCode);
    }

    private async Task<byte[]> Download(string address, CancellationToken cancellationToken)
    {
        // Download builds its own request without the Accept or Authorization headers used by
        // GetResponse.
        using var httpClient = _httpClientFactory.CreateClient();
        using var request = new HttpRequestMessage { Method = HttpMethod.Get, RequestUri = new Uri(address) };

        cancellationToken.ThrowIfCancellationRequested();
        var response = await httpClient.SendAsync(request, cancellationToken);

        return response.IsSuccessStatusCode ? await response.Content.ReadAsByteArrayAsync(cancellationToken) : throw GetExceptionForWebError(response.StatusCode);
    }

    /// <summary>
    /// Maps HTTP failures to business errors, e.g. 403 gives Unauthorized, 502 gives Unavailable
    /// and 400 falls through to UnknownException.
    /// </summary>
    private static JuniperBusinessLogicException GetExceptionForWebError(HttpStatusCode code) => code switch
    {
        HttpStatusCode.RequestTimeout => JuniperBusinessLogicException.Timeout(),
        HttpStatusCode.TooManyRequests => JuniperBusinessLogicException.TooManyRequests(),
        HttpStatusCode.NotFound => JuniperBusinessLogicException.UrlNotFound(),
        HttpStatusCode.Unauthorized or HttpStatusCode.Forbidden => JuniperBusinessLogicException.Unauthorized(),
        HttpStatusCode.InternalServerError or
        HttpStatusCode.BadGateway or HttpStatusCode.ServiceUnavailable or HttpStatusCode.GatewayTimeout => JuniperBusinessLogicException.Unavailable(),
        _ => JuniperBusinessLogicException.UnknownException()
    };

    private static string? OrganizationToken(DataProvider dataProvider)
    {
        // Takes the first matching credential in the dictionary's enumeration order.
        return dataProvider.Credentials.Values.FirstOrDefault(item => item.CredentialType == CredentialType.Organization && !string.IsNullOrWhiteSpace(item.Secret))?.Secret;
    }

    private static string MakeAddress(string address, DataProvider configuration)
    {
        // Leading spaces and slashes are stripped from the relative part so exactly one slash
        // joins it to the Url: "base" with " /sites/5" gives "base/sites/5". A trailing slash on
        // the Url is kept as is.
        return string.Join("/", configuration.Url, address.TrimStart(' ', '/').Trim());
    }

    private async Task<IReadOnlyDictionary<Guid, IJuniperLocationResponse>> BuildLocationDictionary(DataProvider configuration, CancellationToken cancellationToken)
    {
        var self = await Request<JuniperSelfResponse>(configuration, "self", cancellationToken);
        var elements = new ConcurrentDictionary<Guid, IJuniperLocationResponse>();

        // Each privilege becomes an organization entry; a missing name becomes empty, and a
        // missing site id becomes Guid.Empty, meaning the whole organization is in scope.
        var organizations = self.Privileges
                                .Select(item => new JuniperOrganizationResponse { OrgId = item.OrgId, Name = item.Name ?? string.Empty, SiteId = item.SiteId ?? Guid.Empty })
                                .ToList();

        // Returning early matters: with no organizations nothing would ever complete the channel
        // and the map loop would wait forever.
        if (organizations.Count == 0)
        {
            return elements;
        }

        // Counts unfinished organizations; the one that takes it to zero completes the channel.
        // With 3 organizations the decrements return 2, 1, 0, and only the last completes it.
        var unitsOfWork = organizations.Count;
        var siteChannel = Channel.CreateUnbounded<Guid>();

        // Runs alongside the map loop below, so maps for a site are requested as soon as its id is
        // written. Duplicate ids are ignored by TryAdd, which keeps the first.
        var orgTask = Parallel.ForEachAsync(organizations, cancellationToken, async (org, token) =>
        {
            try
            {
                elements.TryAdd(org.Id, org);

                // A site-scoped privilege fetches just that site, wrapped into a one-item
                // collection; otherwise every site of the organization is listed.
                var sites = org.SiteId != Guid.Empty
                    ? [await Request<JuniperSiteResponse>(configuration, $"sites/{org.SiteId}", token)]
                    : await Request<JuniperSiteResponse[]>(configuration, $"orgs/{org.Id}/sites", token);

                foreach (var site in sites)
                {
                    await siteChannel.Writer.WriteAsync(site.Id, token);
                    elements.TryAdd(site.Id, site);
                }

                if (Interlocked.Decrement(ref unitsOfWork) == 0)
                {
                    siteChannel.Writer.Complete();
                }
            }
            catch
            {
                // Completing on failure releases the map loop so it does not wait for ids that
                // will never come; the rethrow faults orgTask.
                siteChannel.Writer.Complete();
                throw;
            }
        });

        // Reads site ids until the channel is completed; the channel is unbounded, so writers
        // never wait on readers.
        var siteTask = Parallel.ForEachAsync(siteChannel.Reader.ReadAllAsync(cancellationToken), cancellationToken, async (siteId, token) =>
        {
            var maps = await Request<JuniperMapResponse[]>(configuration, $"sites/{siteId}/maps", token);

            foreach (var map in maps)
            {
                elements.TryAdd(map.Id, map);
            }
        });

        // Awaiting both surfaces an exception from either loop.
        await Task.WhenAll(orgTask, siteTask);

        return elements.ToDictionary();
    }

    /// <summary>
    /// Links the flat entries into a tree by Level. Buildings hang under their organization. Floors
    /// hang under their site, with ancestors listed as organization then site. Organizations get no
    /// ancestors. A referenced parent id that is absent from the dictionary throws
    /// KeyNotFoundException.
    /// </summary>
    private static Dictionary<Guid, MapElement> BuildLocations(IReadOnlyDictionary<Guid, IJuniperLocationResponse> locations)
    {
        var ancestorsMap = locations.Keys.ToDictionary(key => key, _ => new List<IJuniperLocationResponse>());
        var descendantsMap = locations.Keys.ToDictionary(key => key, _ => new List<IJuniperLocationResponse>());

        foreach (var value in locations.Values)
        {
            if (value.Level == MapElementLevel.Building)
            {
                descendantsMap[value.OrgId].Add(value);
                ancestorsMap[value.Id].Add(locations[value.OrgId]);
            }
            else if (value.Level == MapElementLevel.Floor)
            {
                descendantsMap[value.SiteId].Add(value);
                ancestorsMap[value.Id].Add(locations[value.OrgId]);
                ancestorsMap[value.Id].Add(locations[value.SiteId]);
            }
        }

        // Children lists point at these same MapElement instances, so the tree shares objects with
        // the returned dictionary.
        var elements = locations.ToDictionary(pair => pair.Key, pair => pair.Value.ToMapElement())!;

        foreach (var element in elements.Values)
        {
            // Elements whose Id does not parse as a Guid get no RelationshipData, which also keeps
            // them out of the roots.
            if (Guid.TryParse(element.Id, out var id))
            {
                element.RelationshipData = new MapRelationshipData
                {
                    Children = descendantsMap[id].Select(value => elements[value.Id]).ToList(),
                    Ancestors = ancestorsMap[id].Select(value => value.Name).ToArray(),
                    AncestorsIds = ancestorsMap[id].Select(value => value.Id.ToString()).ToArray()
                };
            }
        }

        return elements;
    }

    private async Task<List<JuniperDevicesResponse>> GetDevicesFilteredByMapId(string siteId, string mapId, DataProvider configuration, CancellationToken cancellationToken)
    {
        // The device MapId is compared as a Guid, so a non-Guid map id is rejected before any
        // request.
        if (!Guid.TryParse(mapId, out var mapIdGuid))
        {
            throw JuniperBusinessLogicException.InvalidId("Invalid Juniper Map Id");
        }

        using var httpClient = _httpClientFactory.CreateClient();

        // Pages are 1-based; totalPages is reset from the header of each response.
        int page = 1, totalPages;

        var devices = new List<JuniperDevicesResponse>();

        do
        {
            var url = $"sites/{siteId}/stats/devices?limit={DefaultPageLimit}&page={page}";

            var (results, headers) =
                await RequestWithHeaders<List<JuniperDevicesResponse>>(httpClient, configuration, url, cancellationToken);
            // An empty page ends paging even if the header reports more pages, and header parsing
            // is then skipped.
            if (results.Count == 0)
            {
                break;
            }

            totalPages = GetPageInfo(headers);

            // The endpoint returns every device of the site, so each page is filtered to the
            // requested map. With a header total of 3, pages 1, 2 and 3 are read.
            devices.AddRange(results.Where(x => x.MapId == mapIdGuid));

            page++;
        }
        while (page <= totalPages);

        return devices;
    }

    /// <summary>
    /// A missing or non-integer x-page-total header is logged and reported as an invalid format;
    /// only the first header value is used.
    /// </summary>
    private int GetPageInfo(HttpResponseHeaders headers)
    {
        if (!headers.TryGetValues("x-page-total", out var values))
        {
            _logger.LogError("Failed to retrieve x-page-total header from response.");
            throw JuniperBusinessLogicException.InvalidFormat();
        }

        if (int.TryParse(values.First(), NumberStyles.Integer, CultureInfo.InvariantCulture, out int pageTotal))
        {
            return pageTotal;
        }

        _logger.LogError("Failed to parse x-page-total header value.");
        throw JuniperBusinessLogicException.InvalidFormat();
    }

    private async Task<List<JuniperWlansResponse>> GetWlans(string siteId, DataProvider configuration, CancellationToken cancellationToken)
    {
        // WLANs are fetched for the whole site, not for a single map.
        var wlanUrl = $"sites/{siteId}/wlans";
        return await Request<List<JuniperWlansResponse>>(configuration, wlanUrl, cancellationToken);
    }

    private async Task<List<JuniperWxTagsResponse>> GetWxTags(string siteId, DataProvider configuration, CancellationToken cancellationToken)
    {
        // Tags are likewise site-wide and are passed unfiltered to the access point mapper.
        var wxTagUrl = $"sites/{siteId}/wxtags";
        return await Request<List<JuniperWxTagsResponse>>(configuration, wxTagUrl, cancellationToken);
    }
}
