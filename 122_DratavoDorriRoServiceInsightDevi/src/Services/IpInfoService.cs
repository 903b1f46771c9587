/*
 * Resolves IP addresses to registrant records from an HTTP lookup service and uses them to fill
 * empty name fields in a JSON data fragment. Results go into a shared memory cache under a
 * prefixed key per IP with a sliding expiry, so single and bulk lookups reuse each other's
 * entries. GetIpLookups parses the fragment and picks rows that have an IP but no name. It sends
 * their IPs through BulkLookupAsync, which serves cache hits and posts only the misses in one
 * request, then writes host names back into the parsed rows and re-serializes them. Lookup
 * failures are logged and give null or partial results instead of exceptions.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using Microsoft.Extensions.Caching.Memory;
using Dratavo.DorriRo.Framework.Core.Configuration;
using Dratavo.DorriRo.Framework.MobiControl;
using Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Lib.Models;

namespace Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Lib.Services
{
    public sealed class IpInfoService : IIpInfoService
    {
        private const string CachePrefix = "IPL.";
        /// <summary>
        /// Caps the parallel loops over cache checks and row updates at four workers; the bulk
        /// network call itself is a single request.
        /// </summary>
        private const int PerRequestConcurrency = 4;
        /// <summary>
        /// Applied per call through a linked token source, so a lookup ends at whichever comes
        /// first: this timeout or the caller's token.
        /// </summary>
        private static readonly TimeSpan _requestTimeout = TimeSpan.FromSeconds(10);
        /// <summary>
        /// Sliding, so each read of an entry restarts its ten-day window.
        /// </summary>
        private static readonly TimeSpan _cacheSlidingExpiry = TimeSpan.FromDays(10);

        private readonly IMemoryCache _cache;
        private readonly IMcConnectionsProvider _mcConnectionsProvider;
        private readonly ILog _log = LogManager.GetLogger(typeof(IpInfoService));
        private readonly string _bulkServiceUrl;
        private readonly string _singleServiceUrl;

        /// <summary>
        /// Both service URLs are required settings; a missing one makes the constructor throw, so
        /// the problem shows when the service is built, not on the first lookup.
        /// </summary>
        public IpInfoService(
            IMcConnectionsProvider mcConnectionsDataProvider,
            IConfigurationManager configurationManager,
            IMemoryCache cache)
        {
            _cache = cache;
            _bulkServiceUrl = configurationManager.AppSettings["BulkIpInfoServiceUrl"]
                ?? throw new InvalidOperationException("_BulkIpInfoServiceUrl not configured");
            _singleServiceUrl = configurationManager.AppSettings["SingleIpInfoServiceUrl"]
                ?? throw new InvalidOperationException("_singleIpInfoServiceUrl not configured");
            _mcConnectionsProvider = mcConnectionsDataProvider ?? throw new ArgumentNullException(nameof(mcConnectionsDataProvider));
        }

        /// <summary>
        /// Returns null for blank input, on any HTTP, parse or timeout failure, and when the body
        /// deserializes to null; only non-null results are cached.
        /// </summary>
        public async Task<RegistrantModel> LookupAsync(string ip, CancellationToken ct = default)
        {
            if (string.IsNullOrWhiteSpace(ip))
            {
                return null;
            }

            var cacheKey = CachePrefix + ip;
            // A cache hit skips the license fetch and the HTTP call entirely.
            if (_cache.TryGetValue<RegistrantModel>(cacheKey, out var cached))
            {
                return cached;
            }

            try
            {
                using var cts = CancellationTokenSource.CreateLinkedTokenSource(ct);
                cts.CancelAfter(_requestTimeout);

                // Basic auth credentials are the license registration code and installation id
                // joined by a colon, then Base64-encoded.
                var license = await _mcConnectionsProvider.GetLicenseAsync();
                var authBytes = Encoding.ASCII.GetBytes($"{license.MCRegistrationCode}:{license.MCInstallationId}");

                using var client = new HttpClient();
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(authBytes));

                // The IP is appended as a path segment to the single-lookup URL.
                using var response = await client.GetAsync(_singleServiceUrl + "/" + ip, cts.Token);
                // A non-success status throws here and lands in the general catch, which logs and
                // returns null.
                response.EnsureSuccessStatusCode();

                var json = await response.Content.ReadAsStringAsync(cts.Token);
                var result = JsonSerializer.Deserialize<RegistrantModel>(json);

                if (result != null)
                {
                    _cache.Set(cacheKey, result, new MemoryCacheEntryOptions
                    {
                        SlidingExpiration = _cacheSlidingExpiry,
                    });
                }

                return result;
            }
            catch (OperationCanceledException ex)
            {
                // This catch covers both the timeout and cancellation by the caller's token; both
                // are logged as a timeout and return null.
                _log.Error($"Lookup for IP {ip} timed out", ex);
                return null;
            }
            catch (Exception ex)
            {
                _log.Error($"Lookup for IP {ip} failed", ex);
                return null;
            }
        }

        public async Task<IReadOnlyDictionary<string, RegistrantModel>> BulkLookupAsync(
            IEnumerable<string> ips,
            CancellationToken ct = default)
        {
            var distinct = ips
                .Where(s => !string.IsNullOrWhiteSpace(s))
                .Select(s => s.Trim())
                .Distinct(StringComparer.Ordinal)
                .ToArray();

            if (distinct.Length == 0)
            {
                return new Dictionary<string, RegistrantModel>();
            }

            // Concurrent collections are used because the cache-check loop below writes to them
            // from several workers.
            var results = new ConcurrentDictionary<string, RegistrantModel>(StringComparer.Ordinal);
            var toFetch = new ConcurrentBag<string>();

            await Parallel.ForEachAsync(
                distinct,
                new ParallelOptions
                {
                    MaxDegreeOfParallelism = PerRequestConcurrency,
                    CancellationToken = ct,
                },
                (ip, _) =>
                {
                    // Here a cached null also counts as a miss and is sent to the service again.
                    if (_cache.TryGetValue<RegistrantModel>(CachePrefix + ip, out var cached) && cached != null)
                    {
                        results[ip] = cached;
                    }
                    else
                    {
                        toFetch.Add(ip);
                    }

                    return ValueTask.CompletedTask;
                });

            // When every IP was cached, no license fetch or request is made.
            if (toFetch.IsEmpty)
            {
                return results;
            }

            try
            {
                using var cts = CancellationTokenSource.CreateLinkedTokenSource(ct);
                cts.CancelAfter(_requestTimeout);

                var payload = toFetch.Select(ip => new { ip });
                var json = JsonSerializer.Serialize(payload);

                var license = await _mcConnectionsProvider.GetLicenseAsync();
                var authBytes = Encoding.ASCII.GetBytes($"{license.MCRegistrationCode}:{license.MCInstallationId}");

                using var client = new HttpClient();
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(authBytes));
                using var content = new StringContent(json, Encoding.UTF8, "application/json");

                using var response = await client.PostAsync(_bulkServiceUrl, content, cts.Token);
                response.EnsureSuccessStatusCode();

                var raw = await response.Content.ReadAsStringAsync(cts.Token);
                var list = JsonSerializer.Deserialize<List<RegistrantModel>>(raw);
                if (list != null)
                {
                    foreach (var item in list)
                    {
                        // Results are matched by the Ip each returned item carries, not by request
                        // order; items without an Ip are neither cached nor returned.
                        if (string.IsNullOrWhiteSpace(item.Ip))
                        {
                            continue;
                        }

                        results[item.Ip] = item;
                        _cache.Set(CachePrefix + item.Ip, item, new MemoryCacheEntryOptions
                        {
                            SlidingExpiration = _cacheSlidingExpiry,
                        });
                    }
                }
            }
            catch (OperationCanceledException ex)
            {
                // After a timeout or failure the method still returns the cache hits, plus any
                // fetched items stored before the exception.
                _log.Error($"Bulk IP lookup timed out for {toFetch.Count} IPs.", ex);
            }
            catch (Exception ex)
            {
                _log.Error("Bulk IP lookup failed", ex);
            }

            return results;
        }

        /// <summary>
        /// Enriches data rows that lack a name with the Bulk IP lookup result.
        /// Operates on a raw JSON fragment that may be non-standard
        /// (<c>"data":[...]</c> without enclosing braces), so it is wrapped before parsing.
        /// Returns the (possibly enriched) data slice still as the raw fragment string.
        /// </summary>
        public async Task<string> GetIpLookups(
            string dataFragment,
            string ipField,
            string nameField,
            CancellationToken ct = default)
        {
            // Wrap the non-standard fragment so JsonNode.Parse can read it.
            if (!TryParseFragment(dataFragment, out var root))
            {
                // Unparseable input yields an empty fragment in the same "data":[...] form instead
                // of an error.
                return "\"data\":[]";
            }

            var arr = GetDataArray(root);
            // A missing "data" property, a non-array value or an empty array also gives the empty
            // fragment.
            if (arr == null || arr.Count == 0)
            {
                return "\"data\":[]";
            }

            // Entries with an ip value and an empty/missing name.
            var entries = GetCachePairs(arr, ipField, nameField);

            if (entries.Length == 0)
            {
                // No row needs a name, so the array is returned re-serialized but unchanged.
                return SerializeArray(arr);
            }

            // IPs are passed untrimmed; BulkLookupAsync keys results by trimmed IP and
            // ApplyHostNamesAsync trims before looking up, so the keys match.
            var ipList = entries.Select(t => t.Node[ipField].GetValue<string>()).ToArray();
            var lookups = await BulkLookupAsync(ipList, ct);

            // Rows are changed in place inside arr, so serializing arr afterwards includes the new
            // names.
            await ApplyHostNamesAsync(ipField, nameField, ct, entries, lookups);

            return SerializeArray(arr);
        }

        // ---------------------------------------------------------------------
        // helpers
        // ---------------------------------------------------------------------

        private bool TryParseFragment(string fragment, out JsonObject root)
        {
            // First tries the brace-less form, e.g. "data":[...] becomes {"data":[...]}; if that
            // fails, parses the input as a complete object, so {"data":[...]} also works.
            root = ParseObject("{" + fragment + "}") ?? ParseObject(fragment);
            return root != null;
        }

        private JsonObject ParseObject(string json)
        {
            try
            {
                // Any parse error, or a root that is not an object, yields null.
                return JsonNode.Parse(json)?.AsObject();
            }
            catch
            {
                return null;
            }
        }

        private JsonArray GetDataArray(JsonObject root)
        {
            return root.TryGetPropertyValue("data", out var node) && node is JsonArray arr ? arr : null;
        }

        /// <summary>
        /// Keeps rows that are objects with a non-blank IP string and a blank or missing name,
        /// paired with their position in the array.
        /// </summary>
        private (int Index, JsonObject Node)[] GetCachePairs(JsonArray arr, string ipField, string nameField)
        {
            return arr
                .Select((node, idx) => (Idx: idx, Node: node as JsonObject))
                .Where(t => t.Node != null &&
                            !string.IsNullOrWhiteSpace(t.Node[ipField]?.GetValue<string>()) &&
                            string.IsNullOrWhiteSpace(t.Node[nameField]?.GetValue<string>()))
                .Select(t => (t.Idx, t.Node))
                .ToArray();
        }

        private async Task ApplyHostNamesAsync(
            string ipField,
            string nameField,
            CancellationToken ct,
            (int Index, JsonObject Node)[] entries,
            IReadOnlyDictionary<string, RegistrantModel> map)
        {
            // Only rows whose trimmed IP maps to a registrant with a non-blank HostName are
            // updated; the others keep their empty name.
            await Parallel.ForEachAsync(
                entries,
                new ParallelOptions { MaxDegreeOfParallelism = PerRequestConcurrency, CancellationToken = ct },
                (entry, _) =>
                {
                    var ip = entry.Node[ipField].GetValue<string>().Trim();
                    if (map.TryGetValue(ip, out var registrant) && !string.IsNullOrWhiteSpace(registrant.HostName))
                    {
                        entry.Node[nameField] = registrant.HostName;
                    }

                    return ValueTask.CompletedTask;
                });
        }

        private string SerializeArray(JsonArray arr)
        {
            // Output has the same brace-less form as the input fragment, e.g. "data":[{...}].
            return "\"data\":" + JsonSerializer.Serialize(arr);
        }
    }
}
