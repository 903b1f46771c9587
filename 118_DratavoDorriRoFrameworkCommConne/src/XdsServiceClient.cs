/*
 * Handles the outgoing side of XDS-to-XDS links and keeps the registry of peer command proxies.
 * Start lists the hosts with a lower HostId than this one, adds those with a COMM port to a
 * ServerConnectionManager and starts it. This way each pair of hosts is dialed only by the
 * higher-numbered one. When a link connects, the handler registers with the peer and checks the
 * peer's reply token. It then marks the connection validated and stores the peer's command proxy,
 * plus an inter-server channel for Mellerex-mapped peers; on disconnect those entries are removed.
 * XdsServerCommands fills the same registry for links that peers open to this host.
 */
using System.Collections.Concurrent;

using Microsoft.Extensions.Caching.Memory;
using log4net;

using Dratavo.Comm.Protocol;
using Dratavo.MobiControl.DataTypes;

using Dratavo.DorriRo.Framework.CommConnections.Common;
using Dratavo.DorriRo.Framework.CommConnections.XdsToXds;
using Dratavo.DorriRo.Framework.Client.Models;
using Dratavo.DorriRo.Framework.Client.Providers;
using Dratavo.DorriRo.LiveSupport.Integration.Common;
using Dratavo.DorriRo.LiveSupport.InterServerMessaging;

namespace Dratavo.DorriRo.Framework.CommConnections.XdsToXds
{
    public class XdsServiceClient : IXdsServiceClient
    {
        /// <summary>
        /// Cache key for the numeric host ID to public GUID map built in GetXdsServer(int).
        /// </summary>
        private const string XdsListCacheKey = "XdsListCacheKey";

        /// <summary>
        /// The ID map lives 300 seconds; the first lookup after that reloads all hosts from the
        /// provider.
        /// </summary>
        private static readonly TimeSpan CacheExpiration = TimeSpan.FromSeconds(300);

        private readonly ILog _logger = LogManager.GetLogger(typeof(XdsServiceClient));

        private readonly IReadOnlyHostProvider _hostProvider;
        private readonly IMellerexServerIdProvider _mellerexServerIdProvider;
        private readonly IInterMellerexServerManager _interMellerexServerManager;
        private readonly HostModel _hostModel;
        private readonly ServerConnectionManager _streamClient;
        /// <summary>
        /// Keyed by the peer's public GUID and written both by the connection handlers here and by
        /// inbound registrations; a concurrent dictionary lets those adds, removals and reads
        /// overlap.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, IXdsServerCommands> _xdsServerManager = new ConcurrentDictionary<Guid, IXdsServerCommands>();
        /// <summary>
        /// Set by Start and read by both connection handlers to turn a numeric server ID back into
        /// its host; it holds only lower-numbered hosts, so other IDs fail to resolve there.
        /// </summary>
        private Dictionary<int, HostModel> _xdsToConnect;
        private readonly IMemoryCache _memoryCache;

        public XdsServiceClient(
            ICommServer commServer,
            IMemoryCache memoryCache,
            IReadOnlyHostProvider hostProvider,
            IMellerexServerIdProvider mellerexServerIdProvider,
            IInterMellerexServerManager interMellerexServerManager)
        {
            _hostProvider =
                hostProvider ??
                throw new ArgumentNullException(nameof(hostProvider));

            _streamClient =
                commServer is not null
                    ? new ServerConnectionManager(commServer.Server)
                    : throw new ArgumentNullException(nameof(commServer));

            _mellerexServerIdProvider =
                mellerexServerIdProvider ??
                throw new ArgumentNullException(nameof(mellerexServerIdProvider));

            _interMellerexServerManager =
                interMellerexServerManager ??
                throw new ArgumentNullException(nameof(interMellerexServerManager));

            _memoryCache =
               memoryCache ??
               throw new ArgumentNullException(nameof(memoryCache));

            // The current host is captured once; GetXdsList and the tokens sent on connect use
            // this snapshot.
            _hostModel = _hostProvider.CurrentHost;
            // Configuration and handlers are attached in the constructor, before Start adds any
            // server, so no connection event is missed.
            Subscribe();
        }

        public void Start()
        {
            // _xdsToConnect must be set before the manager starts, since the connect handler reads
            // it.
            _xdsToConnect = GetXdsList();
            InitializeConnections(_xdsToConnect);

            _streamClient.Start();
        }

