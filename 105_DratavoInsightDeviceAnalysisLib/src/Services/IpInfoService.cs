/*
 * Resolves IP addresses to registrant records through a remote lookup service, either one address
 * per GET or many per POST, and uses those records to fill host-name fields in the rows of a JSON
 * chart fragment. Both lookup paths share one memory cache keyed by a prefix plus the IP. Both
 * authenticate with Basic credentials built from the licence's registration code and installation
 * id. GetIpLookups parses the fragment, picks rows that have an IP but no name, sends those IPs to
 * BulkLookupAsync, writes host names back into the same JSON nodes and re-serialises the array.
 * Failures are logged and become null or partial results rather than exceptions.
 */
using Dratavo.HelpDesk.Framework.Core.Configuration;
using Dratavo.HelpDesk.Framework.Security;
using Dratavo.Insight.DeviceAnalysis.Lib.Models;
using Dratavo.DorriRo.Framework.MobiControl;
using System.Collections.Concurrent;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.Extensions.Caching.Memory;
using System.Threading;
using System.Text;
using System.Threading.Tasks;
using log4net;

namespace Dratavo.Insight.DeviceAnalysis.Lib.Services;

/// <summary>
/// Calls the IP-lookup web-service with MC Registration Code auth.
/// </summary>
public sealed class IpInfoService : IIpInfoService
{
    private const string _CacheKeyPrefix = "IPL.";

    /// <summary>
    /// Upper bound on concurrent iterations in both Parallel.ForEachAsync loops: cache probing and
    /// host-name writing.
    /// </summary>
    private const int _DefaultParallelism = 4;

    /// <summary>
    /// Timeout for a call to the IP-lookup service (<see cref="LookupAsync"/> and <see cref="BulkLookupAsync"/>).
    /// </summary>
    private readonly TimeSpan _LookupTimeout = TimeSpan.FromSeconds(10);

    /// <summary>
    /// Sliding expiration applied to every successful registrant lookup stored in <see cref="_cache"/>.
    /// </summary>
    private readonly TimeSpan _CacheExpiration = TimeSpan.FromDays(10);

    private readonly IMemoryCache _cache;

    /// <summary>
    /// Supplies the licence whose registration code and installation id form the Basic credentials.
    /// The licence is fetched again on every remote call.
    /// </summary>
    private readonly IMcConnectionsProvider _McConnectionsProvider;

    /// <summary>
    /// Base address for single lookups; the IP is appended as a path segment.
    /// </summary>
    private readonly string _ipLookupUrl;

    /// <summary>
    /// Endpoint that receives a POST whose JSON body lists the IPs to resolve.
    /// </summary>
    private readonly string _bulkIpLookupUrl;

    private readonly ILog _log = LogManager.GetLogger(typeof(IpInfoService));

    /// <summary>
    /// Fails at construction with InvalidOperationException when either URL setting is missing, and
    /// with ArgumentNullException when the provider is null.
    /// </summary>
    public IpInfoService(
        IMcConnectionsProvider mcConnectionsDataProvider,
        IConfigurationManager configurationManager,
        IMemoryCache cache)
    {
        _cache = cache;

        // Every service has its own endpoint, resolved from app settings under a distinct key.
        _bulkIpLookupUrl = configurationManager.AppSettings["BulkIpInfoServiceUrl"]
            ?? throw new InvalidOperationException("_BulkIpInfoServiceUrl not configured");

        _ipLookupUrl = configurationManager.AppSettings["SingleIpInfoServiceUrl"]
            ?? throw new InvalidOperationException("_singleIpInfoServiceUrl not configured");

        _McConnectionsProvider = mcConnectionsDataProvider ?? throw new ArgumentNullException(nameof(mcConnectionsDataProvider));
    }

