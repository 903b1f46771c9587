using System;
using System.Linq;
using System.Security.Principal;
using System.Threading.Tasks;
using log4net;
using Dratavo.DorriRo.Framework.Caching.CacheStorage;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Framework.Core.Cryptography;
using Dratavo.DorriRo.Framework.Messaging;
using Dratavo.DorriRo.Framework.Security.Extensions;
using Dratavo.DorriRo.Framework.Security.Helpers;
using Dratavo.DorriRo.Framework.Security.Models;
using Dratavo.DorriRo.Service.SystemManagement.Database.Interface;
using Dratavo.DorriRo.Service.SystemManagement.RestApi.Models;

namespace Dratavo.DorriRo.Service.SystemManagement.RestApi.Providers
{
    /// <summary>
    /// Registers and revokes API clients. A new client gets a new id and secret, whatever the request
    /// holds. Each change is published as "ApiClient.Created" or "ApiClient.Deleted" to the services
    /// of every host, whose system service then clears the cached clients.
    /// </summary>
    public class DefaultApiClientProvider : DefaultReadOnlyApiClientProvider, IApiClientProvider
    {
        private static readonly ILog s_logger = LogManager.GetLogger(typeof(DefaultApiClientProvider));

        private const int ClientSecretLength = 32;

        public DefaultApiClientProvider(IEncryptionKey encryptionKey, IApiClientDataProvider dataProvider,
            OAuthConfigSection oAuthConfig, IMessenger messenger, ICacheStorage cache)
            : base(encryptionKey, dataProvider, oAuthConfig, cache)
        {
            Messenger = messenger ?? throw new ArgumentNullException(nameof(messenger));
        }

        private IMessenger Messenger { get; }

        public async Task<ApiClientModel> AddAsync(ApiClientModel newApiClientModel, IIdentity identity)
        {
            if (newApiClientModel == null)
            {
                throw new ArgumentNullException(nameof(newApiClientModel));
            }

            s_logger.TraceBegin();
            var apiClient = new ApiClientModel(
                newApiClientModel.Name,
                Guid.NewGuid().ToString(),
                PasswordGenerator.Generate(ClientSecretLength, PasswordGenerator.Symbols.Alphanumeric),
                newApiClientModel.RedirectUri,
                false,
                newApiClientModel.RequireClientSecret,
                newApiClientModel.AllowedGrantTypes);

            var data = apiClient.ToData(EncryptionKey);
            data.CreationUserId = identity?.IsAuthenticated == true ? identity.GetUserInfoPublicId(false) : null;
            await DataProvider.InsertAsync(data);

            await Messenger.PublishAsync("ApiClient.Created", (object)apiClient.ClientId);
            s_logger.TraceEnd();
            return apiClient;
        }

        public async Task DeleteAsync(string clientId)
        {
            if (string.IsNullOrEmpty(clientId))
            {
                throw new ArgumentNullException(nameof(clientId));
            }

            s_logger.TraceBegin();
            var clients = await DataProvider.GetByClientIdAsync(clientId);
            var client = clients?.SingleOrDefault() ?? throw new NotFoundException();

            await DataProvider.DeleteAsync(client.Id);

            await Messenger.PublishAsync("ApiClient.Deleted", (object)clientId);
            s_logger.TraceEnd();
        }
    }
}