        public void Stop()
        {
            // Handlers are detached after stopping; proxies already in _xdsServerManager are left
            // in place.
            _streamClient.Stop();
            _streamClient.OnConnected -= ConnectionManagerOnConnected;
            _streamClient.OnDisconnected -= ConnectionManagerOnDisconnected;
        }

        public void AddXdsCommandInterface(Guid serverId, IXdsServerCommands xdsCommandInterface)
        {
            // Overwrites any existing proxy for the same GUID.
            _xdsServerManager[serverId] = xdsCommandInterface;
        }

        public void RemoveXdsCommandInterface(Guid serverId)
        {
            // A GUID that is not present is ignored.
            _ = _xdsServerManager.TryRemove(serverId, out _);
        }

        public IXdsServerCommands GetXdsServer(Guid hostPublicId)
        {
            // Returns null when no proxy is registered for the GUID.
            return _xdsServerManager.TryGetValue(hostPublicId, out var xdsCommands)
                ? xdsCommands
                : null;
        }

        public IXdsServerCommands GetXdsServer(int serverId)
        {
            // The map covers every host the provider returns, not only connected ones. If two
            // hosts share a HostId, the first is kept because TryAdd skips later ones.
            var xdsServers = (IDictionary<int, Guid>)_memoryCache.GetOrCreate(XdsListCacheKey, entry =>
            {
                var xdsServersModel = _hostProvider.GetHosts();
                var dictionary = new Dictionary<int, Guid>();
                foreach (var host in xdsServersModel)
                {
                    dictionary.TryAdd(host.HostId, host.HostPublicId);
                }

                entry.AbsoluteExpirationRelativeToNow = CacheExpiration;
                entry.SetValue(dictionary);

                return entry.Value;
            });

            // Two-step lookup: numeric ID to GUID through the cache, then GUID to proxy. Example:
            // if 3 maps to a GUID whose peer has not registered yet, the result is null, the same
            // as for an unknown 3.
            return !xdsServers.TryGetValue(serverId, out var xdsId) ? null : GetXdsServer(xdsId);
        }

        public IEnumerable<IXdsServerCommands> GetAllXdsServers()
        {
            // Enumerates the live dictionary lazily; ConcurrentDictionary does not throw if
            // proxies are added or removed meanwhile, but such changes may or may not show up.
            foreach (var server in _xdsServerManager)
            {
                yield return server.Value;
            }
        }

        private void Subscribe()
        {
            // Outgoing links are limited to secure connections with SSL on, a PulseInterval of 60
            // and DelayMaxIncrementTimes of 3.
            _streamClient.SecureConnectionOnly = true;
            _streamClient.Protocol.PulseInterval = 60;
            _streamClient.Environment.Configuration.Ssl = true;
            _streamClient.DelayMaxIncrementTimes = 3;
            _streamClient.OnConnected += ConnectionManagerOnConnected;
            _streamClient.OnDisconnected += ConnectionManagerOnDisconnected;
        }

        private void ConnectionManagerOnDisconnected(object sender, ICommConnection connection)
        {
            try
            {
                _logger.InfoFormat("Disconnected from XDS : {0}", connection.DataLink.RemoteEndPointAsString);
                XdsCommEvents.ClientDisconnected(connection.DataLink.RemoteEndPointAsString);

                // The data link is mapped back to the numeric ID given in AddServer; only IDs from
                // _xdsToConnect can resolve below.
                var xdsServerId = _streamClient.GetServerIdByConnection(connection.DataLink);

                if (!_xdsToConnect.TryGetValue(xdsServerId, out var serverModel))
                {
                    _logger.ErrorFormat("Failed to resolve XDS server by ID ({0})", xdsServerId);
                    return;
                }

                var xdsServerGuid = serverModel.HostPublicId;
                RemoveXdsCommandInterface(xdsServerGuid);

                if (_mellerexServerIdProvider.TryGetMellerexServerIdByXdsId(xdsServerGuid.ToString(), out var mellerexServerId))
                {
                    _logger.InfoFormat("Disconnected from Mellerex server: {0}", mellerexServerId);
                    _interMellerexServerManager.RemoveServer(mellerexServerId);
                }
            }
            catch (Exception oops)
            {
                // Errors are logged and swallowed so a failed cleanup never escapes the event
                // callback.
                _logger.ErrorFormat("Error on Disconnected: {0}", oops);
            }
        }