    /// <summary>
    /// Blank input, a timeout, an HTTP error status or malformed JSON all yield null. Only non-null
    /// results are cached.
    /// </summary>
    public async Task<RegistrantModel?> LookupAsync(string ip, CancellationToken ct = default)
    {
        if (string.IsNullOrWhiteSpace(ip))
        {
            return null;
        }

        var cacheKey = _CacheKeyPrefix + ip;
        // A cache hit is returned without any network call, and reading it renews its sliding
        // expiry.
        if (this._cache.TryGetValue(cacheKey, out RegistrantModel? cached))
        {
            return cached;
        }

        try
        {
            // Linking to ct lets either the caller's token or the 10-second timer cancel the
            // request. Both surface as OperationCanceledException below.
            using var linked = CancellationTokenSource.CreateLinkedTokenSource(ct);
            linked.CancelAfter(this._LookupTimeout);

            var license = await _McConnectionsProvider.GetLicenseAsync();
            // The credential text is "code:installationId" in ASCII, base64-encoded for the Basic
            // scheme.
            var authBytes = Encoding.ASCII.GetBytes(license.MCRegistrationCode + ':' + license.MCInstallationId);
            using var client = new HttpClient();
            client.DefaultRequestHeaders.Authorization =
                new AuthenticationHeaderValue("Basic", Convert.ToBase64String(authBytes));

            var url = this._ipLookupUrl + '/' + ip;
            using var response = await client.GetAsync(url, linked.Token);
            // A non-2xx status throws HttpRequestException, which the general handler below logs.
            response.EnsureSuccessStatusCode();

            var json = await response.Content.ReadAsStringAsync(linked.Token);
            // A body of JSON null deserialises to null and is returned without being cached.
            var result = JsonSerializer.Deserialize<RegistrantModel>(json);

            if (result is not null)
            {
                this._cache.Set(cacheKey, result, new MemoryCacheEntryOptions
                {
                    SlidingExpiration = this._CacheExpiration
                });
            }

            return result;
        }
        catch (OperationCanceledException exception)
        {
            this._log.Error($"Lookup for IP {ip} timed out", exception);
            return null;
        }
        catch (Exception exception)
        {
            this._log.Error($"Lookup for IP {ip} failed", exception);
            return null;
        }
    }

    /// <summary>
    /// Returns cache hits plus whatever the bulk service sent back. IPs the service omitted, or
    /// every fetched IP when the call fails, are simply absent from the map.
    /// </summary>
    public async Task<IReadOnlyDictionary<string, RegistrantModel>> BulkLookupAsync
        (IEnumerable<string> ips, CancellationToken ct = default)
    {
        var lstIps = ips.Where(s => !string.IsNullOrWhiteSpace(s))
            .Select(s => s.Trim())
            .Distinct(StringComparer.Ordinal)
            .ToArray();

        if (lstIps.Length == 0)
        {
            // Empty input returns an empty map without touching the cache, the licence or the
            // network.
            return new Dictionary<string, RegistrantModel>();
        }

        // Concurrent collections are used because the cache-probe loop below writes to them from
        // several threads.
        var results = new ConcurrentDictionary<string, RegistrantModel>(StringComparer.Ordinal);
        var toFetch = new ConcurrentBag<string>();

        // First pass: fulfil whatever the cache already knows. Anything still missing will be fetched from the service.
        await Parallel.ForEachAsync(lstIps, new ParallelOptions
        {
            MaxDegreeOfParallelism = _DefaultParallelism,
            CancellationToken = ct
        }, (ip, _) =>
        {
            var cacheKey = _CacheKeyPrefix + ip;
            // A cached null counts as a miss, so that IP is queued for fetching.
            if (this._cache.TryGetValue(cacheKey, out RegistrantModel? cached) && cached is not null)
            {
                results[ip] = cached;
            }
            else
            {
                toFetch.Add(ip);
            }

            return ValueTask.CompletedTask;
        });

        // When every IP was cached, no licence fetch or HTTP call happens.
        if (toFetch.IsEmpty)
        {
            return results;
        }

        try
        {
            using var linked = CancellationTokenSource.CreateLinkedTokenSource(ct);
            // One 10-second budget covers the POST and the body read for the whole batch.
            linked.CancelAfter(this._LookupTimeout);

            // Each IP becomes a ValueWrapper<string>, so the request body is an array of those
            // objects rather than bare strings.
            var wrappedIps = from item in toFetch select new ValueWrapper<string>(item);

            var json = JsonSerializer.Serialize(wrappedIps);
            var license = await _McConnectionsProvider.GetLicenseAsync();
            var authBytes = Encoding.ASCII.GetBytes(license.MCRegistrationCode + ':' + license.MCInstallationId);
            using var client = new HttpClient();
            client.DefaultRequestHeaders.Authorization =
                new AuthenticationHeaderValue("Basic", Convert.ToBase64String(authBytes));

            using var content = new StringContent(json, Encoding.UTF8, "application/json");
            using var response = await client.PostAsync(this._bulkIpLookupUrl, content, linked.Token);
            response.EnsureSuccessStatusCode();

            var responseJson = await response.Content.ReadAsStringAsync(linked.Token);
            var list = JsonSerializer.Deserialize<List<RegistrantModel>>(responseJson);
            if (list is not null)
            {
                foreach (var model in list)
                {
                    // Entries without an Ip cannot be keyed, so they are neither returned nor
                    // cached.
                    if (string.IsNullOrWhiteSpace(model.Ip))
                    {
                        continue;
                    }

                    // Results are keyed by the Ip the service echoes back, not by the request
                    // order.
                    results[model.Ip] = model;
                    this._cache.Set(_CacheKeyPrefix + model.Ip, model, new MemoryCacheEntryOptions
                    {
                        SlidingExpiration = this._CacheExpiration
                    });
                }
            }
        }
        catch (OperationCanceledException exception)
        {
            // On failure, the cache hits already in results are still returned.
            this._log.Error($"Bulk IP lookup timed out for {toFetch.Count} IPs.", exception);
        }
        catch (Exception exception)
        {
            this._log.Error("Bulk IP lookup failed", exception);
        }

        return results;
    }

