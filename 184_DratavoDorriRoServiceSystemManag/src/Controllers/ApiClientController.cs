/*
 * Serves system admins at "apiClients" with four actions: list the API clients, fetch the default
 * client, register a client and revoke one. Storage is left to the injected IApiClientProvider.
 * Registration also builds token and API base URLs from the incoming request, so the caller gets
 * back everything it needs to connect. Each action wraps its work in TraceBegin and TraceEnd
 * logging.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Dratavo.DorriRo.Framework.RestApi.Controllers;
using Dratavo.DorriRo.Framework.RestApi.Security;
using Dratavo.DorriRo.Framework.Security;
using Dratavo.DorriRo.Framework.Security.Models;
using Dratavo.DorriRo.Service.SystemManagement.RestApi.Providers;
using LogExtensions = Dratavo.DorriRo.Framework.Core.LogExtensions;
using ObjectExtensions = Dratavo.DorriRo.Framework.Core.ObjectExtensions;

namespace Dratavo.DorriRo.Service.SystemManagement.RestApi.Controllers
{
   [Route("apiClients")]
   [Authorize]
   [LicenseAuthorize(LicenseStatus.Development)]
   public class ApiClientController : BasicController, Framework.Client.Services.IApiClientService
   {
      public ApiClientController(IApiClientProvider apiClientProvider, OAuthConfigSection authConfig)
      {
         ApiClientProvider = apiClientProvider;
         AuthConfig = authConfig;
      }

      private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(ApiClientController));
      private IApiClientProvider ApiClientProvider { get; }

      private OAuthConfigSection AuthConfig { get; }

      [HttpGet]
      [Route("")]
      [IsSystemAdmin]
      public async Task<IEnumerable<ApiClientModel>> GetApiClientsAsync()
      {
         LogExtensions.TraceBegin(Log);
         // The default client is left out of this list because GetDefaultApiClientAsync returns it
         // on its own.
         var result = (await ApiClientProvider.GetAllAsync()).Where(c => !c.IsDefault);
         LogExtensions.TraceEnd(Log);
         return result;
      }

      [HttpGet]
      [Route("default")]
      [IsSystemAdmin]
      public async Task<ApiClientModel> GetDefaultApiClientAsync()
      {
         LogExtensions.TraceBegin(Log);
         var result = await ApiClientProvider.GetDefaultApiClientAsync();
         LogExtensions.TraceEnd(Log);

         return result;
      }
      
      [HttpPost]
      [Route("")]
      [LicenseAuthorize]
      [IsSystemAdmin]
      public async Task<ApiClientUpdateableModel> RegisterApiClientAsync([FromBody] ApiClientModel newApiClient)
      {
         LogExtensions.TraceBegin(Log);
         // The provider's result is copied into an ApiClientUpdateableModel so that the URL
         // properties below can be set on the response.
         var apiClient = ObjectExtensions.ShallowCopy<ApiClientUpdateableModel, ApiClientModel>(await ApiClientProvider.AddAsync(newApiClient, User.Identity));

         var rootUrl = Request.RequestUri?.GetLeftPart(System.UriPartial.Authority) + "/sotixsight";
         apiClient.TokenUrl = rootUrl + "/account/connect/token";
         apiClient.ApiBaseUrl = rootUrl;

         LogExtensions.TraceEnd(Log);
         return apiClient;
      }

      [HttpDelete]
      [Route("{clientId}")]
      [IsSystemAdmin]
      [LicenseAuthorize]
      public async Task RevokeApiClientAsync(string clientId)
      {
         LogExtensions.TraceBegin(Log);
         // The client is removed by its client id string, taken from the route.
         await ApiClientProvider.DeleteAsync(clientId);
         LogExtensions.TraceEnd(Log);
      }
   }
}
