/*
 * Builds a live-view client for a given MobiControl instance and attaches the caller's access
 * token to it. CreateClient first creates the client from the connection settings and REST
 * configuration returned by the inherited GetConfig. It then asks the session service for the
 * token that belongs to the identity and that instance, and applies it to the client's connection
 * before handing the client out. The memory cache given to the constructor goes both to the base
 * provider and to each client created.
 */
using System;
using System.Security.Principal;
using System.Threading.Tasks;
using Microsoft.Extensions.Caching.Memory;
using Dratavo.DorriRo.Framework.Client.Providers;
using Dratavo.DorriRo.Framework.Configuration.Database.Interface;
using Dratavo.DorriRo.Framework.Core.Cryptography;
using Dratavo.DorriRo.Framework.MobiControl;
using Dratavo.DorriRo.Framework.MobiControl.Client;
using Dratavo.DorriRo.Framework.MobiControl.Implementation.Providers;
using Dratavo.DorriRo.Framework.MobiControl.Model;
using Dratavo.DorriRo.Framework.Security.Models;
using Dratavo.DorriRo.Framework.Session.Services;

namespace Dratavo.DorriRo.Service.Insight.LiveView.Xds.MobiControl;

internal sealed class MobiControlLiveViewClientFactory : MobiControlClientProvider, IMobiControlLiveViewClientFactory
{
    private readonly ISessionService _sessionService;
    private readonly IMemoryCache _memoryCache;

    public MobiControlLiveViewClientFactory(
        McConnectionsCacheConfiguration cacheConfiguration,
        ISettingsDataProvider settingsProvider,
        IMcConnectionsDataProvider mcConnectionsProvider,
        IReadOnlyHostProvider hostProvider,
        IMcServiceFactory mcServiceFactory,
        IMemoryCache memoryCache,
        IEncryptionManager encryptionManager,
        IMcDeploymentServerAddressProvider mcDeploymentServerAddressProvider,
        ISessionService sessionService)
        : base(cacheConfiguration, settingsProvider, mcConnectionsProvider, hostProvider, mcServiceFactory, memoryCache, encryptionManager, mcDeploymentServerAddressProvider)
    {
        _sessionService = sessionService;
        _memoryCache = memoryCache;
    }
    private async Task<MobiControlLiveViewClient> CreateMobiControlLiveViewClient(int mcInstanceId)
    {
        var (mcConnection, restApiConfig)
            = await GetConfig(mcInstanceId);

        return new MobiControlLiveViewClient(
            mcInstanceId,
            mcConnection.McVersion,
            restApiConfig,
            () => true,
            _memoryCache);
    }

    public async Task<IMobiControlLiveViewClient> CreateClient(int mcInstanceId, IIdentity identity)
    {
        var client = await CreateMobiControlLiveViewClient(mcInstanceId);

        var token = await _sessionService.GetMobicontrolAccessTokenByConnectionId(identity, mcInstanceId);

        // The token is applied before the client is returned, so callers never receive a client
        // that lacks it.
        client.Connection.ApplyToken(token);

        return client;
    }
}