    /// <summary>
    /// Enriches a SQL chart data payload with IP → hostname lookups.
    /// Finds rows that have <paramref name="ipField"/> but no <paramref name="nameField"/>,
    /// resolves hosts via the IPL service (batch), and writes them back into the JSON.
    /// Returns the (possibly modified) fragment string.
    /// </summary>
    public async Task<string> GetIpLookups(string dataFragment, string ipField, string nameField,
        CancellationToken ct = default)
    {
        // Accepts either a bare property list such as "data":[...] or a whole JSON object.
        // Unparseable input yields an empty data fragment.
        if (!TryParseDataFragment(dataFragment, out var root))
        {
            return "\"data\":[]";
        }

        var arr = GetDataArray(root!);
        // A missing, non-array or empty "data" also produces the empty fragment rather than the
        // original text.
        if (arr is null || arr.Count == 0)
        {
            return "\"data\":[]";
        }

        var entriesNeedingLookup = FindEntriesNeedingLookup(arr, ipField, nameField);
        if (entriesNeedingLookup.Length == 0)
        {
            // With nothing to resolve, only the "data" array is re-serialised. Any other
            // properties of a whole-object input are not carried into the output.
            return BuildDataFragment(arr);
        }

        var ips = entriesNeedingLookup.Select(e => e.obj[ipField].GetValue<string>()).ToArray();
        var map = await this.BulkLookupAsync(ips, ct);
        // The host names are written into the JsonObject nodes inside arr, which is why arr is
        // serialised afterwards.
        await ApplyHostNamesAsync(ipField, nameField, ct, entriesNeedingLookup, map);

        return BuildDataFragment(arr);
    }

    private bool TryParseDataFragment(string fragment, out JsonObject? root)
    {
        // For example, "data":[] fails as a document but parses once braces are added, while
        // {"data":[]} fails with the extra braces and parses on the second try.
        root = TryParseJsonObject("{" + fragment + "}") ?? TryParseJsonObject(fragment);
        return root != null;
    }

    private JsonObject? TryParseJsonObject(string json)
    {
        try
        {
            // JSON that is not an object makes AsObject throw, and that is caught below like a
            // parse error.
            return JsonNode.Parse(json, default, default)?.AsObject();
        }
        catch
        {
            return null;
        }
    }

    private JsonArray? GetDataArray(JsonObject root)
    {
        // "data" is expected to be a JSON array of result rows
        if (!root.TryGetPropertyValue("data", out var node) || node is not JsonArray arr)
        {
            return null;
        }
        return arr;
    }

    private (int idx, JsonObject obj)[] FindEntriesNeedingLookup(JsonArray arr, string ipField, string nameField)
    {
        // Keeps each row's index with its object. Rows that are not objects, have a blank IP, or
        // already have a non-blank name are skipped. Both fields must hold JSON strings, since
        // GetValue<string> throws otherwise.
        return arr
            .Select((node, idx) => (idx, obj: node as JsonObject))
            .Where(t => t.obj != null && !string.IsNullOrWhiteSpace(t.obj[ipField]?.GetValue<string>()) && string.IsNullOrWhiteSpace(t.obj[nameField]?.GetValue<string>()))
            .Select(t => (t.idx, obj: t.obj!))
            .ToArray();
    }

    /// <summary>
    /// Only rows whose IP is in the map with a non-blank HostName get a name; other rows are left
    /// as they were. Each entry is a distinct JsonObject, so the parallel writes touch different
    /// nodes.
    /// </summary>
    private async Task ApplyHostNamesAsync(string ipField, string nameField, CancellationToken ct,
        (int idx, JsonObject obj)[] entries, IReadOnlyDictionary<string, RegistrantModel> map)
    {
        // CPU-bound mapping.
        await Parallel.ForEachAsync(entries, new ParallelOptions
        {
            MaxDegreeOfParallelism = _DefaultParallelism,
            CancellationToken = ct
        }, (e, _) =>
        {
            var ip = e.obj[ipField].GetValue<string>().Trim();
            if (map.TryGetValue(ip, out var model) && !string.IsNullOrWhiteSpace(model.HostName))
            {
                e.obj[nameField] = model.HostName;
            }
            return ValueTask.CompletedTask;
        });
    }

    private string BuildDataFragment(JsonArray arr)
    {
        // Produces a property fragment rather than a complete object, so callers must splice it
        // into an enclosing object.
        return $"\"data\":{JsonSerializer.Serialize(arr)}";
    }
}
