/*
 * Looks up cell tower details from a remote HTTP service and keeps each found tower in an
 * in-memory cache under two keys: a composite key of radio type, country, network, area and cell
 * id, and a key built from the tower id. The two single lookups run through GetOrCreateAsync,
 * fetch with a GET in QueryTowerInfoAsync, and also store the result under the other key, so a
 * later lookup by either route can hit the cache. The bulk lookup checks the cache for each
 * request, sends only the misses in one JSON POST, caches every returned tower, and writes the
 * towers back to the caller's positions by matching composite keys. Every request carries Basic
 * credentials built from the license that the connections provider returns. Service and parsing
 * failures are logged and come back as null or empty results instead of exceptions.
 */
using Microsoft.Extensions.Caching.Memory;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Dratavo.DorriRo.Framework.Core.Configuration;
using Dratavo.DorriRo.Service.Insight.LiveView.Xds.Models;
using Dratavo.DorriRo.Service.Insight.LiveView.Xds.DTO;
using log4net;
using Dratavo.DorriRo.Framework.MobiControl;

namespace Dratavo.DorriRo.Service.Insight.LiveView.Xds
{
    public sealed class TowerInfoService : ITowerInfoService
    {
        private readonly ILog _log = LogManager.GetLogger(typeof(TowerInfoService));

        private readonly IMemoryCache _memoryCache;
        private readonly string _serviceUrl;
        private readonly string _bulkServiceUrl;
        private readonly string _byIdServiceUrl;
        private readonly IMcConnectionsProvider _mcConnectionsProvider;

        /// <summary>
        /// Set(key, value, TimeSpan) applies this as an absolute expiry from now, while the
        /// GetOrCreateAsync entries use it as a sliding expiry that each read extends.
        /// </summary>
        private static readonly TimeSpan CacheDuration = TimeSpan.FromDays(15);
        /// <summary>
        /// Used only to serialize the bulk request body.
        /// </summary>
        private static readonly JsonSerializerOptions JsonOptions = new() { PropertyNamingPolicy = JsonNamingPolicy.CamelCase };
        /// <summary>
        /// Used for every response, so the service's property casing need not match the TowerData
        /// property names.
        /// </summary>
        private static readonly JsonSerializerOptions JsonCaseInsensitiveOptions = new() { PropertyNameCaseInsensitive = true };

        public TowerInfoService(IConfigurationManager configurationManager, IMemoryCache memoryCache, IMcConnectionsProvider mcConnectionsDataProvider)
        {
            // A null configurationManager falls through the ?. to the ?? and also throws
            // InvalidOperationException, as does a missing setting.
            _serviceUrl = configurationManager?.AppSettings["GetTowerInfoServiceUrl"] ?? throw new InvalidOperationException("GetTowerInfoServiceUrl not configured");
            _bulkServiceUrl = configurationManager?.AppSettings["GetTowerInfoBulkServiceUrl"] ?? throw new InvalidOperationException("GetTowerInfoBulkServiceUrl not configured");
            _byIdServiceUrl = configurationManager?.AppSettings["GetTowerInfoByIdServiceUrl"] ?? throw new InvalidOperationException("GetTowerInfoByIdServiceUrl not configured");
            _memoryCache = memoryCache;
            _mcConnectionsProvider = mcConnectionsDataProvider ?? throw new ArgumentNullException(nameof(mcConnectionsDataProvider));
        }

