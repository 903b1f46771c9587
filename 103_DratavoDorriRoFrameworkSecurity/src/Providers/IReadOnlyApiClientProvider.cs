using System.Collections.Generic;
using System.Threading.Tasks;
using Dratavo.DorriRo.Framework.Security.Models;

namespace Dratavo.DorriRo.Framework.Security.Providers
{
    /// <summary>
    /// Reads the API clients registered with the product's OAuth provider.
    /// </summary>
    public interface IReadOnlyApiClientProvider
    {
        Task<IEnumerable<ApiClientModel>> GetAllAsync();

        /// <summary>
        /// With includeLocal, the local client from configuration is added unless a stored client
        /// has its id.
        /// </summary>
        Task<IEnumerable<ApiClientModel>> GetAllAsync(bool includeLocal);

        Task<ApiClientModel> GetByClientIdAsync(string clientId);

        ApiClientModel GetDefaultApiClient();

        Task<ApiClientModel> GetDefaultApiClientAsync();
    }
}
