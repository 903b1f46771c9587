/*
 * Extends the read-only API client provider with an asynchronous add, which also takes the calling
 * identity, and an asynchronous delete by client id. ApiClientController uses both.
 */
using System.Security.Principal;
using Dratavo.DorriRo.Framework.Security.Models;
using Dratavo.DorriRo.Framework.Security.Providers;

namespace Dratavo.DorriRo.Service.SystemManagement.RestApi.Providers
{
   public interface IApiClientProvider : IReadOnlyApiClientProvider
   {
      Task<ApiClientModel> AddAsync(ApiClientModel newApiClientModel, IIdentity identity);

      Task DeleteAsync(string clientId);
   }
}