        // Single lookup with caching (by cellId + radioType)
        public async Task<TowerData> GetTowerInfoAsync(int countryCode, int networkCode, int areaCode, string radioType, long cellId)
        {
            // Must produce the same string as GetCacheKey, so single and bulk lookups share
            // entries; radio "LTE" with 310, 260, 1234 and cell 5678 gives
            // "CellByKey.LTE.310.260.1234.5678".
            string cacheKey = $"CellByKey.{radioType}.{countryCode}.{networkCode}.{areaCode}.{cellId}";

            var tower = await _memoryCache.GetOrCreateAsync(cacheKey, async entry =>
            {
                var uri = new Uri($"{_serviceUrl}?countryCode={countryCode}&mnc={networkCode}&lac={areaCode}&radio={radioType}&cellId={cellId}");
                TowerData result = await QueryTowerInfoAsync(uri);
                if (result != null)
                {
                    // The result is also stored under the composite key from the service's own
                    // fields, which covers the case where those differ from the requested values.
                    _memoryCache.Set(GetCacheKeyById(result.TowerId), result, CacheDuration);
                    _memoryCache.Set(GetCacheKey(result), result, CacheDuration);
                }
                // The sliding expiry means a tower read at least every 15 days stays cached.
                entry.SetSlidingExpiration(CacheDuration);
                entry.Value = result;
                return result;
            });
            // A null result (not found or a failed query) is not kept, so the next lookup asks
            // the service again.
            if (tower == null)
            {
                _memoryCache.Remove(cacheKey);
            }
            return tower;
        }

        /// <summary>
        /// A missing id returns null without touching the cache or the service.
        /// </summary>
        public async Task<TowerData> GetTowerInfoAsync(int? towerId)
        {
            if (!towerId.HasValue)
            {
                return null;
            }
            var cacheKey = GetCacheKeyById(towerId.Value);
            var tower = await _memoryCache.GetOrCreateAsync(cacheKey, async entry =>
            {
                var uri = new Uri($"{_byIdServiceUrl}?twrId={towerId}");
                TowerData result = await QueryTowerInfoAsync(uri);
                if (result != null)
                {
                    // The id entry itself is created by GetOrCreateAsync; this adds the
                    // composite-key entry so key lookups can reuse the tower.
                    _memoryCache.Set(GetCacheKey(result), result, CacheDuration);
                }
                entry.SetSlidingExpiration(CacheDuration);
                entry.Value = result;
                return result;
            });
            if (tower == null)
            {
                _memoryCache.Remove(cacheKey);
            }
            return tower;
        }

        // Bulk lookup with caching; all cache misses are queried in one request
        public async Task<List<TowerData>> GetTowerInfoBulkAsync(List<TowerRequest> towers)
        {
            // A null or empty list returns an empty list and makes no request.
            if (towers == null || towers.Count == 0)
            {
                return new List<TowerData>();
            }

            // results lines up index for index with the input list, and misses keeps each
            // unresolved input position with its request.
            var (results, misses) = CheckCache(towers);

            if (misses.Count == 0)
            {
                return results.ToList();
            }
            // Null requests stay in misses, so their slot stays null, but are left out of the
            // payload; for the input [cached A, null, B], misses is [(1, null), (2, B)] and only B
            // is sent.
            var payload = BuildBulkPayload(misses.Where(m => m.Request != null).Select(m => m.Request).ToList());
            // On failure this is an empty string, which parses to an empty list, so every miss
            // stays null.
            var raw = await QueryBulkAsync(payload);
            var parsed = ParseBulkResponse(raw);

            // Cache
            CacheTowers(parsed);

            // Insert results
            AssignBulkResults(results, misses, parsed);
            LogUnresolved(results, misses);
            // The returned list has the same length and order as the input, with null where no
            // tower was found.
            return results.ToList();
        }

