/*
 * Builds MobiControlLocationClient instances for one MobiControl instance and authenticates them,
 * either as the service itself or on behalf of a user identity. GetClient gets the instance's
 * version and API config from the inherited GetConfig and constructs a new client around the
 * shared memory cache and locate settings. Each public method then applies a token to that
 * client's connection, so no client leaves this class without a token step.
 */
using System.Security.Principal;

using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Options;

using Dratavo.DorriRo.Framework.Client.Providers;
using Dratavo.DorriRo.Framework.Configuration.Database.Interface;
using Dratavo.DorriRo.Framework.Core.Cryptography;
using Dratavo.DorriRo.Framework.MobiControl;
using Dratavo.DorriRo.Framework.MobiControl.Client;
using Dratavo.DorriRo.Framework.MobiControl.Implementation.Providers;
using Dratavo.DorriRo.Framework.MobiControl.Model;
using Dratavo.DorriRo.Framework.Security.Models;
using Dratavo.DorriRo.Framework.Session.Services;
using Dratavo.DorriRo.LocationService.Framework.Contracts.LiveView;
using Dratavo.DorriRo.LocationService.Framework.Contracts.MobiControl;

namespace Dratavo.DorriRo.Service.LocationManager.Api.MobiControl;

internal sealed class MobiControlLocationClientFactory : MobiControlClientProvider,
                                                         IMobiControlLocationClientFactory
{
    private readonly ISessionService _sessionService;
    private readonly ILiveViewSessionStorage _sessionStorage;
    private readonly IOptionsMonitor<MobiControlLocateConfig> _mobiControlLocateConfig;
    /// <summary>
    /// The same cache also goes to the base provider, and every client built here shares it.
    /// </summary>
    private readonly IMemoryCache _memoryCache;

    public MobiControlLocationClientFactory(
        McConnectionsCacheConfiguration cacheConfiguration,
        ISettingsDataProvider settingsProvider,
        IMcConnectionsDataProvider mcConnectionsProvider,
        IReadOnlyHostProvider hostProvider,
        IMcServiceFactory mcServiceFactory,
        IMemoryCache memoryCache,
        IEncryptionManager encryptionManager,
        IMcDeploymentServerAddressProvider mcDeploymentServerAddressProvider,
        ISessionService sessionService,
        IOptionsMonitor<MobiControlLocateConfig> mobiControlLocateConfig,
        ILiveViewSessionStorage sessionStorage)
        : base(
               cacheConfiguration,
               settingsProvider,
               mcConnectionsProvider,
               hostProvider,
               mcServiceFactory,
               memoryCache,
               encryptionManager,
               mcDeploymentServerAddressProvider)
    {
        _sessionService = sessionService;
        _mobiControlLocateConfig = mobiControlLocateConfig;
        _sessionStorage = sessionStorage;
        _memoryCache = memoryCache;
    }

    /// <summary>
    /// Authenticates with the service token for the instance, applying its Token property, so the
    /// client acts without a user identity.
    /// </summary>
    public async Task<IMobiControlLocationClient> CreateSystemClient(int mcInstanceId)
    {
        var client = await GetClient(mcInstanceId);
        var tokenResponse = await _sessionService.GetMcServiceToken(mcInstanceId);
        client.Connection.ApplyToken(tokenResponse.Token);

        return client;
    }

    /// <summary>
    /// Authenticates with an access token fetched for the given identity on this connection id,
    /// applied as returned.
    /// </summary>
    public async Task<IMobiControlLocationClient> CreateClient(int mcInstanceId, IIdentity identity)
    {
        var client = await GetClient(mcInstanceId);

        var tokenResponse = await _sessionService.GetMobicontrolAccessTokenByConnectionId(identity, mcInstanceId);
        client.Connection.ApplyToken(tokenResponse);

        return client;
    }

    /// <summary>
    /// Constructs a new client on every call; this class keeps no clients between calls.
    /// </summary>
    private async Task<MobiControlLocationClient> GetClient(int mcInstanceId)
    {
        var (config, mcClientApiConfig) = await GetConfig(mcInstanceId);

        var deviceCredentialsCache = _memoryCache;

        // The license check function passed here always returns true.
        return new MobiControlLocationClient(mcInstanceId, config.McVersion, mcClientApiConfig, static () => true, deviceCredentialsCache, _mobiControlLocateConfig, _sessionStorage);
    }
}