        /// <summary>
        /// async void because it is an event handler; nothing awaits it, so the catch below is the
        /// only place its exceptions are handled.
        /// </summary>
        private async void ConnectionManagerOnConnected(object sender, ICommConnection connection)
        {
            try
            {
                _logger.InfoFormat("Connected to XDS: {0}", connection.DataLink.RemoteEndPointAsString);
                XdsCommEvents.ClientConnected(connection.DataLink.RemoteEndPointAsString);

                var xdsServerId = _streamClient.GetServerIdByConnection(connection.DataLink);

                if (!_xdsToConnect.TryGetValue(xdsServerId, out var serverModel))
                {
                    _logger.ErrorFormat("Failed to resolve XDS server by ID ({0})", xdsServerId);
                    return;
                }

                var serverProxyGuid = serverModel.HostPublicId;
                var serverProxy = ServiceChannelFactory.CreateChannel<IXdsServerCommands>(connection);
                // Handshake: send this host's GUID with a token built from it, then check the
                // reply against the GUID expected for this peer. Example: host 5 dialing host 2
                // sends host 5's GUID and token, and accepts the reply only if it validates for
                // host 2's GUID.
                var localServerToken = CommConnectionsHelper.GenerateToken(_hostModel.HostPublicId);
                var remoteToken = await serverProxy.RegisterClient(_hostModel.HostPublicId, localServerToken);
                var isValid = CommConnectionsHelper.ValidateToken(serverProxyGuid, remoteToken);
                if (!isValid)
                {
                    _logger.Error("Failed to validate XDS server response token");
                    // On a bad reply token the link is dropped and nothing is registered for the
                    // peer.
                    connection.Disconnect();
                    return;
                }

                // The connection is recorded and marked validated only after the token check, the
                // same step CommConnectionValidator takes on the receiving side.
                var commConnectionContext = CommConnectionContext.Add(connection);
                commConnectionContext.Validate();

                AddXdsCommandInterface(serverProxyGuid, serverProxy);

                // Only peers mapped to a Mellerex server also get an inter-server message channel
                // on this connection.
                if (_mellerexServerIdProvider.TryGetMellerexServerIdByXdsId(serverProxyGuid.ToString(), out var mellerexServerId))
                {
                    _logger.InfoFormat("Connected to Mellerex server: {0}", mellerexServerId);
                    var mellerexServerProxy = ServiceChannelFactory.CreateChannel<IInterMellerexMessageHandler>(connection);
                    _interMellerexServerManager.AddServer(mellerexServerId, SignalingServerType.Xds, mellerexServerProxy);
                }
            }
            catch (Exception oops)
            {
                _logger.ErrorFormat("Error on Connected {0}", oops);
            }
        }

        private Dictionary<int, HostModel> GetXdsList()
        {
            // Keeps hosts whose HostId is below the current one, which also excludes this host
            // itself. Example: on host 2 with hosts 1, 2 and 3, only host 1 is dialed, and host 3
            // dials host 2.
            var currentHostId = _hostModel.HostId;
            var xdsServers = _hostProvider.GetHosts();

            var xdsToConnect = new Dictionary<int, HostModel>();

            foreach (var xdsServer in xdsServers)
            {
                if (xdsServer.HostId >= currentHostId)
                {
                    continue;
                }

                xdsToConnect[xdsServer.HostId] = xdsServer;
            }

            return xdsToConnect;
        }

        private void InitializeConnections(IDictionary<int, HostModel> xdsToConnect)
        {
            foreach (var kvp in xdsToConnect)
            {
                var serverId = kvp.Key;
                var xdsModel = kvp.Value;

                // Hosts with no positive COMM port are logged and skipped; they stay in
                // _xdsToConnect but are never dialed.
                if (xdsModel.CommPort <= 0)
                {
                    _logger.ErrorFormat("XdsClient: COMM port is not set for server with GUID {0} (ID = {1})",
                        xdsModel.HostPublicId, xdsModel.HostId);
                    continue;
                }

                // Registered under the numeric host ID, which the handlers later look up in
                // _xdsToConnect.
                _streamClient.AddServer(serverId, xdsModel.HostPublicId.ToString(), xdsModel.Host, xdsModel.CommPort);
                _logger.DebugFormat("XdsClient: added server id = {0}, GUID {1}, address = {2} : {3}", serverId,
                    xdsModel.HostPublicId, xdsModel.Host, xdsModel.CommPort);
            }
        }
    }
}