        /// <summary>
        /// A new HttpClient is built per call, and any exception, including a non-success status,
        /// is logged and yields null.
        /// </summary>
        async Task<TowerData> QueryTowerInfoAsync(Uri uri)
        {
            TowerData towerData = null;
            try
            {
                var licenseDetails = await _mcConnectionsProvider.GetLicenseAsync();
                var authValue = Convert.ToBase64String(Encoding.ASCII.GetBytes($"{licenseDetails.MCRegistrationCode}:{licenseDetails.MCInstallationId}"));
                using var httpClient = new HttpClient();
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", authValue);
                using var response = await httpClient.GetAsync(uri);
                response.EnsureSuccessStatusCode();
                var json = await response.Content.ReadAsStringAsync();
                // A leading byte-order mark or whitespace is skipped before the body is read.
                var trimmed = json.TrimStart('\uFEFF', ' ', '\t', '\r', '\n');
                // An object body is read as one tower, and for an array only the first element is
                // kept.
                if (trimmed.StartsWith("{"))
                {
                    towerData = JsonSerializer.Deserialize<TowerData>(trimmed, JsonCaseInsensitiveOptions);
                }
                else if (trimmed.StartsWith("["))
                {
                    var list = JsonSerializer.Deserialize<List<TowerData>>(trimmed, JsonCaseInsensitiveOptions);
                    var result = list?.FirstOrDefault();
                    towerData = result;
                }
                else
                {
                    _log.Warn($"Unexpected JSON format from uri = {uri}");
                }
                if (towerData == null)
                {
                    _log.Warn($"No tower info found for uri = {uri}.");
                }
            }
            catch (Exception ex)
            {
                _log.Error($"Error querying tower info (uri = {uri}): {ex}");
            }
            return towerData;
        }

        /// <summary>
        /// Null requests and cached null values both count as misses.
        /// </summary>
        private (TowerData[] results, List<(int Index, TowerRequest Request)> misses) CheckCache(List<TowerRequest> towers)
        {
            var results = new TowerData[towers.Count];
            var misses = new List<(int Index, TowerRequest Request)>();

            for (var i = 0; i < towers.Count; i++)
            {
                var req = towers[i];
                if (req == null)
                {
                    misses.Add((i, req));
                    continue;
                }

                var cacheKey = GetCacheKey(req);
                if (_memoryCache.TryGetValue(cacheKey, out TowerData cached) && cached != null)
                {
                    results[i] = cached;
                    continue;
                }
                misses.Add((i, req));
            }

            return (results, misses);
        }

        /// <summary>
        /// The field names are the same parameters the single GET lookup sends, and the list order
        /// is kept.
        /// </summary>
        private string BuildBulkPayload(List<TowerRequest> requests)
        {
            return JsonSerializer.Serialize(requests.Select(p => new
            {
                cellId = p.CellTowerId,
                countryCode = p.CountryCode,
                mnc = p.NetworkCode,
                lac = p.AreaCode,
                radio = p.RadioType
            }), JsonOptions);
        }

        /// <summary>
        /// Any failure, including a non-success status, is logged and returns an empty string
        /// rather than throwing.
        /// </summary>
        private async Task<string> QueryBulkAsync(string payload)
        {
            try
            {
                var licenseDetails = await _mcConnectionsProvider.GetLicenseAsync();
                var authValue = Convert.ToBase64String(Encoding.ASCII.GetBytes($"{licenseDetails.MCRegistrationCode}:{licenseDetails.MCInstallationId}"));
                using var httpClient = new HttpClient();
                using var request = new HttpRequestMessage(HttpMethod.Post, _bulkServiceUrl)
                {
                    Content = new StringContent(payload, Encoding.UTF8, "application/json")
                };
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", authValue);
                using var response = await httpClient.SendAsync(request);
                response.EnsureSuccessStatusCode();
                return await response.Content.ReadAsStringAsync();
            }
            catch (Exception ex)
            {
                _log.Error($"Error querying tower info (uri = {_bulkServiceUrl}): {ex}");
                return string.Empty;
            }
        }

