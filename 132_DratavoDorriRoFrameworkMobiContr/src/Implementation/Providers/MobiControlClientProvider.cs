/*
 * Turns stored MobiControl connection records into McConnectionModel objects, decrypting each
 * stored client secret, and builds public and private service clients from them against the
 * current host's URL. Each model, the whole model list, each connection's service OAuth token and
 * each private-API session are kept in IMemoryCache under keys built from the connection id. A
 * session is built by dropping the cached token, requesting a new one, applying it to a fresh
 * public client and reading the session id from the OAuth user info. HandleMcConnectionChange
 * evicts these entries when a connection message arrives, so the next call reloads from the data
 * provider.
 */
using Microsoft.Extensions.Caching.Memory;
using Dratavo.DorriRo.Framework.Client.Providers;
using Dratavo.DorriRo.Framework.Configuration.Database.Interface;
using Dratavo.DorriRo.Framework.Configuration.Providers;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Framework.Core.Configuration;
using Dratavo.DorriRo.Framework.Core.Cryptography;
using Dratavo.DorriRo.Framework.Messaging;
using Dratavo.DorriRo.Framework.MobiControl.Client;
using Dratavo.DorriRo.Framework.MobiControl.Client.Models;
using Dratavo.DorriRo.Framework.MobiControl.Client.Models.TokenRequests;
using Dratavo.DorriRo.Framework.MobiControl.Converters;
using Dratavo.DorriRo.Framework.MobiControl.Model;
using Dratavo.DorriRo.Framework.Security.Models;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security;
using System.Threading.Tasks;
using Dratavo.DorriRo.Framework.MobiControl.Implementation.Properties;
using ILog = log4net.ILog;
using LogManager = log4net.LogManager;

namespace Dratavo.DorriRo.Framework.MobiControl.Implementation.Providers
{
    public class MobiControlClientProvider : IMobiControlClientProvider
    {
        /// <summary>
        /// Static reference to log
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof(MobiControlClientProvider));
        private readonly McConnectionsCacheConfiguration _McConnectionsCacheConfiguration;
        private readonly IMcConnectionsDataProvider _mcConnectionsProvider;
        private readonly IEncryptionKey _mcClientSecretEncryptionKey;
        private readonly IReadOnlyHostProvider _hostProvider;
        private readonly IMcServiceFactory _mcServiceFactory;
        private readonly IMemoryCache _memoryCache;
        private readonly IConfigurationProvider _mcServiceConfigProvider;
        private readonly IMcDeploymentServerAddressProvider _mcDeploymentServerAddressProvider;

        public MobiControlClientProvider(McConnectionsCacheConfiguration cacheConfiguration,
                                         ISettingsDataProvider settingsProvider,
                                         IMcConnectionsDataProvider mcConnectionsProvider,
                                         IReadOnlyHostProvider hostProvider,
                                         IMcServiceFactory mcServiceFactory,
                                         IMemoryCache memoryCache,
                                         IEncryptionManager encryptionManager,
                                         IMcDeploymentServerAddressProvider mcDeploymentServerAddressProvider)
        {
            _McConnectionsCacheConfiguration = cacheConfiguration;
            _mcConnectionsProvider = mcConnectionsProvider;
            _hostProvider = hostProvider;
            _mcServiceFactory = mcServiceFactory;
            _memoryCache = memoryCache;
            // The key is fetched once at construction; it decrypts connection secrets in
            // GetMConnectionById and is also handed to the configuration provider that later reads
            // MCServiceCredential.
            _mcClientSecretEncryptionKey = encryptionManager.GetEncryptionKey(EncryptionKeyName.McClientSecret);
            _mcServiceConfigProvider = new DefaultConfigurationProvider(settingsProvider, _mcClientSecretEncryptionKey);
            _mcDeploymentServerAddressProvider = mcDeploymentServerAddressProvider;
        }

