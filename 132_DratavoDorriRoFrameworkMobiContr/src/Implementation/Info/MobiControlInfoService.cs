/*
 * Reads each MobiControl connection's server version and caches it in memory per connection. On a
 * cache miss the version comes from the connection data provider, and a value that is missing or
 * cannot be parsed falls back to a fixed default. The async and sync readers share one cache key
 * per connection, so either one can fill the entry the other reads. SyncMcInfo refreshes the
 * provider first and then evicts the cached versions of the connections it is given.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Extensions.Caching.Memory;
using Dratavo.DorriRo.Framework.MobiControl.Implementation.Providers;
using Dratavo.DorriRo.Framework.MobiControl.Model;

namespace Dratavo.DorriRo.Framework.MobiControl.Implementation.Info
{
    internal class MobiControlInfoService : IMobiControlInfoService
    {
        /// <summary>
        /// Fallback used whenever the stored version is null or unparseable, for example "abc"
        /// gives 13.3.0.
        /// </summary>
        private static readonly Version defaultMobicontrolVersion = new (13, 3, 0);

        private readonly IMcConnectionsDataProvider mcConnectionsDataProvider;
        private readonly IMemoryCache cache;
        private readonly McConnectionsCacheConfiguration cacheConfiguration;

        public MobiControlInfoService(
            McConnectionsCacheConfiguration cacheConfiguration,
            IMemoryCache memoryCache,
            IMcConnectionsDataProvider mcConnectionsDataProvider)
        {
            this.cacheConfiguration = cacheConfiguration ?? throw new ArgumentException("cacheConfiguration");
            cache = memoryCache ?? throw new ArgumentException("memoryCache");
            this.mcConnectionsDataProvider = mcConnectionsDataProvider ?? throw new ArgumentException("mcConnectionsDataProvider");
        }

        public async Task<Version> GetVersionAsync(int mcConnectionId)
        {
            // The entry lives for the configured refresh time from creation, then the next call
            // reloads it from the provider.
            return await cache.GetOrCreateAsync(
                GetMcVersionKey(mcConnectionId),
                async entry =>
                {
                    entry.AbsoluteExpirationRelativeToNow = cacheConfiguration.ConnectionRefreshTimeSpan;
                    var connectionInfo = await mcConnectionsDataProvider.GetAsync(mcConnectionId);

                    // Version.TryParse returns false for null, so a missing connection also yields
                    // the default; "15.6.1" becomes 15.6.1.
                    return Version.TryParse(connectionInfo?.McVersion, out var version) ? version : defaultMobicontrolVersion;
                });
        }

        /// <summary>
        /// Synchronous twin of GetVersionAsync with the same key and expiry, so results are
        /// interchangeable.
        /// </summary>
        public Version GetVersion(int mcConnectionId)
        {
            return cache.GetOrCreate(
                GetMcVersionKey(mcConnectionId),
                entry =>
                {
                    entry.AbsoluteExpirationRelativeToNow = cacheConfiguration.ConnectionRefreshTimeSpan;
                    var connectionInfo = mcConnectionsDataProvider.Get(mcConnectionId);

                    return Version.TryParse(connectionInfo?.McVersion, out var version) ? version : defaultMobicontrolVersion;
                });
        }

        /// <summary>
        /// Syncs the provider before evicting, so the next read fetches fresh data; connections not
        /// passed in keep their cached version until it expires.
        /// </summary>
        public async Task SyncMcInfo(IEnumerable<McConnectionModel> connections)
        {
            await mcConnectionsDataProvider.SyncMcInfo();

            foreach (var connection in connections)
            {
                cache.Remove(GetMcVersionKey(connection.Id));
            }
        }

        /// <summary>
        /// Connection 7 maps to the key "McVersionId.7".
        /// </summary>
        private static string GetMcVersionKey(int mcConnectionId)
        {
            return $"McVersionId.{mcConnectionId}";
        }
    }
}
