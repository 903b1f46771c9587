/*
 * Keeps one live connection per client id and hands out typed service channels over those
 * connections, caching each channel by client and service type. Register checks the current
 * connection's remote certificate against the configured filter, then stores the connection and
 * drops any channels cached from an earlier connection of that client. GetService finds a
 * connection by client id or by hosting server type and id, creates a channel through
 * ServiceChannelFactory on first use and reuses it afterwards. ConnectionClosed only removes the
 * connection, so its cached channels stay until the client registers again or a lookup finds its
 * link disconnected.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Dratavo.Comm.Protocol;
using Dratavo.MobiControl.DataTypes;
using Dratavo.DorriRo.LocationService.Framework.Contracts.Comm;
using Dratavo.DorriRo.LocationService.Framework.Core.Certificates;
using Dratavo.DorriRo.LocationService.Hosting.Client.Comm;
using Dratavo.DorriRo.LocationService.Hosting.Server.Comm.Telemetry;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Dratavo.DorriRo.LocationService.Hosting.Server.Comm
{
    internal class ChannelManager : IChannelManager, IServerChannelManager
    {
        private readonly IConnectionStorage _connectionStorage;
        private readonly IOptions<CommConfiguration> _configuration;
        private readonly ILogger<ChannelManager> _logger;
        private readonly ICommConnectionMeterItem _meter;
        private readonly ConcurrentDictionary<LocationServiceClientId, ICommConnection> _connections = new();
        private readonly ConcurrentDictionary<string, object> _channels = new();

        public ChannelManager(
            IConnectionStorage connectionStorage,
            IOptions<CommConfiguration> configuration,
            ILogger<ChannelManager> logger,
            ICommConnectionMeterItem meterItem)
        {
            _connectionStorage = connectionStorage;
            _configuration = configuration;
            _logger = logger;
            _meter = meterItem;

            // The meter receives the dictionary instance itself rather than a snapshot, so later
            // adds and removes reach it.
            meterItem.Initialize(_connections);
        }

        public bool Register(LocationServiceClientId clientId)
        {
            // Register acts on whatever connection the storage reports as current, not on a
            // parameter.
            var commConnection = _connectionStorage.CurrentConnection;

            using (_logger.BeginScope("Validating client {ClientId}", clientId))
            {
                // A missing connection or data link passes a null certificate to the validator; a
                // failed check counts a failed connection and returns false before anything is
                // stored.
                if (!CertificateValidator.Validate
                    (_configuration.Value.ClientCertificateFilter, commConnection?.DataLink?.RemoteCertificate, _logger, true))
                {
                    _meter.ConnectionFailed();
                    return false;
                }

                _logger.LogDebug("Certificate validation succeeded.");
            }

            // If validation passed but the link is missing or not connected, nothing is stored and
            // the method still returns true.
            if (commConnection?.DataLink?.IsConnected is true)
            {
                // Channels cached for this id were built over the previous connection, so they are
                // removed before the new one replaces it.
                ClearCachedChannels(clientId);

                _connections.AddOrUpdate(
                    clientId,
                    _ => commConnection,
                    (_, _) => commConnection);

                _logger.LogInformation("Client {ClientId} registered.", clientId);

                commConnection.DataLink.Name = $"{clientId}";

                _meter.ConnectedSuccessfully();
            }

            return true;
        }

        /// <summary>
        /// Scans every connection and uses the first whose hosting server type and id match. If
        /// that link is disconnected, it returns null without trying any later match.
        /// </summary>
        public TService? GetService<TService>(ServerType serverType, int serverId)
            where TService : class
        {
            foreach (var kvp in _connections)
            {
                if (kvp.Key.HostingServerType != serverType || kvp.Key.HostingServerId != serverId)
                    continue;

                return GetService<TService>(kvp.Key, kvp.Value);
            }

            return default;
        }

        /// <summary>
        /// An unknown id returns null without touching the channel cache.
        /// </summary>
        public TService? GetService<TService>(LocationServiceClientId clientId)
            where TService : class
            => _connections.TryGetValue(clientId, out var connection) is false ? default : GetService<TService>(clientId, connection);

        public void ConnectionClosed(LocationServiceClientId clientId) => _connections.TryRemove(clientId, out var _);

        /// <summary>
        /// For client id "A" and service type X.Y the key is "A_X.Y"; a null type gives the bare
        /// prefix "A_", which ClearCachedChannels matches against.
        /// </summary>
        internal static string GetChannelKey(LocationServiceClientId clientId, Type? serviceType) => $@"{clientId}_{serviceType?.FullName}";

        private TService? GetService<TService>(LocationServiceClientId clientId, ICommConnection connection)
            where TService : class
        {
            // A disconnected link invalidates every channel cached for the client, not only the
            // requested type.
            if (connection is null || connection.DataLink.IsConnected is false)
            {
                ClearCachedChannels(clientId);
                return null;
            }

            var cacheKey = GetChannelKey(clientId, typeof(TService));

            if (_channels.TryGetValue(cacheKey, out var channel))
            {
                return (TService) channel;
            }

            // Two callers may both miss the cache and each create a channel; TryAdd keeps the
            // first, and the other caller returns its own channel, which is never cached.
            channel = ServiceChannelFactory.CreateChannel<TService>(connection, false);

            if (_channels.TryAdd(cacheKey, channel))
                _logger.LogDebug("Cached channel '{Channel}'.", cacheKey);

            return (TService) channel;
        }

        private void ClearCachedChannels(LocationServiceClientId clientId)
        {
            foreach (var kvp in _channels)
            {
                // TryRemove with the pair removes the entry only if it still holds the value seen
                // during enumeration.
                if (kvp.Key.StartsWith(GetChannelKey(clientId, null)) &&
                    _channels.TryRemove(kvp))
                {
                    _logger.LogDebug("Removed cached channel '{Channel}'.", kvp.Key);
                }
            }
        }
    }
}