        /// <summary>
        /// A null id falls back to the first connection flagged as default, looked up
        /// asynchronously; for example GetMConnection(null) with default connection 3 resolves to
        /// GetMConnectionById(3), which serves the cached model if present.
        /// </summary>
        public async Task<McConnectionModel> GetMConnection(int? connectionId) => await GetMConnectionById((connectionId ?? (await _mcConnectionsProvider.GetByIsDefaultAsync(true))?.First().Id ?? null).Value);

        /// <summary>
        /// Builds one public client per stored connection concurrently; Task.WhenAll returns the
        /// pairs in the same order as the connections from GetAllAsync, and any failing connection
        /// faults the whole call.
        /// </summary>
        public async Task<IEnumerable<(int connectionId, IMcPublicService client)>> GetAllMcPublicServiceClients() =>
        await Task.WhenAll((await _mcConnectionsProvider.GetAllAsync()).Select(async connection =>
        {
            var mConn = await GetMConnectionById(connection.Id);
            // The current host URL is parsed for each connection and passed to ToRestApiConfig
            // together with the connection model.
            var parsedUrl = new Uri(_hostProvider.CurrentHost.Url);
            var portalApiConfig = mConn.ToRestApiConfig(parsedUrl);
            var client = _mcServiceFactory.CreateMcPublicService(portalApiConfig, mConn.Id);
            return (connection.Id, client);
        }));

        public int GetDefaultConnectionId()
        {
            // First throws if no connection is flagged as default, so callers that resolve the
            // default id get an exception rather than a fallback.
            var connection = _mcConnectionsProvider.GetByIsDefault(true).First();
            return connection.Id;
        }

        public async Task<IMcPublicService> GetMcPublicServiceClient(int? connectionId, bool bypassLocalAccessUrl = false)
        {
            // Uses the synchronous default lookup, unlike GetMConnection; bypassLocalAccessUrl is
            // forwarded only by this builder, while every other builder calls ToRestApiConfig
            // without it.
            var mConn = await GetMConnectionById((connectionId ?? _mcConnectionsProvider.GetByIsDefault(true)?.First().Id ?? null).Value);

            var parsedUrl = new Uri(_hostProvider.CurrentHost.Url);
            var portalApiConfig = mConn.ToRestApiConfig(parsedUrl, bypassLocalAccessUrl);

            return _mcServiceFactory.CreateMcPublicService(portalApiConfig, mConn.Id);
        }

        public async Task<IMcPublicService> GetMcPublicServiceNoLicenseCheck(int? connectionId)
        {
            var (conn, portalApiConfig) = await GetConfig(connectionId);
            // Same resolution as GetMcPublicServiceClient via GetConfig, but the factory receives
            // a third argument of true, which the other public-client builders in this class do
            // not pass.
            return _mcServiceFactory.CreateMcPublicService(portalApiConfig, conn.Id, true);
        }

        public async Task<IEnumerable<(int connectionId, IMcPublicService service)>> GetMcPublicServicesNoLicenseCheckAsync() =>
            await Task.WhenAll((await _mcConnectionsProvider.GetAllAsync()).Select(async connection =>
            {
                var mConn = await GetMConnectionById(connection.Id);
                var parsedUrl = new Uri(_hostProvider.CurrentHost.Url);
                var portalApiConfig = mConn.ToRestApiConfig(parsedUrl);
                var client = _mcServiceFactory.CreateMcPublicService(portalApiConfig, mConn.Id, true);
                return (connection.Id, client);
            }));

        /// <summary>
        /// The full list is cached under one fixed key for ConnectionRefreshTimeSpan, while each
        /// element also passes through the per-id cache, so the list can be assembled from models
        /// cached earlier.
        /// </summary>
        public Task<IEnumerable<McConnectionModel>> GetAllMConnections()
        => _memoryCache.GetOrCreateAsync("McConnectionModels", async entry =>
        {
            Log.InfoFormat("Caching MC connection data");
            // Models are loaded concurrently; a missing connection or a failed decryption in any
            // one of them faults the whole list.
            var connections = await Task.WhenAll(_mcConnectionsProvider.GetAll().Select(connection => GetMConnectionById(connection.Id)));
            entry.AbsoluteExpirationRelativeToNow = _McConnectionsCacheConfiguration.ConnectionRefreshTimeSpan;
            Log.InfoFormat("Cached MC connection data");
            return connections.AsEnumerable();
        });

