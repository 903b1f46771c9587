/*
 * Serves the command calls on the receiving side of an XDS-to-XDS link. RegisterClient checks the
 * caller's token through IConnectionValidator. It then opens a command channel back over the same
 * connection and registers it with IXdsServiceClient. For callers that map to a Mellerex server it
 * also adds an inter-server message channel, and it answers with a token built from this host's
 * public ID. The other calls pass live-view flags to ILiveViewXdsService or store and remove
 * authorization data in the shared memory cache.
 */
using Microsoft.Extensions.Caching.Memory;
using log4net;
using Dratavo.Comm.Protocol;
using Dratavo.MobiControl.DataTypes;
using Dratavo.DorriRo.Framework.CommConnections.Common;
using Dratavo.DorriRo.LiveSupport.Integration.Common;
using Dratavo.DorriRo.LiveSupport.InterServerMessaging;
using Dratavo.DorriRo.Framework.Client.Models;
using Dratavo.DorriRo.Framework.Client.Providers;
using Landanix.Contracts;

namespace Dratavo.DorriRo.Framework.CommConnections.XdsToXds
{
    public class XdsServerCommands : IXdsServerCommands
    {
        private readonly ILog _logger = LogManager.GetLogger(typeof(XdsServerCommands));
        private readonly Guid _localServerGuid;
        private readonly IXdsServiceClient _xdsServiceClient;
        private readonly IMellerexServerIdProvider _mellerexServerIdProvider;
        private readonly IInterMellerexServerManager _interMellerexServerManager;
        private readonly ILiveViewXdsService _liveViewXdsService;
        private readonly IConnectionValidator _connectionValidator;
        private readonly IMemoryCache _memoryCache;

        public XdsServerCommands(
            IReadOnlyHostProvider hostProvider,
            IXdsServiceClient xdsServiceClient,
            IInterMellerexServerManager interMellerexServerManager,
            IMellerexServerIdProvider mellerexServerIdProvider,
            ILiveViewXdsService liveViewXdsService,
            IFindDeviceXdsService findDeviceXdsService,
            IConnectionValidator connectionValidator,
            IMemoryCache memoryCache)
        {
            // The local host's public ID is read once here and used for every reply token.
            _localServerGuid = hostProvider?.CurrentHost.HostPublicId ?? throw new ArgumentNullException(nameof(hostProvider));
            _xdsServiceClient = xdsServiceClient ?? throw new ArgumentNullException(nameof(xdsServiceClient));
            _interMellerexServerManager = interMellerexServerManager ?? throw new ArgumentNullException(nameof(interMellerexServerManager));
            _mellerexServerIdProvider = mellerexServerIdProvider ?? throw new ArgumentNullException(nameof(mellerexServerIdProvider));
            _liveViewXdsService = liveViewXdsService ?? throw new ArgumentNullException(nameof(liveViewXdsService));

            if (findDeviceXdsService == null)
            {
                throw new ArgumentNullException(nameof(findDeviceXdsService));
            }

            _connectionValidator = connectionValidator ?? throw new ArgumentNullException(nameof(connectionValidator));
            _memoryCache = memoryCache ?? throw new ArgumentNullException(nameof(memoryCache));
        }

        public Task<string> RegisterClient(Guid serverId, string token)
        {
            _logger.Info($"Client connected: {serverId}");

            var connection = _connectionValidator.ValidateConnection(serverId, token);

            if (connection == null)
            {
                // An empty string is the rejection reply; no channel or registry entry is created
                // for this caller.
                return Task.FromResult(string.Empty);
            }

            // Only peers that map to a Mellerex server get an inter-server message channel; others
            // still get the command channel below.
            if (_mellerexServerIdProvider.TryGetMellerexServerIdByXdsId(serverId.ToString(), out var mellerexServerId))
            {
                var serverProxy = ServiceChannelFactory.CreateChannel<IInterMellerexMessageHandler>(connection);
                if (serverProxy == null)
                {
                    // A failed inter-server channel is only logged; registration carries on and
                    // the command channel below is still added.
                    _logger.Error($"Failed to create COMM channel for XDS client {serverId}");
                }
                else
                {
                    _logger.Info("Mellerex server connected: " + mellerexServerId);
                    _interMellerexServerManager.AddServer(mellerexServerId, SignalingServerType.Xds, serverProxy);
                }
            }

            // The command proxy is stored under the caller's GUID; in XdsServiceClient this
            // overwrites any earlier proxy for the same server, so a reconnect replaces the old
            // one.
            var xdsCommandInterface = ServiceChannelFactory.CreateChannel<IXdsServerCommands>(connection);
            _xdsServiceClient.AddXdsCommandInterface(serverId, xdsCommandInterface);

            // The caller validates this token against the GUID it expects for this host,
            // completing the two-way check.
            return Task.FromResult(CommConnectionsHelper.GenerateToken(_localServerGuid));
        }

        public void UpdateLiveViewFlags(string deviceId, int summaryFlag, IEnumerable<int> sessionIds)
        {
            _liveViewXdsService.UpdateLiveViewFlags(deviceId, summaryFlag, sessionIds);
        }

        public void SyncAuthCode(string authCode, string accessToken, string[] cookies, string pkceChanllenge, string pkceMethod, string clientId, int timeoutMinutes)
        {
            // Stores the token data as a tuple keyed by the auth code, with absolute expiry
            // timeoutMinutes after the call; a second sync for the same code overwrites the first.
            // Example: 10 keeps the entry ten minutes unless RemoveAuthCode drops it sooner. A
            // zero or negative timeout makes the cache throw ArgumentOutOfRangeException, since
            // relative expiration must be positive.
            _memoryCache.Set(authCode, (accessToken, cookies, pkceChanllenge, pkceMethod, clientId), TimeSpan.FromMinutes(timeoutMinutes));
        }

        public void RemoveAuthCode(string authCode)
        {
            // Removing a code that is absent or already expired does nothing.
            _memoryCache.Remove(authCode);
        }
    }
}
