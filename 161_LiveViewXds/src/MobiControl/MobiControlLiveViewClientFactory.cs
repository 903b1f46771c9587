/*
 * Builds authenticated live-view clients for a given connection instance. The factory inherits
 * configuration lookup from its base provider and creates a MobiControlLiveViewClient from that
 * configuration and the shared memory cache. It then applies an access token that the session
 * service returns for the caller's identity and that instance. CreateClient is the entry point,
 * and the private helper returns a client that has no token applied yet.
 */
using System.Security.Principal;
using System.Threading.Tasks;
using Microsoft.Extensions.Caching.Memory;
using Dratavo.HelpDesk.Framework.Client.Providers;
using Dratavo.HelpDesk.Framework.Configuration.Database.Interface;
using Dratavo.HelpDesk.Framework.Core.Cryptography;
using Dratavo.HelpDesk.Framework.Security.Models;
using Dratavo.DorriRo.Framework.MobiControl;
using Dratavo.DorriRo.Framework.MobiControl.Client;
using Dratavo.DorriRo.Framework.MobiControl.Implementation.Providers;
using Dratavo.DorriRo.Framework.MobiControl.Model;
using Dratavo.DorriRo.Framework.Session.Services;

namespace LiveView.Xds.MobiControl;

internal sealed class MobiControlLiveViewClientFactory : MobiControlClientProvider, IMobiControlLiveViewClientFactory
{
    private readonly ISessionService sessionService;

    private readonly IMemoryCache memoryCache;

    public MobiControlLiveViewClientFactory(McConnectionsCacheConfiguration cacheConfiguration, ISettingsDataProvider settingsProvider, IMcConnectionsDataProvider mcConnectionsProvider, IReadOnlyHostProvider hostProvider, IMcServiceFactory mcServiceFactory, IMemoryCache memoryCache, IEncryptionManager encryptionManager, IMcDeploymentServerAddressProvider mcDeploymentServerAddressProvider, ISessionService sessionService)
        : base(cacheConfiguration, settingsProvider, mcConnectionsProvider, hostProvider, mcServiceFactory, memoryCache, encryptionManager, mcDeploymentServerAddressProvider)
    {
        this.sessionService = sessionService;
        this.memoryCache = memoryCache;
    }

    public async Task<IMobiControlLiveViewClient> CreateClient(int mcInstanceId, IIdentity identity)
    {
        // The client must exist before the token is applied, because the token is set on the
        // client's Connection.
        MobiControlLiveViewClient client = await CreateMobiControlLiveViewClient(mcInstanceId);
        client.Connection.ApplyToken(await sessionService.GetMobicontrolAccessTokenByConnectionId(identity, mcInstanceId));
        return client;
    }

    private async Task<MobiControlLiveViewClient> CreateMobiControlLiveViewClient(int mcInstanceId)
    {
        (McConnectionModel, IRestApiConfig value) tuple = await GetConfig(mcInstanceId);
        McConnectionModel connection = tuple.Item1;
        IRestApiConfig config = tuple.value;
        // The license check function passed here always returns true, and McVersion is copied from
        // the connection model that GetConfig returns.
        return new MobiControlLiveViewClient(config, () => true, memoryCache)
        {
            McVersion = connection.McVersion
        };
    }
}