        #region IMcServiceSessionProvider

        public Task<JsonWebTokenResponse> GetMcServiceToken(int? connectionId)
        {
            // The default id is resolved before the cache lookup, so the cache key always carries
            // a concrete connection id.
            int resolvedConnectionId = connectionId ?? GetDefaultConnectionId();

            // The token is cached for exactly its own lifetime; for ExpiresInSeconds of 3600 the
            // entry expires one hour after acquisition and the next call requests a new token.
            return _memoryCache.GetOrCreateAsync(McServiceTokenCacheKey(resolvedConnectionId), async entry =>
            {
                Log.InfoFormat("Acquiring MC service access token for connection: {0}", resolvedConnectionId);
                // The service user's credentials are read from settings each time a token is
                // acquired, not cached separately.
                MCServiceCredential mcServiceCredential =
                    _mcServiceConfigProvider.ReadConfiguration<MCServiceCredential>();
                var oAuthConfig = ConfigurationManager.Default.GetSection<OAuthConfigSection>("oAuthConfig");
                // Delegates to the private overload, which builds the password token request and
                // sends it through a public client.
                var response = await GetMcServiceToken(oAuthConfig, mcServiceCredential, resolvedConnectionId);
                entry.AbsoluteExpirationRelativeToNow = TimeSpan.FromSeconds(response.ExpiresInSeconds);
                return response;
            });
        }

        public Task<McPrivateApiSession> GetMcServiceSessionId(int? connectionId)
        {
            int resolvedConnectionId = connectionId ?? GetDefaultConnectionId();

            // On success this entry lives as long as the new token; on failure null is cached, so
            // every caller gets null until the short entry expires.
            return _memoryCache.GetOrCreateAsync(McServiceSessionIdCacheKey(resolvedConnectionId), async entry =>
            {
                Log.InfoFormat("Acquiring MC service session id for connection: {0}", resolvedConnectionId);
                try
                {
                    // The cached token is dropped first, so the session is built from a freshly
                    // acquired token whose full lifetime matches the session entry.
                    var publicService = await GetMcPublicServiceClient(resolvedConnectionId);
                    _memoryCache.Remove(McServiceTokenCacheKey(resolvedConnectionId));
                    // Goes through the public token method, so the new token is cached again under
                    // its own key with the same lifetime as this session entry.
                    var response = await GetMcServiceToken(resolvedConnectionId);
                    entry.AbsoluteExpirationRelativeToNow = TimeSpan.FromSeconds(response.ExpiresInSeconds);

                    // The token must be applied to the client's connection before GetOAuthUserInfo
                    // so that call is authenticated as the service user.
                    publicService.Connection.ApplyToken(response.Token);
                    McOAuthUserInfo user = await publicService.GetOAuthUserInfo();
                    // A null user or an empty session id falls through to the error log and the
                    // short null entry below.
                    if (user != null && !string.IsNullOrEmpty(user.McSessionId))
                    {
                        Log.InfoFormat("Acquired MC service session id for connection: {0}", resolvedConnectionId);
                        return new McPrivateApiSession() 
                        { 
                            SessionId = user.McSessionId, 
                            AccessToken = response.Token
                        };
                    }

                    Log.ErrorFormat("Failed to acquire MC service session id for connection: {0}", resolvedConnectionId);
                }
                catch (Exception ex)
                {
                    Log.ErrorFormat("Failed to acquire MC service session id for connection: {0}: got exception: {1}", resolvedConnectionId, ex);
                }
                
                //If there's an exception or can't get session for any reason, cache for a short 5s so that the next request doesn't take too long, but not overload any service server that's erroring out
                entry.AbsoluteExpirationRelativeToNow = TimeSpan.FromSeconds(5);
                return null;
            });
        }

