/*
 * Looks up cell-tower data from a remote HTTP service and keeps each found tower in an in-memory
 * cache under two keys: one built from radio type, country, network, area and cell id, and one
 * from the tower id. Single lookups go through GetOrCreateAsync, which on a miss sends a GET and
 * also stores the tower under the other key, so a later lookup of either kind can hit. Bulk
 * lookups fill what they can from the cache, POST only the misses in one request, cache every
 * returned tower, then match returned towers back to request positions by key. HTTP and parsing
 * failures are logged and become null or empty results.
 */
using log4net;
using Microsoft.Extensions.Caching.Memory;
using Dratavo.HelpDesk.Framework.Core.Configuration;
using Dratavo.DorriRo.Framework.MobiControl;
using LiveView.Xds.DTO;
using LiveView.Xds.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace LiveView.Xds;

public sealed class TowerInfoService : ITowerInfoService
{
    /// <summary>
    /// Used two ways: as a sliding expiration on entries made by GetOrCreateAsync, and as an
    /// expiration relative to now on entries written with Set.
    /// </summary>
    private static readonly TimeSpan CacheDuration = TimeSpan.FromDays(15);
    /// <summary>
    /// Applied only to the outgoing bulk payload, so its property names go out in camelCase.
    /// </summary>
    private static readonly JsonSerializerOptions JsonCamelCase = new JsonSerializerOptions { PropertyNamingPolicy = JsonNamingPolicy.CamelCase };
    /// <summary>
    /// Applied to every response body, so property-name casing from the service does not matter.
    /// </summary>
    private static readonly JsonSerializerOptions JsonCaseInsensitive = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };

    private readonly IMemoryCache _cache;
    private readonly ILog _logger = LogManager.GetLogger(typeof(TowerInfoService));
    private readonly string _getTowerInfoServiceUrl;
    private readonly string _getTowerInfoBulkServiceUrl;
    private readonly string _getTowerInfoByIdServiceUrl;
    private readonly IMcConnectionsProvider _mcConnectionsDataProvider;

    public TowerInfoService(IConfigurationManager configurationManager, IMemoryCache memoryCache, IMcConnectionsProvider mcConnectionsDataProvider)
    {
        // All three URLs are required, and a missing one fails construction. A null
        // configurationManager gives null through the ?. operator, so it also throws this
        // InvalidOperationException rather than a NullReferenceException.
        var singleUrl = configurationManager?.AppSettings["GetTowerInfoServiceUrl"]
            ?? throw new InvalidOperationException("GetTowerInfoServiceUrl not configured");
        _getTowerInfoServiceUrl = singleUrl;
        _getTowerInfoBulkServiceUrl = configurationManager.AppSettings["GetTowerInfoBulkServiceUrl"] 
            ?? throw new InvalidOperationException("GetTowerInfoBulkServiceUrl not configured");
        _getTowerInfoByIdServiceUrl = configurationManager.AppSettings["GetTowerInfoByIdServiceUrl"]
            ?? throw new InvalidOperationException("GetTowerInfoByIdServiceUrl not configured");
        _cache = memoryCache;
        _mcConnectionsDataProvider = mcConnectionsDataProvider ?? throw new ArgumentNullException(nameof(mcConnectionsDataProvider));
    }

    public async Task<TowerData?> GetTowerInfoAsync(int countryCode, int networkCode, int areaCode, string radioType, long cellId)
    {
        // Must produce the same string as GetCellByKeyCacheKey, so entries written by bulk or id
        // lookups are found here. For example, radio "LTE", 310, 260, 1234, 5678 gives
        // "CellByKey.LTE.310.260.1234.5678".
        var cacheKey = $"CellByKey.{radioType}.{countryCode}.{networkCode}.{areaCode}.{cellId}";

        var result = await _cache.GetOrCreateAsync(cacheKey, async entry =>
        {
            var uri = new Uri($"{_getTowerInfoServiceUrl}?countryCode={countryCode}&mnc={networkCode}&lac={areaCode}&radio={radioType}&cellId={cellId}");
            var tower = await QueryTowerInfoAsync(uri);
            if (tower != null)
            {
                // Stores the tower under its id key as well, so a later GetTowerInfoAsync(towerId)
                // is served from the cache.
                _cache.Set(GetCellByIdCacheKey(tower.TowerId), tower, CacheDuration);
                _cache.Set(GetCellByKeyCacheKey(tower), tower, CacheDuration);
            }
            entry.SetSlidingExpiration(CacheDuration);
            entry.Value = tower;
            return tower;
        });
        // The factory also stores a null result. Removing it keeps a failed lookup from being
        // cached for 15 days, so the next call asks the service again.
        if (result == null)
        {
            _cache.Remove(cacheKey);
        }
        return result;
    }

    public async Task<TowerData?> GetTowerInfoAsync(int? towerId)
    {
        // A missing id returns null without touching the cache or the network.
        if (!towerId.HasValue) return null;

        var cacheKey = GetCellByIdCacheKey(towerId.Value);

        var result = await _cache.GetOrCreateAsync(cacheKey, async entry =>
        {
            var uri = new Uri($"{_getTowerInfoByIdServiceUrl}?twrId={towerId}");
            var tower = await QueryTowerInfoAsync(uri);
            if (tower != null)
            {
                _cache.Set(GetCellByKeyCacheKey(tower), tower, CacheDuration);
            }
            entry.SetSlidingExpiration(CacheDuration);
            entry.Value = tower;
            return tower;
        });
        if (result == null)
        {
            _cache.Remove(cacheKey);
        }
        return result;
    }

    public async Task<List<TowerData?>?> GetTowerInfoBulkAsync(List<TowerRequest?> towers)
    {
        // A null or empty input returns an empty list, never null.
        if (towers is null || towers.Count == 0)
            return [];

        // Each slot i holds the answer for towers[i]. Slots for null requests, or for requests the
        // service does not answer, stay null in the returned list.
        var results = new TowerData[towers.Count];
        var misses = ResolveCachedTowers(towers, results);

        if (misses.Count == 0)
        {
            return results.ToList();
        }

        // Null requests are kept in misses only to hold their index and are left out of the
        // payload.
        var payload = SerializeResolverRequest(misses.Where(m => m.Request != null).Select(m => m.Request!).ToList());
        // On any failure this returns an empty string, which DeserializeTowerData turns into an
        // empty list, so the result then holds only cache hits.
        var response = await PostResolverAsync(payload);
        var towersData = DeserializeTowerData(response);

        // Every returned tower is cached under both keys before matching, including towers that
        // match no request.
        CacheTowers(towersData);
        ResolveUnfoundTowers(results, misses, towersData);
        LogUnresolvedTowers(results, misses);

        return results.ToList();
    }

    /// <summary>
    /// Fills results from the cache and returns the positions still unresolved, together with their
    /// requests, in input order.
    /// </summary>
    private List<(int Index, TowerRequest? Request)> ResolveCachedTowers(List<TowerRequest?> towers, TowerData?[] results)
    {
        var misses = new List<(int Index, TowerRequest? Request)>();
        for (int i = 0; i < towers.Count; i++)
        {
            var req = towers[i];
            if (req is null)
            {
                misses.Add((i, null));
                continue;
            }
            var cacheKey = GetCellByKeyCacheKey(req);
            // A cached null counts as a miss, so the request is sent to the service again.
            if (_cache.TryGetValue<TowerData>(cacheKey, out var cached) && cached != null)
            {
                results[i] = cached;
            }
            else
            {
                misses.Add((i, req));
            }
        }
        return misses;
    }

    private void CacheTowers(IEnumerable<TowerData?> towers)
    {
        foreach (var tower in towers.Where(t => t != null))
        {
            _cache.Set(GetCellByKeyCacheKey(tower!), tower, CacheDuration);
            _cache.Set(GetCellByIdCacheKey(tower!.TowerId), tower, CacheDuration);
        }
        
    }

    /// <summary>
    /// Matches towers to requests by cell key, not by position, so the order of the service
    /// response does not matter. A match needs the service to return all five key fields exactly as
    /// they were sent, because the dictionary compares the strings with case.
    /// </summary>
    private void ResolveUnfoundTowers(TowerData[] results, List<(int Index, TowerRequest? Request)> misses, List<TowerData?> towersData)
    {
        if (towersData == null || towersData.Count == 0)
            return;
       
        // A queue per key lets duplicate requests share one answer. If requests at indexes 2 and 5
        // have the same key, the first matching tower fills both, and a second tower with that key
        // finds an empty queue and changes nothing.
        var waiting = new Dictionary<string, Queue<int>>();

        foreach (var (index, request) in misses.Where(x => x.Request != null))
        {
            var key = GetCellByKeyCacheKey(request!);
            if (!waiting.TryGetValue(key, out var queue))
            {
                queue = new Queue<int>();
                waiting[key] = queue;
            }
            queue.Enqueue(index);
        }

        foreach (var tower in towersData.Where(t => t != null))
        {
            var key = GetCellByKeyCacheKey(tower!);
            if (waiting.TryGetValue(key, out var queue))
            {
                while (queue.Count > 0)
                {
                    var index = queue.Dequeue();
                    results[index] = tower!;
                }
            }
        }
        return;
    }

    private void LogUnresolvedTowers(TowerData[] results, List<(int Index, TowerRequest? Request)> misses)
    {
        // Null input entries are not counted, only real requests whose slot is still null.
        var unresolvedCount = misses.Count(x => x.Request is not null && results[x.Index] is null);
        if (unresolvedCount == 0) return;

        _logger.Warn($"Bulk lookup: {unresolvedCount} request(s) not resolved by the service.");
    }

    /// <summary>
    /// Sends an authenticated GET and accepts either a single JSON object or an array, taking the
    /// array's first element. Any exception, including a license fetch failure, a non-success
    /// status or invalid JSON, is logged and returns null.
    /// </summary>
    private async Task<TowerData?> QueryTowerInfoAsync(Uri uri)
    {
        try
        {
            var license = await _mcConnectionsDataProvider.GetLicenseAsync();
            // Basic credentials are "registrationCode:installationId" encoded as ASCII and then
            // Base64. The license is fetched again on every call.
            var credentials = Convert.ToBase64String(Encoding.ASCII.GetBytes($"{license.MCRegistrationCode}:{license.MCInstallationId}"));
            using var client = new HttpClient();
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", credentials);
            using var response = await client.GetAsync(uri);
            response.EnsureSuccessStatusCode();
            var content = await response.Content.ReadAsStringAsync();
            // Strips a leading byte-order mark and whitespace so the first-character check below
            // sees the JSON's opening bracket.
            var json = content.TrimStart('\uFEFF', ' ', '\t', '\r', '\n');
            TowerData? tower = null;
            if (json.StartsWith("{"))
            {
                tower = JsonSerializer.Deserialize<TowerData>(json, JsonCaseInsensitive);
            }
            else if (json.StartsWith("["))
            {
                var list = JsonSerializer.Deserialize<List<TowerData>>(json, JsonCaseInsensitive);
                tower = list?.FirstOrDefault();
            }
            else
            {
                _logger.Warn($"Unexpected JSON format from uri = {uri}");
            }
            if (tower == null)
            {
                _logger.Warn($"No tower info found for uri = {uri}.");
            }
            return tower;
        }
        catch (Exception ex)
        {
            _logger.Error($"Error querying tower info (uri = {uri}): {ex}");
        }
        return null;
    }

    /// <summary>
    /// Posts the bulk payload and returns the raw body, or an empty string on any exception, after
    /// logging it.
    /// </summary>
    private async Task<string> PostResolverAsync(string payload)
    {
        try
        {
            var license = await _mcConnectionsDataProvider.GetLicenseAsync();
            var credentials = Convert.ToBase64String(Encoding.ASCII.GetBytes($"{license.MCRegistrationCode}:{license.MCInstallationId}"));
            using var client = new HttpClient();
            using var request = new HttpRequestMessage(HttpMethod.Post, _getTowerInfoBulkServiceUrl)
            {
                Content = new StringContent(payload, Encoding.UTF8, "application/json")
            };
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", credentials);
            using var response = await client.SendAsync(request);
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadAsStringAsync();
        }
        catch (Exception ex)
        {
            _logger.Error($"Error querying tower info (uri = {_getTowerInfoBulkServiceUrl}): {ex}");
            return string.Empty;
        }
    }

    /// <summary>
    /// Sends only the five key fields, named cellTowerId, countryCode, networkCode, areaCode and
    /// radioType because of the camelCase policy.
    /// </summary>
    private string SerializeResolverRequest(List<TowerRequest> requests) =>
        JsonSerializer.Serialize(requests.Select(p => new
        {
            p.CellTowerId,
            p.CountryCode,
            p.NetworkCode,
            p.AreaCode,
            p.RadioType
        }), JsonCamelCase);

    /// <summary>
    /// Accepts a single object, wrapping it in a one-item list, or an array. A blank body, any
    /// other format, or a parse error gives an empty list, and a parse error logs only the
    /// exception message.
    /// </summary>
    private List<TowerData> DeserializeTowerData(string? json)
    {
        if (string.IsNullOrWhiteSpace(json)) return [];
        var trimmed = json.TrimStart('\uFEFF', ' ', '\t', '\r', '\n');
        try
        {
            if (trimmed.Length > 0 && trimmed[0] == '{')
            {
                var tower = JsonSerializer.Deserialize<TowerData>(trimmed, JsonCaseInsensitive);
                return tower != null 
                    ? [tower]
                    : [];
            }
            if (trimmed.Length > 0 && trimmed[0] == '[')
                return JsonSerializer.Deserialize<List<TowerData>>(trimmed, JsonCaseInsensitive) ?? [];
            
            _logger.Warn($"Unexpected JSON format from uri = {_getTowerInfoBulkServiceUrl}");
        }
        catch (Exception ex)
        {
            _logger.Error($"Bulk response deserialization failed: {ex.Message}");
        }
        return [];
    }

    private static string GetCellByKeyCacheKey(TowerRequest request)
        => $"CellByKey.{request.RadioType}.{request.CountryCode}.{request.NetworkCode}.{request.AreaCode}.{request.CellTowerId}";

    private static string GetCellByKeyCacheKey(TowerData request)
        => $"CellByKey.{request.RadioType}.{request.CountryCode}.{request.NetworkCode}.{request.AreaCode}.{request.CellTowerId}";

    /// <summary>
    /// The id key lives in a separate "CellById." namespace, so it cannot collide with cell keys.
    /// </summary>
    private static string GetCellByIdCacheKey(int request)
        => $"CellById.{request}";
}