        /// <summary>
        /// Whitespace or empty input gives an empty list, a single object is wrapped in a
        /// one-element list, and malformed JSON is logged and also gives an empty list.
        /// </summary>
        private List<TowerData> ParseBulkResponse(string raw)
        {
            if (string.IsNullOrWhiteSpace(raw))
            {
                return new List<TowerData>();
            }

            var trimmed = raw.TrimStart('\uFEFF', ' ', '\t', '\r', '\n');
            try
            {
                if (trimmed.StartsWith('{'))
                {
                    var single = JsonSerializer.Deserialize<TowerData>(trimmed, JsonCaseInsensitiveOptions);
                    return single != null ? new List<TowerData> { single } : new List<TowerData>();
                }
                else if (trimmed.StartsWith('['))
                {
                    return JsonSerializer.Deserialize<List<TowerData>>(trimmed, JsonCaseInsensitiveOptions)
                           ?? new List<TowerData>();
                }
                else
                {
                    _log.Warn($"Unexpected JSON format from uri = {_bulkServiceUrl}");
                    return new List<TowerData>();
                }
            }
            catch (Exception ex)
            {
                _log.Error($"Bulk response deserialization failed: {ex.Message}");
                return new List<TowerData>();
            }
        }

        /// <summary>
        /// Null entries are skipped, and each tower is stored under both keys so later single
        /// lookups by id or by key also hit.
        /// </summary>
        private void CacheTowers(IEnumerable<TowerData> towers)
        {
            foreach (var tower in towers.Where(t => t != null))
            {
                _memoryCache.Set(GetCacheKey(tower), tower, CacheDuration);
                _memoryCache.Set(GetCacheKeyById(tower.TowerId), tower, CacheDuration);
            }
        }

        /// <summary>
        /// Towers are matched to requests by composite key, not by their position in the response,
        /// so a service that reorders or omits entries still fills the right slots.
        /// </summary>
        private void AssignBulkResults(TowerData[] results, List<(int Index, TowerRequest Request)> requests, List<TowerData> parsed)
        {
            if (parsed == null || parsed.Count == 0)
            {
                // nothing resolved
                return;
            }

            // request key -> indices requesting this key (preserves duplicates)
            var reqIndexByKey = new Dictionary<string, Queue<int>>();
            foreach (var pair in requests.Where(x => x.Request != null))
            {
                var key = GetCacheKey(pair.Request);
                if (!reqIndexByKey.TryGetValue(key, out var q))
                {
                    q = new Queue<int>();
                    reqIndexByKey[key] = q;
                }
                q.Enqueue(pair.Index);
            }

            // A returned tower whose key matches no request is ignored, although CacheTowers has
            // already cached it.
            foreach (var t in parsed.Where(t => t != null))
            {
                var key = GetCacheKey(t);
                if (!reqIndexByKey.TryGetValue(key, out var indices))
                    continue;

                // Every index queued for the key gets the same tower; requests at indices 0 and 3
                // with key K both receive it. The queue is drained, so a second returned tower
                // with key K changes nothing and the first one wins.
                while (indices.Count > 0)
                {
                    var idx = indices.Dequeue();
                    results[idx] = t;
                }
            }
        }

        /// <summary>
        /// Only non-null requests still null after assignment are counted, so null inputs never
        /// show up in the warning.
        /// </summary>
        private void LogUnresolved(TowerData[] results, List<(int Index, TowerRequest Request)> misses)
        {
            var unresolved = misses
                .Where(m => m.Request != null && results[m.Index] == null)
                .Select(m => m.Request)
                .ToList();

            if (unresolved.Count == 0)
            {
                return;
            }
            _log.Warn($"Bulk lookup: {unresolved.Count} request(s) not resolved by the service.");
        }

        /// <summary>
        /// This must build the exact string the TowerData overload builds, or bulk results will
        /// never match their requests.
        /// </summary>
        private static string GetCacheKey(TowerRequest req) =>
             $"CellByKey.{req.RadioType}.{req.CountryCode}.{req.NetworkCode}.{req.AreaCode}.{req.CellTowerId}";

        private static string GetCacheKey(TowerData data) =>
            $"CellByKey.{data.RadioType}.{data.CountryCode}.{data.NetworkCode}.{data.AreaCode}.{data.CellTowerId}";

        /// <summary>
        /// The distinct prefix keeps id keys apart from composite keys in the shared cache.
        /// </summary>
        private static string GetCacheKeyById(int towerId) => $"CellById.{towerId}";
    }
}