        /// <summary>
        /// Shared loader behind every public method: each connection model is cached per id for
        /// ConnectionRefreshTimeSpan, so repeated client creation does not hit the data provider.
        /// </summary>
        private async Task<McConnectionModel> GetMConnectionById(int id)
        {
            Log.TraceBegin();

            var connectionToReturn = await _memoryCache.GetOrCreateAsync(McConnectionModelCacheKey(id), async entry =>
            {
                // The expiry is set before loading, so it applies whatever the factory returns.
                entry.AbsoluteExpirationRelativeToNow = _McConnectionsCacheConfiguration.ConnectionRefreshTimeSpan;
                Log.InfoFormat("Caching MC connection data for connection id: {0}", id);
                var conn = await _mcConnectionsProvider.GetAsync(id);
                if (conn is null)
                {
                    throw new NotFoundException(string.Format(CultureInfo.InvariantCulture, "The MC Connection with Id: '{0}' was not found.", id));
                }

                // The secret stays null when the stored secret is empty or no key was obtained,
                // leaving StoreClientSecret null on the model.
                string secret = null;
                if (!string.IsNullOrEmpty(conn.ClientSecret) && _mcClientSecretEncryptionKey != null)
                {
                    var decrypted = _mcClientSecretEncryptionKey.TryDecrypt(conn.ClientSecret, out secret);
                    if (!decrypted)
                    {
                        // A stored secret that cannot be decrypted stops the load with a
                        // SecurityException instead of returning a model without a secret.
                        throw new SecurityException(Resources.MCConnectionModel_FailedDecrypt_Error);
                    }
                }

                // Version.TryParse yields null on failure, so "14.2" becomes version 14.2 while an
                // empty or unparsable value leaves McVersion null.
                _ = Version.TryParse(conn.McVersion, out var version);
                return new McConnectionModel()
                {
                    Id = conn.Id,
                    IsDefault = conn.IsDefault,
                    ConnectionName = conn.ConnectionName,
                    AccessUrl = conn.AccessUrl,
                    LocalAccessUrl = conn.LocalAccessUrl,
                    ClientId = conn.ClientId,
                    StoreClientSecret = secret,
                    GrantType = conn.GrantType,
                    Issuer = conn.Issuer,
                    Aliases = conn.Aliases,
                    McVersion = version,
                };
            });
            // Logged on both cache hits and misses, since it runs after GetOrCreateAsync returns.
            Log.DebugFormat("Got MC Connection with Id: {0}, Name: '{1}'", connectionToReturn.Id, connectionToReturn.ConnectionName);
            Log.TraceEnd();
            return connectionToReturn;
        }

        #endregion

        public void HandleMcConnectionChange(IMessage<int> message)
        {
            ArgumentNullException.ThrowIfNull(message);
            Log.TraceBegin();

            // Fine to do typed content check since its just an int.
            int connectionId = message.TypedContent;
            try
            {
                // Message names other than the three handled here leave the cache untouched.
                switch (message.Name)
                {
                    // A new connection has nothing cached under its id yet, so only the full list
                    // is cleared.
                    case "McConnection.Created":
                        _memoryCache.Remove("McConnectionModels");
                        break;
                    case "McConnection.Updated":
                    case "McConnection.Deleted":
                        Log.InfoFormat("Clearing MC connection cache for connection: {0}", connectionId);
                        // The token and session entries are removed along with the model, so the
                        // next request authenticates again with the changed connection data
                        // instead of reusing a token issued for the old one.
                        _memoryCache.Remove(McConnectionModelCacheKey(connectionId));
                        _memoryCache.Remove(McServiceTokenCacheKey(connectionId));
                        _memoryCache.Remove(McServiceSessionIdCacheKey(connectionId));
                        _memoryCache.Remove("McConnectionModels");
                        Log.InfoFormat("Cleared MC connection cache for connection: {0}", connectionId);
                        break;
                    default:
                        break;
                }
            }
            catch
            {
                Log.ErrorFormat("Failed to clean-up connection cache: {0}", connectionId);
            }

            Log.TraceEnd();
        }

