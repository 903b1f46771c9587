/*
 * Builds the Content-Security-Policy value and the list of allowed CORS origins for the
 * self-hosted service. The sources are the "cspConfig" configuration section, the servers reported
 * by each MobiControl public service client, the deployment server rows, the Mellerex host setting
 * and the chatbot base URL. GetContentSecurityPolicy and GetCorsOrigins each check the shared
 * memory cache, then take their own semaphore and check again before building the value. This
 * means concurrent callers normally trigger one rebuild per hour-long cache period. Both builders
 * share GetAllMcPublicServiceClientsHostnames, which logs and absorbs per-client and database
 * failures so one unreachable server does not drop the others.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Net.Http.Headers;
using Dratavo.Comm;
using Dratavo.DorriRo.Framework.Configuration.Database.Interface;
using Dratavo.DorriRo.Framework.Core.Configuration;
using Dratavo.DorriRo.Framework.MobiControl;
using Dratavo.DorriRo.Framework.RestApi.Security;
using Dratavo.DorriRo.Framework.Security.Models;
using Dratavo.DorriRo.Service.Account.RestApi.Providers;

namespace Dratavo.DorriRo.Framework.SelfHost.Security
{
    /// <summary>
    /// Security headers provider.
    /// </summary>
    /// <seealso cref="Dratavo.DorriRo.Framework.RestApi.Security.ISecurityHeadersProvider" />
    public class SecurityHeadersProvider : ISecurityHeadersProvider
    {
        /// <summary>
        /// Cache keys for the two values. Both entries live in the injected IMemoryCache and are
        /// evicted together by ResetContentSecurityPolicyCache.
        /// </summary>
        private const string CorsOriginsCacheKey = "CorsOriginsHeaderValue";
        private const string CspHeaderCacheKey = "CspHeaderValueCacheKey";
        private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(typeof(SecurityHeadersProvider));
        /// <summary>
        /// Absolute expiry for both cached values. Once it passes, the next call rebuilds from
        /// configuration and the remote servers.
        /// </summary>
        private static readonly TimeSpan CacheTtl = TimeSpan.FromHours(1);
        private readonly IChatbotSettingsProvider _chatbotSettingsProvider;
        private readonly IMemoryCache _memoryCache;
        /// <summary>
        /// One-slot semaphores, one per cached value, so a slow CSP rebuild does not hold up a CORS
        /// rebuild. SemaphoreSlim is used rather than lock because the guarded code awaits.
        /// </summary>
        private readonly SemaphoreSlim _cspLock = new SemaphoreSlim(1, 1);
        private readonly SemaphoreSlim _corsLock = new SemaphoreSlim(1, 1);
        private readonly IMobiControlClientProvider _mobiControlProvider;
        private readonly ISettingsDataProvider _settingsDataProvider;

        /// <summary>
        /// A new array is created on every read, so a caller that changes the returned array does
        /// not affect later reads.
        /// </summary>
        public string[] AllowedCorsHeaders => new[] {
           HeaderNames.Accept,
           HeaderNames.XRequestedWith,
           HeaderNames.Authorization,
           HeaderNames.ContentType,
           HeaderNames.Origin,
           HeaderNames.Referer,
           HeaderNames.UpgradeInsecureRequests,
           HeaderNames.AcceptLanguage,
           HeaderNames.ContentLanguage,
        };
        public string[] AllowedCorsMethods => new[] {
           HttpMethods.Get,
           HttpMethods.Put,
           HttpMethods.Post,
           HttpMethods.Delete,
           HttpMethods.Options,
        };
        public bool AllowCorsCredentials => true;
        public string ReportToHeaderName => "Report-To";
        /// <summary>
        /// The group name here must match the report-to directive appended near the end of
        /// FetchHeaderValue. max_age is in seconds: 10886400 s is 126 days.
        /// </summary>
        public string ReportToHeaderValue => "{ \"group\": \"dratavo-csp-endpoint\", \"max_age\": 10886400, \"endpoints\": [{ \"url\": \"https://csp-endpoint.example/csp-reports\" }] } ";

        /// <summary>
        /// Initializes a new instance of the <see cref="SecurityHeadersProvider"/> class.
        /// </summary>
        /// <param name="mobiControlPublicClientProvider">The MC client provider.</param>
        /// <param name="settingsDataProvider">database provider.</param>
        /// <param name="chatbotSettingsProvider">chatbot settings provider.</param>
        /// <param name="memoryCache">The memory cache.</param>
        public SecurityHeadersProvider(
            IMobiControlClientProvider mobiControlPublicClientProvider,
            ISettingsDataProvider settingsDataProvider,
            IChatbotSettingsProvider chatbotSettingsProvider,
            IMemoryCache memoryCache)
        {
            _mobiControlProvider = mobiControlPublicClientProvider;
            _settingsDataProvider = settingsDataProvider;
            _chatbotSettingsProvider = chatbotSettingsProvider;
            _memoryCache = memoryCache;
        }
        public async Task<string> GetContentSecurityPolicy()
        {
            // Fast path without the lock; once the value is cached, calls return here.
            if (!_memoryCache.TryGetValue(CspHeaderCacheKey, out string? cachedItem))
            {
                await _cspLock.WaitAsync();
                try
                {
                    // Checked again under the lock because another caller may have filled the
                    // cache while this one was waiting.
                    if (!_memoryCache.TryGetValue(CspHeaderCacheKey, out cachedItem))
                    {
                        try
                        {
                            cachedItem = await FetchHeaderValue();
                            _memoryCache.Set(CspHeaderCacheKey, cachedItem, CacheTtl);
                        }
                        catch
                        {
                            // On failure nothing is cached and the exception itself is not logged.
                            // The method then returns null, and the next call attempts the fetch
                            // again.
                            Logger.Error("Failed to fetch CSP header value");
                        }
                    }
                }
                finally
                {
                    // Released in finally so that a failed fetch cannot leave the semaphore held
                    // and block every later caller.
                    _cspLock.Release();
                }
            }
            return cachedItem!;
        }
        public async Task<string[]> GetCorsOrigins()
        {
            // Same double-checked pattern as GetContentSecurityPolicy, with its own key and lock.
            // On failure, null is returned and nothing is cached.
            if (!this._memoryCache.TryGetValue(CorsOriginsCacheKey, out string[]? cachedItem))
            {
                await _corsLock.WaitAsync();
                try
                {
                    if (!this._memoryCache.TryGetValue(CorsOriginsCacheKey, out cachedItem))
                    {
                        try
                        {
                            cachedItem = await FetchCorsHeaderVals();
                            this._memoryCache.Set(CorsOriginsCacheKey, cachedItem, CacheTtl);
                        }
                        catch
                        {
                            Logger.Error("Failed to fetch CORS header value");
                        }
                    }
                }
                finally
                {
                    _corsLock.Release();
                }
            }
            return cachedItem!;
        }

        /// <summary>
        /// Removes the cached CSP and CORS header values so they are rebuilt on the next request.
        /// </summary>
        public void ResetContentSecurityPolicyCache()
        {
            _memoryCache.Remove(CspHeaderCacheKey);
            _memoryCache.Remove(CorsOriginsCacheKey);
        }

        /// <summary>
        /// Fetches the header value.
        /// </summary>
        /// <returns>The CSP header value.</returns>
        private async Task<string> FetchHeaderValue()
        {
            try
            {
                IEnumerable<SrcEntry> cspSection = Enumerable.Empty<SrcEntry>();
                // Only the section's Urls list feeds the CSP; FetchCorsHeaderVals reads CorsUrls
                // instead. A missing section yields an empty sequence, so each directive keeps
                // only its built-in sources.
                var cspConfigSection = ConfigurationManager.Default.GetSection<ContentSecurityPolicyConfigSection>("cspConfig");
                var cspConfigUrlsSection = cspConfigSection?.Urls ?? Enumerable.Empty<SrcEntry>();

                cspSection = cspConfigUrlsSection;

                // Each entry's Type selects the directive its Url joins, and entries with any
                // other Type are ignored. These are deferred queries, evaluated when they are
                // joined into the header below.
                var defaultSrc = cspSection.Where(entry => entry.Type == "default-src").Select(entry => entry.Url);
                var mediaSrc = cspSection.Where(entry => entry.Type == "media-src").Select(entry => entry.Url);
                var connectSrc = cspSection.Where(entry => entry.Type == "connect-src").Select(entry => entry.Url);
                var imgSrc = cspSection.Where(entry => entry.Type == "img-src").Select(entry => entry.Url);
                var frameSrc = cspSection.Where(entry => entry.Type == "frame-src").Select(entry => entry.Url);
                var fontSrc = cspSection.Where(entry => entry.Type == "font-src").Select(entry => entry.Url);
                var scriptSrc = cspSection.Where(entry => entry.Type == "script-src").Select(entry => entry.Url);
                var objectSrc = cspSection.Where(entry => entry.Type == "object-src").Select(entry => entry.Url);
                var frameAncesstorsSrc = cspSection.Where(entry => entry.Type == "frame-ancestors").Select(entry => entry.Url);
                var styleSrc = cspSection.Where(entry => entry.Type == "style-src").Select(entry => entry.Url);
                var landanixCspServerDomains = await GetAllMcPublicServiceClientsHostnames();
                if (landanixCspServerDomains != null && landanixCspServerDomains.Count() > 0)
                {
                    var landanixServerUrls = landanixCspServerDomains.SelectMany(host => new[] { $"https://{host}", $"wss://{host}" });
                    mediaSrc = mediaSrc.Concat(landanixServerUrls);
                    connectSrc = connectSrc.Concat(landanixServerUrls);
                }
                // Returns an empty string when both settings are missing, and then nothing is
                // added.
                var mellerexHost = GetMellerexHostString();
                if (!string.IsNullOrEmpty(mellerexHost))
                {
                    connectSrc = connectSrc.Concat(new[] { $"https://{mellerexHost}", $"wss://{mellerexHost}" });
                }

                //If chatbot is enabled, add its origin to the CSP headers
                var chatbotOrigin = _chatbotSettingsProvider.GetChatbotBaseUrl();
                if (!string.IsNullOrEmpty(chatbotOrigin) && Uri.TryCreate(chatbotOrigin, UriKind.Absolute, out var chatbotUri))
                {
                    var origin = chatbotUri.GetLeftPart(UriPartial.Authority);
                    connectSrc = connectSrc.Append(origin);
                    frameSrc = frameSrc.Append(origin);
                    frameAncesstorsSrc = frameAncesstorsSrc.Append(origin);
                }
                // Only connect-src is lower-cased and de-duplicated, since it gathers sources from
                // configuration, servers, Mellerex and the chatbot. The other lists keep their
                // case and any repeats.
                connectSrc = connectSrc.Select(host => host.ToLowerInvariant()).Distinct();

                var cspHeaderValue = new StringBuilder();
                // Each directive starts with fixed sources and then appends the configured ones,
                // separated by spaces. With none configured, the directive ends in a space before
                // its semicolon.
                cspHeaderValue.Append($"default-src 'self' 'unsafe-inline' 'unsafe-eval' {string.Join(" ", defaultSrc)}; ");
                cspHeaderValue.Append($"script-src 'self' 'unsafe-inline' {string.Join(" ", scriptSrc)}; ");
                cspHeaderValue.Append($"object-src 'none' {string.Join(" ", objectSrc)}; ");
                cspHeaderValue.Append($"frame-ancestors 'self' {string.Join(" ", frameAncesstorsSrc)}; ");
                cspHeaderValue.Append($"frame-src 'self' blob: {string.Join(" ", frameSrc)}; ");
                cspHeaderValue.Append($"font-src 'self' data: {string.Join(" ", fontSrc)}; ");
                cspHeaderValue.Append($"img-src 'self' data: blob: cid: {string.Join(" ", imgSrc)}; ");
                cspHeaderValue.Append($"connect-src 'self' data: {string.Join(" ", connectSrc)}; ");
                cspHeaderValue.Append($"media-src 'self' blob: {string.Join(" ", mediaSrc)}; ");
                cspHeaderValue.Append($"worker-src 'self' blob: ;");
                cspHeaderValue.Append($"style-src 'self' 'unsafe-inline' {string.Join(" ", styleSrc)}; ");
                cspHeaderValue.Append($"base-uri 'self'; ");
                // Must use the same group name as ReportToHeaderValue.
                cspHeaderValue.Append($"report-to dratavo-csp-endpoint; ");
                cspHeaderValue.Append($" upgrade-insecure-requests");

                return cspHeaderValue.ToString();
            }
            catch
            {
                throw;
            }
        }

        private async Task<string[]> FetchCorsHeaderVals()
        {
            try
            {
                List<string> result = new List<string>();

                IEnumerable<SrcEntry> corsConfigUrlsSection = Enumerable.Empty<SrcEntry>();
                // Reads the same "cspConfig" section as FetchHeaderValue, but takes its CorsUrls
                // list.
                var cspConfigSection = ConfigurationManager.Default.GetSection<ContentSecurityPolicyConfigSection>("cspConfig");
                var corsConfigSection = cspConfigSection?.CorsUrls;
                corsConfigUrlsSection = corsConfigSection ?? Enumerable.Empty<SrcEntry>();

                result = corsConfigUrlsSection.Select(entry => entry.Url).ToList();

                var landanixServerHostnames = await GetAllMcPublicServiceClientsHostnames();
                // Bare hostnames are added here, without the https/wss pairs the CSP uses; the
                // scheme is supplied below. GetAllMcPublicServiceClientsHostnames returns an empty
                // sequence rather than null when it fails.
                result.AddRange(landanixServerHostnames);
                var chatbotOrigin = _chatbotSettingsProvider.GetChatbotBaseUrl();
                // The chatbot URL is reduced to its origin, as it is in the CSP.
                if (!string.IsNullOrEmpty(chatbotOrigin)) result.Add(Uri.TryCreate(chatbotOrigin, UriKind.Absolute, out var chatbotUri) ? chatbotUri.GetLeftPart(UriPartial.Authority) : chatbotOrigin);
                result = result.Select(corsUrl =>
                {
                    if (!corsUrl.StartsWith("http") && !corsUrl.StartsWith("ws"))
                    {
                        corsUrl = $"https://{corsUrl}";
                    }
                    return corsUrl;
                }).ToList();

                // Lower-casing before Distinct collapses origins that differ only in case into one
                // entry.
                return result.Select(origin => origin.ToLowerInvariant()).Distinct().ToArray();
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Fetch all servers used to connect to device on oppid enabled clients.
        /// </summary>
        /// <returns>An enumberable list of server urls.</returns>
        private async Task<IEnumerable<string>> GetAllMcPublicServiceClientsHostnames()
        {
            var result = Enumerable.Empty<string>();
            try
            {
                // Before calling GetServers, each client's connection is given a token fetched for
                // that client's id.
                foreach (var (id, client) in await _mobiControlProvider.GetAllMcPublicServiceClients())
                {
                    // Per-client try block: a failing client logs its id, and the loop continues
                    // with the remaining clients.
                    try
                    {
                        client.Connection.ApplyToken((await _mobiControlProvider.GetMcServiceToken(id)).Token);
                        var serverModel = await client.GetServers();

                        // Combining primary, secondary, and faile over cluster server addresses.
                        var clusterServerUrls = serverModel.DeploymentServers.SelectMany(server => new[] { server.PrimaryManagementAddress, server.DeviceManagementAddress });

                        //Server farm address with port.
                        var farmServerUrls = serverModel.ManagementServers.Select(
                            server => $"{server.Fqdn}{(server.PortNumber == 0 ? "" : ":" + server.PortNumber)}");

                        // Appended lazily. A management server with Fqdn "mc.local" and PortNumber
                        // 0 contributes "mc.local"; with 8443 it contributes "mc.local:8443".
                        result = result.Concat(clusterServerUrls).Concat(farmServerUrls);
                    }
                    catch (Exception)
                    {
                        Logger.Error($"Failed to fetch server urls for MobiControl connection id {id}");
                    }
                }

                // The database lookup runs even if every client failed. If it fails itself, the
                // results gathered from the clients are kept.
                try
                {
                    // Fetch all direct Url from DB using GetAllMcDeploymentServers
                    var deploymentServerAddresses = await _mobiControlProvider.GetAllMcDeploymentServers();
                    // Each deployment server row yields four host:port strings, pairing M and A
                    // with HttpsPort and SecondaryHttpsPort.
                    result = result.Concat(
                        deploymentServerAddresses.SelectMany(
                            s => new[]{
                                $"{s.M}:{s.HttpsPort}",
                                $"{s.M}:{s.SecondaryHttpsPort}",
                                $"{s.A}:{s.HttpsPort}",
                                $"{s.A}:{s.SecondaryHttpsPort}" })
                        );

                }
                catch (Exception)
                {
                    Logger.Error("Failed to fetch deployment server direct urls from the DorriRo DB");
                }

                // Removes repeats across clients and database rows. The query is deferred, so it
                // runs when callers enumerate the result.
                result = result.Distinct();
            }
            catch (Exception ex)
            {
                // This outer catch covers failures of GetAllMcPublicServiceClients itself. In that
                // case everything gathered is discarded and an empty sequence is returned.
                Logger.Error("Failed to fetch server urls for MobiControl connection id " + ex);
                result = Enumerable.Empty<string>();
            }
            return result;
        }

        private string GetMellerexHostString()
        {
            // Both settings are read on every CSP rebuild. The port is appended only when it is
            // non-empty: host "mx.local" with port "9443" gives "mx.local:9443", and the host
            // alone gives "mx.local".
            var host = this._settingsDataProvider.Get("Mellerex.Host")?.Data;
            var port = this._settingsDataProvider.Get("Mellerex.Port")?.Data;
            return host + (!string.IsNullOrEmpty(port) ? $":{port}" : string.Empty);
        }
    }
}
