namespace Dratavo.DorriRo.Service.SystemManagement.RestApi.Providers
{
    using System;
    using System.Configuration;
    using System.Linq;
    using Framework.Core.Cryptography;
    using Framework.RestApi.Providers;
    using SystemManagement.Database.Interface;

    /// <summary>
    /// Performs the encryption key health check using the client secret of a stored API client.
    /// </summary>
    public class SystemEncryptionKeyHealthCheck : EncryptionKeyHealthCheck
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SystemEncryptionKeyHealthCheck"/> class.
        /// </summary>
        /// <param name="namedConnectionString">The named connection string</param>
        /// <param name="encryptionKeyName">Name of the encryption key.</param>
        /// <param name="encryptionManager">The encryption manager</param>
        /// <param name="apiClientDataProviderFactory">The api client data provider factory</param>
        /// <exception cref="System.ArgumentNullException">In the event one of the required parameters is null.</exception>
        public SystemEncryptionKeyHealthCheck(ConnectionStringSettings namedConnectionString, EncryptionKeyName encryptionKeyName, IEncryptionManager encryptionManager, Func<string, IApiClientDataProvider> apiClientDataProviderFactory)
            : base(namedConnectionString, encryptionKeyName, encryptionManager)
        {
            // A null factory falls back to a database-backed provider built from the connection
            // string, so callers may pass null to get the default.
            ApiClientDataProviderFactory = apiClientDataProviderFactory ?? ((connectionString) => new ApiClientDataProvider(connectionString));
        }

        private Func<string, IApiClientDataProvider> ApiClientDataProviderFactory { get; }

        /// <inheritdoc />
        protected override string GetEncryptedValue()
        {
            var apiClientProvider = ApiClientDataProviderFactory(ConnectionString);
            // Only a client with a non-empty secret is usable as an encrypted sample; the client
            // named "WebClient" is always passed over.
            var apiClient = apiClientProvider.GetAll()
                .Where(x => !string.IsNullOrEmpty(x.ClientSecret) && x.Name != "WebClient")
                .FirstOrDefault();

            // When no client matches, FirstOrDefault yields null and this dereference throws a
            // NullReferenceException instead of returning a value.
            return apiClient.ClientSecret;
        }
    }
}