        /// <summary>
        /// Resolves the connection like the other builders and returns the model with its REST
        /// config, letting callers pick the factory arguments.
        /// </summary>
        protected async Task<(McConnectionModel, IRestApiConfig)> GetConfig(int? connectionId)
        {
            var mConn = await GetMConnectionById((connectionId ?? _mcConnectionsProvider.GetByIsDefault(true)?.First().Id ?? null).Value);

            var parsedUrl = new Uri(_hostProvider.CurrentHost.Url);
            var portalApiConfig = mConn.ToRestApiConfig(parsedUrl);
            return (mConn, portalApiConfig);
        }

        /// <summary>
        /// Builds the JWT audience from the connection model, the current host and the
        /// MobiControlClient OAuth setting, then sends a password token request combining the
        /// audience client id and secret with the service user's name and password.
        /// </summary>
        private async Task<JsonWebTokenResponse> GetMcServiceToken(OAuthConfigSection authConfig, MCServiceCredential mcServiceCredential, int mcConnectionId)
        {
            // With a non-null id this goes straight to the cached model; no default lookup
            // happens.
            McConnectionModel mConn = await GetMConnection(mcConnectionId);
            JwtAudience aud = mConn.ToMobiControlClient(_hostProvider.CurrentHost, authConfig.MobiControlClient);
            
            var publicService = await GetMcPublicServiceClient(mcConnectionId);
            MobiControlPasswordTokenRequest request = new(aud.ClientId, aud.Base64Secret, mcServiceCredential.UserName, mcServiceCredential.StoredPassword);
            return await publicService.RequestToken(request);
        }

        /// <summary>
        /// Keys are the prefix plus the id; connection 5 gives "McServiceSessionId.5",
        /// "McServiceSessionToken.5" and "McConnectionModel.5".
        /// </summary>
        private static string McServiceSessionIdCacheKey(int connectionId) => $"McServiceSessionId."+connectionId;
        private static string McServiceTokenCacheKey(int connectionId) => $"McServiceSessionToken."+connectionId;
        private static string McConnectionModelCacheKey(int connectionId) => $"McConnectionModel."+connectionId;

        public Task<IEnumerable<McDeploymentServerAddressModel>> GetAllMcDeploymentServers()
        {
            // Passed straight through to the deployment server provider; nothing is cached here.
            return _mcDeploymentServerAddressProvider.GetAllAsync();
        }

        public async Task<IMcPrivateService> GetMcPrivateServiceClient(int? connectionId)
        {
            // Same default-id resolution as the public builders, but the REST config goes to the
            // private service factory.
            var mConn = await GetMConnectionById((connectionId ?? _mcConnectionsProvider.GetByIsDefault(true)?.First().Id ?? null).Value);

            var parsedUrl = new Uri(_hostProvider.CurrentHost.Url);
            var restApiConfig = mConn.ToRestApiConfig(parsedUrl);

            return _mcServiceFactory.CreateMcPrivateService(restApiConfig, mConn.Id);
        }

        /// <summary>
        /// Concurrent per-connection build like GetAllMcPublicServiceClients, returning private
        /// clients paired with their connection ids.
        /// </summary>
        public async Task<IEnumerable<(int connectionId, IMcPrivateService service)>> GetAllMcPrivateServiceClients() =>
            await Task.WhenAll((await _mcConnectionsProvider.GetAllAsync()).Select(async connection =>
            {
                var mConn = await GetMConnectionById(connection.Id);
                var parsedUrl = new Uri(_hostProvider.CurrentHost.Url);
                var config = mConn.ToRestApiConfig(parsedUrl);
                var client = _mcServiceFactory.CreateMcPrivateService(config, mConn.Id);
                return (connection.Id, client);
            }));

        /// <summary>
        /// Passing null makes the target method resolve the default connection.
        /// </summary>
        public Task<IMcPublicService> GetDefaultMcPublicServiceClient() => GetMcPublicServiceClient(null);

        public Task<IMcPublicService> GetDefaultMcPublicServiceClientNoLicenseCheck() => GetMcPublicServiceNoLicenseCheck(null);

        public Task<IMcPrivateService> GetDefaultMcPrivateServiceClient() => GetMcPrivateServiceClient(null);
    }
}
