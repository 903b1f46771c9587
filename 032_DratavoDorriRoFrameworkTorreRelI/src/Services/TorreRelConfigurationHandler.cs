/*
 * Keeps a DorriRo application extension registration on the TorreRel authorization server in step
 * with the configured DorriRo hosts and MobiControl connections. A sync reads the integration flag
 * and the stored sync state, then resolves the TorreRel root URL once through MobiControl. It
 * obtains a MobiControl service principal token, exchanges it for a TorreRel token, and sends an
 * ADD or UPDATE mapping; disabling the integration sends a REMOVE instead. The two cached tokens
 * and the lazily resolved root URL are shared by every call on the instance, and one semaphore
 * guards token acquisition. The stored sync state picks add or update, and it is changed only at
 * the end of a sync or remove that did not throw.
 */
using TorreRel.Resources.Contracts.V1;
using TorreRel.Resources.Model;
using TorreRel.Resources.Model.ApplicationExtensionsMapping;
using Resources = TorreRel.Resources;
using Dratavo.DorriRo.Framework.Client.Models;
using Dratavo.DorriRo.Framework.Client.Providers;
using Dratavo.DorriRo.Framework.Configuration.Providers;
using Dratavo.DorriRo.Framework.Model;
using Dratavo.DorriRo.Framework.MobiControl;
using Dratavo.DorriRo.Framework.MobiControl.Client;
using Dratavo.DorriRo.Framework.MobiControl.Client.Models.TokenRequests;
using Dratavo.DorriRo.Framework.MobiControl.Model;
using Dratavo.DorriRo.Framework.Security;
using Dratavo.DorriRo.Framework.TorreRel.Implementation.Model;
using Dratavo.DorriRo.Framework.TorreRel.Implementation.Providers;
using Dratavo.DorriRo.Framework.TorreRel.Providers;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.DorriRo.Framework.TorreRel.Implementation.Services
{
    /// <summary>
    /// TorreRel configuration handler.
    /// </summary>
    internal class TorreRelConfigurationHandler : ITorreRelConfigurationHandler, IDisposable
    {
        /// <summary>
        /// Logger.
        /// </summary>
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(TorreRelConfigurationHandler));

        /// <summary>
        /// Identity operation tag for TorreRel store on application extension
        /// </summary>
        public const string TorreRelAddOp = "ADD";

        /// <summary>
        /// Operation tag sent by SyncConfiguration when the stored sync state is anything other
        /// than Unconfigured, so an existing registration is refreshed with the current hosts and
        /// connections.
        /// </summary>
        public const string TorreRelUpdateOp = "UPDATE";

        /// <summary>
        /// Operation tag sent by RemoveConfiguraition to withdraw the registration while the stored
        /// state is still Configured.
        /// </summary>
        public const string TorreRelRemoveOp = "REMOVE";

        /// <summary>
        /// Service provider to acquire MobiControl service tokens.
        /// </summary>
        private readonly IMobiControlClientProvider mobiControlClientProvider;

        /// <summary>
        /// Configuration provider.
        /// </summary>
        private readonly IConfigurationProvider configurationProvider;

        /// <summary>
        /// Provides host data as configured in the console.
        /// </summary>
        private readonly IReadOnlyHostProvider hostProvider;

        /// <summary>
        /// TorreRel integration provider.
        /// </summary>
        private readonly ITorreRelIngrationProvider torreRelIntegrationProvider;

        /// <summary>
        /// Client provider for TorreRel.
        /// </summary>
        private readonly ITorreRelClientProvider torreRelClientProvider;

        /// <summary>
        /// Semaphore to limit access to token acquisition.
        /// </summary>
        private readonly SemaphoreSlim tokenSemaphore = new SemaphoreSlim(1, 1);

        /// <summary>
        /// MobiControl principal access token.
        /// </summary>
        private AcquiredToken mobiControlAccessToken;

        /// <summary>
        /// TorreRel access token.
        /// </summary>
        private AcquiredToken torreRelAccessToken;

        /// <summary>
        /// The TorreRel service root URL.
        /// </summary>
        private Lazy<Task<string>> torreRelRootUri;

        /// <summary>
        /// Initializes a new instance of the <see cref="TorreRelConfigurationHandler"/> class.
        /// </summary>
        /// <param name="configurationProvider">The configuration provider.</param>
        /// <param name="hostProvider">The host provider.</param>
        /// <param name="torreRelIntegrationProvider">The torreRelIntegrationProvider.</param>
        /// <param name="mobiControlPublicClientProvider">The mobiControlPublicClientProvider.</param>
        /// <param name="torreRelClientProvider">The torreRelClientProvider.</param>
        /// <exception cref="System.ArgumentNullException"></exception>
        public TorreRelConfigurationHandler(IConfigurationProvider configurationProvider,
            IReadOnlyHostProvider hostProvider, ITorreRelIngrationProvider torreRelIntegrationProvider,
            IMobiControlClientProvider mobiControlPublicClientProvider,
            ITorreRelClientProvider torreRelClientProvider)
        {
            // Each dependency is checked here, so a missing one fails at construction instead of
            // inside a later sync, where SyncConfiguration would only log it.
            this.configurationProvider = configurationProvider ?? throw new ArgumentNullException(nameof(configurationProvider));
            this.mobiControlClientProvider = mobiControlPublicClientProvider ?? throw new ArgumentNullException(nameof(mobiControlPublicClientProvider));
            this.hostProvider = hostProvider ?? throw new ArgumentNullException(nameof(hostProvider));
            this.torreRelIntegrationProvider = torreRelIntegrationProvider ?? throw new ArgumentNullException(nameof(torreRelIntegrationProvider));
            this.torreRelClientProvider = torreRelClientProvider ?? throw new ArgumentNullException(nameof(torreRelClientProvider));
                        
            // The root URL is looked up only when a sync or remove first needs it. The default
            // Lazy mode is thread-safe, so concurrent first callers share one lookup task. A
            // successful result stays cached for the life of the handler.
            torreRelRootUri = new Lazy<Task<string>>(AcquireTorreRelRootUri);
        }

        /// <summary>
        /// Disposes resources.
        /// </summary>
        public void Dispose()
        {
            // Only the semaphore owns disposable state. After this call, any token acquisition
            // that waits on it throws ObjectDisposedException.
            tokenSemaphore.Dispose();
        }

        /// <summary>
        /// Returns if the TorreRel integration is enabled for every host.
        /// </summary>
        /// <returns></returns>
        public Task<bool> IsIntegrationEnabled()
        {
            // The answer comes straight from the integration provider and applies to all hosts,
            // not to a single one.
            return torreRelIntegrationProvider.IsTorreRelIntegrationEnabled();
        }

        /// <summary>
        /// Enable TorreRel integration for every host.
        /// </summary>
        public async Task EnableIntegration()
        {
            // The flag must be stored before syncing, because SyncConfiguration returns early
            // while the integration reads as disabled.
            await torreRelIntegrationProvider.SetEnabled(true);
            await SyncConfiguration();
        }


        /// <summary>
        /// Disable TorreRel integration for every host.
        /// </summary>
        public async Task DisableIntegration()
        {
            // The flag is cleared first, so RemoveConfiguraition sees it as disabled and only goes
            // ahead when the stored state is still Configured.
            await torreRelIntegrationProvider.SetEnabled(false);
            await RemoveConfiguraition();
        }

        /// <summary>
        /// Sync TorreRel configuration against configured Dorriro hosts.
        /// </summary>
        public async Task SyncConfiguration()
        {
            // Every failure in the sync is logged and swallowed here, so enabling never throws
            // because of the remote side. The sync state is left unchanged, and the next sync
            // repeats the same add-or-update choice.
            try
            {
                Log.Info("TorreRel Configuration: starting");

                // This check runs before the root URL is resolved, so a disabled integration
                // causes no MobiControl traffic at all.
                if (!await torreRelIntegrationProvider.IsTorreRelIntegrationEnabled())
                {
                    Log.Info("TorreRel Configuration: is not enabled or integration not supported");
                    return;
                }

                var rootUrl = await torreRelRootUri.Value;
                // A null value here means MobiControl answered 422 when asked for the root URL.
                // That lookup has already reset the lazy field, so a later sync asks again.
                if (string.IsNullOrEmpty(rootUrl))
                {
                    Log.Info("TorreRel Configuration: is not configured");
                    return;
                }

                var configurationState = await torreRelIntegrationProvider.GetSyncState();
                // The MobiControl token is only the input to the exchange; TorreRel calls use the
                // exchanged token.
                var token = await AcquireMobiControlServicePrincipalToken();
                var torreRelAccessToken = await AcquireTorreRelAccessToken(token);
                var torreRelClient = GetTorreRelClient(rootUrl, torreRelAccessToken);

                // Only the Unconfigured state sends ADD. Any other state, Configured included,
                // sends UPDATE, which is how repeated syncs refresh the host list.
                if (configurationState == TorreRelSyncState.Unconfigured)
                {
                    await AddTorreRelStoreToApplicationExtension(torreRelClient);
                }
                else
                {
                    await UpdateApplicationExtension(torreRelClient);
                }

                // This is reached only after the mapping request returned without throwing. A
                // failed push therefore never marks the integration as configured.
                await torreRelIntegrationProvider.SetSyncState(TorreRelSyncState.Configured);

                Log.Info("TorreRel Configuration: completed");
            }
            catch (Exception exception)
            {
                Log.Error("TorreRel Configuration: error", exception);
            }
        }

        /// <summary>
        /// Remove configuration for TorreRel integration against configured DorriRo hosts.
        /// </summary>
        /// <returns></returns>
        public async Task RemoveConfiguraition()
        {
            // Unlike SyncConfiguration, this method has no catch, so a failed token or remove
            // request reaches the caller of DisableIntegration.
            Log.Info("TorreRel Configuration: starting remove");

            var isEnabled = await torreRelIntegrationProvider.IsTorreRelIntegrationEnabled();
            var configurationState = await torreRelIntegrationProvider.GetSyncState();

            // The method exits early only when the integration is both disabled and never
            // configured. An enabled but unconfigured integration falls through to the "not
            // configured" log below.
            if (!isEnabled && configurationState == TorreRelSyncState.Unconfigured)
            {
                Log.Info("TorreRel Configuration: is not enabled or integration not supported");
                return;
            }

            if (configurationState == TorreRelSyncState.Configured)
            {
                var rootUrl = await torreRelRootUri.Value;
                // Without a root URL no remote removal is possible. The state is still reset
                // below, so the next enable sends ADD again.
                if (!string.IsNullOrEmpty(rootUrl))
                {
                    var token = await AcquireMobiControlServicePrincipalToken();
                    var torreRelAccessToken = await AcquireTorreRelAccessToken(token);
                    var torreRelClient = GetTorreRelClient(rootUrl, torreRelAccessToken);
                    Log.Info("TorreRel Configuration: removing on TorreRel");
                    await RemoveApplicationExtensionsMapping(torreRelClient);
                }
                else
                {
                    Log.Info("TorreRel Configuration: is not configured");
                }

                // The state is reset only after a remote removal that did not throw, or when no
                // remote call was possible.
                await torreRelIntegrationProvider.SetSyncState(TorreRelSyncState.Unconfigured);
                Log.Info("TorreRel Configuration: removed");
            }
            else
            {
                Log.Info("TorreRel Configuration: not configured");
            }
        }


        /// <summary>
        /// Acquire an DorriRo service principal token.
        /// </summary>
        /// <returns>Bearer token.</returns>
        private async Task<string> AcquireMobiControlServicePrincipalToken()
        {
            // The token is reused until its stored expiry. For example, an ExpiresInSeconds of
            // 3600 keeps it valid for one hour after it was received.
            if (mobiControlAccessToken == null || mobiControlAccessToken.ValidUntil <= DateTime.UtcNow)
            {
                try
                {
                    await tokenSemaphore.WaitAsync();
                    Log.InfoFormat("TorreRel Configuration: acquiring MobiControl service principal");
                    var mcPublicClientService = await mobiControlClientProvider.GetMcPublicServiceClient(null);
                    var connection = await mobiControlClientProvider.GetMConnection(null);
                    // The service account request is built from the client id and stored client
                    // secret of the connection the provider returns for a null id, and asks for
                    // the DorriRoServicePrincipal identity.
                    var tokenRequest = new MobiControlServiceAccountTokenRequest(connection.ClientId,
                        connection.StoreClientSecret, "DorriRoServicePrincipal");
                    var jsonWebToken = await mcPublicClientService.RequestToken(tokenRequest);
                    mobiControlAccessToken = new AcquiredToken
                    {
                        AccessToken = jsonWebToken.Token,
                        ValidUntil = DateTime.UtcNow + TimeSpan.FromSeconds(jsonWebToken.ExpiresInSeconds)
                    };
                    Log.InfoFormat("TorreRel Configuration: MobiControl service principal token acquired");
                }
                catch (Exception e)
                {
                    Log.Error("TorreRel Configuration: failed to acquire MobiControl service principal token", e);
                    // The rethrow leaves the cached token unchanged and passes the failure to
                    // SyncConfiguration or RemoveConfiguraition.
                    throw;
                }
                finally
                {
                    // Releasing in finally frees the semaphore for AcquireTorreRelAccessToken even
                    // when the request throws.
                    tokenSemaphore.Release();
                }
            }

            // A failed request is logged and rethrown, so only a freshly acquired or still valid
            // token is returned.
            return mobiControlAccessToken.AccessToken;
        }

        /// <summary>
        /// Runs once per Lazy instance and asks MobiControl, using the default connection's service
        /// token, where the TorreRel service lives. Replacing the field on either failure path
        /// means only a successful answer stays cached.
        /// </summary>
        private async Task<string> AcquireTorreRelRootUri()
        {
            try
            {
                var mobiControlClient = await mobiControlClientProvider.GetMcPublicServiceClient(null);
                var connectionId = mobiControlClientProvider.GetDefaultConnectionId();
                var mcAccessToken = await mobiControlClientProvider.GetMcServiceToken(connectionId);
                // The token is applied to the client connection before the root URL call, which
                // uses that connection.
                mobiControlClient.Connection.ApplyToken(mcAccessToken.Token);
                return await mobiControlClient.GetTorreRelRootUri();
            }
            catch (RestRequestException e) when (e.StatusCode == HttpStatusCode.UnprocessableEntity)
            {
                // A 422 reply is read as TorreRel not being set up in MobiControl, so null is
                // returned, which callers treat like an empty URL, instead of an error.
                Log.Info("TorreRel is not configured in MobiControl");
                this.torreRelRootUri = new Lazy<Task<string>>(AcquireTorreRelRootUri);
                return null;
            }
            catch(Exception exception)
            {
                //Reinitialize this lazy task so that if while api call is retried, we are getting the latest root resource url
                this.torreRelRootUri = new Lazy<Task<string>>(AcquireTorreRelRootUri);
                Log.Error("Failed to acquire TorreRel root resource URL", exception);
                throw;
            }
        }

        /// <summary>
        /// Acquire a TorreRel access token.
        /// </summary>
        /// <returns>Bearer token.</returns>
        private async Task<string> AcquireTorreRelAccessToken(string mobiControlAccessToken)
        {
            await tokenSemaphore.WaitAsync();
            try
            {
                // The cached TorreRel token is reused until its expiry time passes; the check runs
                // inside the semaphore so only one caller performs the exchange.
                if (torreRelAccessToken == null || torreRelAccessToken.ValidUntil <= DateTime.UtcNow)
                {
                    try
                    {
                        torreRelAccessToken = await PerformTokenExchange(mobiControlAccessToken);
                    }
                    catch (Exception exception)
                    {
                        Log.Error("TorreRel Configuration: failed token exchange for TorreRel token", exception);
                        throw;
                    }
                }

                // A failed exchange is logged and rethrown, so the error reaches the caller and
                // only a valid token is returned here.
                return torreRelAccessToken.AccessToken;
            }
            finally
            {
                tokenSemaphore.Release();
            }
        }

        /// <summary>
        /// Trades a MobiControl access token for a TorreRel one through a token exchange request
        /// naming dratavo_idp and the same service principal. It does not cache anything;
        /// AcquireTorreRelAccessToken stores the result, while the client refresh callback uses it
        /// directly.
        /// </summary>
        private async Task<AcquiredToken> PerformTokenExchange(string mobiControlAccessToken)
        {
            Log.InfoFormat("TorreRel Configuration: acquiring TorreRel access token");
            var mcPublicClientService = await mobiControlClientProvider.GetMcPublicServiceClient(null);
            var connection = await mobiControlClientProvider.GetMConnection(null);
            var tokenExchangeRequest = new MobiControlTokenExchangeRequest(connection.ClientId,
                connection.StoreClientSecret, mobiControlAccessToken, null, "dratavo_idp",
                "DorriRoServicePrincipal");

            // The expiry is computed from the moment the reply arrives, not from when the request
            // was sent.
            var jsonWebToken = await mcPublicClientService.RequestToken(tokenExchangeRequest);
            Log.InfoFormat("TorreRel Configuration: TorreRel access token acquired");
            return new AcquiredToken
            {
                AccessToken = jsonWebToken.Token,
                ValidUntil = DateTime.UtcNow + TimeSpan.FromSeconds(jsonWebToken.ExpiresInSeconds)
            };
        }

        /// <summary>
        /// Builds the TorreRel resource client from the root URL and the current token, and hands
        /// it a callback that produces a replacement token when the client asks for one.
        /// </summary>
        private IAuthorizationServerResourceManager GetTorreRelClient(string torreRelRootUri, string torreRelAccessToken)
        {
            // Double quotes are stripped because the root URL can arrive wrapped in them. For
            // example, a value in quotes is reduced to the bare URL before it is used.
            torreRelRootUri = torreRelRootUri.Replace("\"", "");
            var tenantRootUrl = new UriBuilder(torreRelRootUri) { Path = "" }.ToString().TrimEnd('/');
            return torreRelClientProvider.GetClient(torreRelAccessToken, torreRelRootUri, 
                () =>
                {
                    // The refresh callback is synchronous, so it blocks on both token calls; it
                    // always performs a new exchange and never reuses or updates the cached
                    // TorreRel token.
                    var acquiredToken = AcquireMobiControlServicePrincipalToken().Result;
                    return PerformTokenExchange(acquiredToken).Result.AccessToken;
                });
        }

        /// <summary>
        /// Registers the DorriRo management server extension on TorreRel for the first time. The
        /// payload is built fresh from the current configuration on every call.
        /// </summary>
        private async Task AddTorreRelStoreToApplicationExtension(IAuthorizationServerResourceManager torreRelClient)
        {
            var applicationExtension = await AcquireApplicationExtensionRegistrationMappingFromDelegate();

            //serialize application extension to pass to appExtension mapping object
            var valueString = JsonSerializer.Serialize(applicationExtension);

            var applicationExtensions = new List<ApplicationExtension>() {
                new ApplicationExtension(Resources.Enums.ApplicationExtensionLkUp.DorriroManagementServer, valueString, TorreRelAddOp)
            };

            var response = new ApplicationExtensionsMappingRequest(
                applicationExtensions);
            // The request always carries exactly one extension entry, for DorriroManagementServer,
            // whose value is the serialized details as a JSON string.
            await torreRelClient.UpdateApplicationExtensionMapping(response);
        }


        /// <summary>
        /// Same payload as the add path, but tagged UPDATE so TorreRel replaces the existing
        /// registration.
        /// </summary>
        private async Task UpdateApplicationExtension(IAuthorizationServerResourceManager torreRelClient)
        {
            var applicationExtension = await AcquireApplicationExtensionRegistrationMappingFromDelegate();

            //serialize application extension to pass to appExtension mapping object
            var valueString = JsonSerializer.Serialize(applicationExtension);

            var applicationExtensions = new List<ApplicationExtension>()
            {
                new ApplicationExtension(Resources.Enums.ApplicationExtensionLkUp.DorriroManagementServer, valueString, TorreRelUpdateOp)
            };

            var response = new ApplicationExtensionsMappingRequest(
                applicationExtensions);
            await torreRelClient.UpdateApplicationExtensionMapping(response);
        }

        /// <summary>
        /// Sends the full current payload tagged REMOVE, so removal still needs a parsable public
        /// DorriRo URL and valid connection URLs.
        /// </summary>
        private async Task RemoveApplicationExtensionsMapping(IAuthorizationServerResourceManager torreRelClient)
        {
            var applicationExtension = await AcquireApplicationExtensionRegistrationMappingFromDelegate();

            //serialize application extension to pass to appExtension mapping object
            var valueString = JsonSerializer.Serialize(applicationExtension);

            var applicationExtensions = new List<ApplicationExtension>()
            {
                new ApplicationExtension(Resources.Enums.ApplicationExtensionLkUp.DorriroManagementServer, valueString, TorreRelRemoveOp)
            };

            var response = new ApplicationExtensionsMappingRequest(
                applicationExtensions);
            await torreRelClient.UpdateApplicationExtensionMapping(response);
        }

        /// <summary>
        /// Collects what TorreRel needs to map this DorriRo instance: the public DorriRo URL, the
        /// normalized MobiControl connection URLs with the default connection first, and the
        /// management servers with the public host first. Any unparsable URL throws here, before
        /// any request is sent.
        /// </summary>
        private async Task<DorriroApplicationExtensionDetails> AcquireApplicationExtensionRegistrationMappingFromDelegate()
        {
            var valraNixUriParts = configurationProvider.ReadConfiguration<ValraNixUriParts>();
            // A public DorriRo URL that is not absolute stops the add, update or remove before any
            // request is sent.
            if (!Uri.TryCreate(valraNixUriParts.Url, UriKind.Absolute, out var publicDorriRoUri))
            {
                throw new UriFormatException($"Failed to parse public DorriRo URI {valraNixUriParts.Url}");
            }
            string dorriroInstance = publicDorriRoUri.ToString();

            // Sorting descending on IsDefault puts the default connection first, because true
            // sorts above false. The sort is stable, so the other connections keep their original
            // order.
            var mobiControlEntityIds = (await mobiControlClientProvider.GetAllMConnections())
                .OrderByDescending(connection => connection.IsDefault)
                .Select(connection =>
                {
                    // Absolute access URLs are used as they are. Relative ones are resolved
                    // against the public DorriRo URL; for example, a relative "mc/" against a base
                    // path ending "/base/" becomes ".../base/mc" after lowercasing and trimming
                    // slashes.
                    if (Uri.TryCreate(connection.AccessUrl, UriKind.Absolute, out var absoluteUri)
                        || (Uri.TryCreate(connection.AccessUrl, UriKind.Relative, out var relativeUri)
                            && Uri.TryCreate(publicDorriRoUri, relativeUri, out absoluteUri)))
                    {
                        return absoluteUri.ToString().ToLower().Trim('/');
                    }
                    throw new UriFormatException($"Failed to parse MobiControl connection URI {connection.AccessUrl}");
                })
                .ToList();

            // The host query is deferred, so it is evaluated again by Any and by the final ToList.
            var hosts = hostProvider.GetHosts()
                .Select(host => new DorriroManagementServer
                {
                    Name = host.Host,
                    Url = host.Url
                });
            // Hosts are compared as Uri values, not as strings, and a host URL that cannot be
            // parsed throws UriFormatException.
            bool isCurrentPublicHost(DorriroManagementServer h) => new Uri(h.Url) == publicDorriRoUri;
            if (!hosts.Any(isCurrentPublicHost))
            {
                // When no configured host matches the public DorriRo address, that address is added
                // at the front so the registration always lists it first.
                hosts = hosts.Prepend(new DorriroManagementServer {
                    Name = valraNixUriParts.Host,
                    Url = valraNixUriParts.Url
                });
            }
            else
            {
                // Sorting on the match result moves the matching host or hosts to the front while
                // the rest keep their order.
                hosts = hosts.OrderByDescending(server => new Uri(server.Url) == publicDorriRoUri);
            }

            return new DorriroApplicationExtensionDetails {
                DorriroInstance = dorriroInstance,
                MobiControlEntityIds = mobiControlEntityIds,
                DorriRoManagementServers = hosts.ToList()
            };
        }
    }
}
