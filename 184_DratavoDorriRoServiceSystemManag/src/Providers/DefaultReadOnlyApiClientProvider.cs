/*
 * Supplies OAuth API client records by reading them from the data provider and decrypting each
 * secret through the encryption key. Results are cached in one ICacheStorage under the keys "All"
 * and "Default", or under the client id. A local client built from the OAuth configuration section
 * stands in where the database has none. It can be appended to the full list, and it replaces a
 * default client whose secret cannot be decrypted. In the list and default lookups, a
 * SecurityException from decryption is logged rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Threading.Tasks;
using log4net;
using Dratavo.DorriRo.Framework.Caching.CacheStorage;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Framework.Core.Cryptography;
using Dratavo.DorriRo.Framework.Security;
using Dratavo.DorriRo.Framework.Security.Models;
using Dratavo.DorriRo.Framework.Security.Providers;
using Dratavo.DorriRo.Service.SystemManagement.Database.Interface;
using Dratavo.DorriRo.Service.SystemManagement.RestApi.Models;

namespace Dratavo.DorriRo.Service.SystemManagement.RestApi.Providers
{
    public class DefaultReadOnlyApiClientProvider : IReadOnlyApiClientProvider
    {
        private static readonly ILog s_logger = LogManager.GetLogger(typeof(DefaultReadOnlyApiClientProvider));

        public DefaultReadOnlyApiClientProvider(IEncryptionKey encryptionKey, IApiClientDataProvider dataProvider,
            OAuthConfigSection oAuthConfig, ICacheStorage cache)
        {
            EncryptionKey = encryptionKey;
            DataProvider = dataProvider;
            OAuthConfig = oAuthConfig ?? throw new ArgumentNullException(nameof(oAuthConfig));
            Cache = cache ?? throw new ArgumentNullException(nameof(cache));
        }

        protected IApiClientDataProvider DataProvider { get; set; }

        protected IEncryptionKey EncryptionKey { get; set; }

        protected ICacheStorage Cache { get; }

        private OAuthConfigSection OAuthConfig { get; }

        public Task<IEnumerable<ApiClientModel>> GetAllAsync()
        {
            return GetAllAsync(includeLocal: false);
        }

        /// <summary>
        /// Builds a fresh list from the cached clients, so adding the local client never changes
        /// the cached list itself.
        /// </summary>
        public async Task<IEnumerable<ApiClientModel>> GetAllAsync(bool includeLocal)
        {
            var result = new List<ApiClientModel>();
            // The factory runs only when "All" is not cached; a null result from the data provider
            // yields an empty list.
            var clients = await Cache.GetOrCreateAsync("All", async (key) =>
             {
                 var clients = new List<ApiClientModel>();
                 var data = await DataProvider.GetAllAsync();

                 if (data != null)
                 {
                     foreach (var apiClient in data)
                     {
                         // A record whose secret cannot be decrypted is skipped with a warning, so
                         // one bad row does not fail the whole list; other exception types still
                         // propagate.
                         try
                         {
                             var client = apiClient.ToModel(EncryptionKey);
                             clients.Add(client);
                         }
                         catch (SecurityException ex)
                         {
                             s_logger.WarnFormat("Failed to decrypt client secret for client id {0}. {1}", apiClient.ClientId ?? "[null]", ex);
                         }
                     }
                 }

                 return clients;
             });

            result.AddRange(clients);
            if (includeLocal)
            {
                var localApiClient = GetLocalApiClient();

                // The local client is added only when no loaded client shares its ClientId, so a
                // database row with that id takes precedence.
                if (result.All(client => client.ClientId != localApiClient.ClientId))
                {
                    result.Add(localApiClient);
                    s_logger.DebugFormat("Adding local client id {0}", localApiClient.ClientId);
                }
                else
                {
                    s_logger.DebugFormat("Local client id {0} returned from database.", localApiClient.ClientId);
                }
            }

            return result;
        }

        public async Task<ApiClientModel> GetByClientIdAsync(string clientId)
        {
            // Empty strings are rejected too, with the same ArgumentNullException as null.
            if (string.IsNullOrEmpty(clientId))
            {
                throw new ArgumentNullException(nameof(clientId));
            }

            return await Cache.GetOrCreateAsync(clientId, async (key) =>
             {
                 var clients = await DataProvider.GetByClientIdAsync(clientId);
                 // No matching record gives null, and Single throws if the data provider returns
                 // more than one record for the id. A SecurityException from decryption is not
                 // caught here.
                 return clients?.Any() ?? false ? clients.Single().ToModel(EncryptionKey) : null;
             });
        }

        public ApiClientModel GetDefaultApiClient()
        {
            // Blocking wrapper: GetAwaiter().GetResult() waits for the async lookup and rethrows
            // its exception directly rather than wrapped in an AggregateException.
            return GetDefaultApiClientAsync().GetAwaiter().GetResult();
        }

        public async Task<ApiClientModel> GetDefaultApiClientAsync()
        {
            return await Cache.GetOrCreateAsync("Default", async (key) =>
             {
                 var result = await DataProvider.GetByIsDefaultAsync(true);

                 // NotFoundException is thrown from inside the cache factory when no row is marked
                 // default.
                 if (!result.Any())
                 {
                     throw new NotFoundException();
                 }

                 ApiClientModel client = null;
                 // if a default client exists then use it
                 // if a default client exists but is not decryptable then use the local client and log a warning
                 try
                 {
                     // Single throws if more than one row is marked default.
                     client = result.Single().ToModel(EncryptionKey);
                 }
                 catch (SecurityException e)
                 {
                     s_logger.Warn("Failed to decrypt client secret for default API client. Local API client will be used as default.", e);
                     client = GetLocalApiClient();
                 }
                 return client;
             });
        }

        public ApiClientModel GetLocalApiClient()
        {
            // Built fresh on every call from the ValraNixClient config entry and never cached; the
            // Issuer value is used as RedirectUri.
            var localClient = OAuthConfig.ValraNixClient;

            return new ApiClientModel
            {
                ClientId = localClient.ClientId,
                ClientSecret = localClient.Base64Secret,
                RedirectUri = localClient.Issuer
            };
        }
    }
}
