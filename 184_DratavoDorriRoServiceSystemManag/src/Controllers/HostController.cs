/*
 * Exposes host records to system admins at "hosts". Listing reads through the read-only provider,
 * and changing the override flag goes through the writable provider. The constructor throws
 * ArgumentNullException for a null provider, so a missing registration fails when the controller
 * is built rather than on the first request.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Dratavo.DorriRo.Framework.RestApi.Controllers;
using Dratavo.DorriRo.Framework.RestApi.Security;
using Dratavo.DorriRo.Service.SystemManagement.RestApi.Providers;
using LogExtensions = Dratavo.DorriRo.Framework.Core.LogExtensions;
using Dratavo.DorriRo.Framework.Client.Models;
using Dratavo.DorriRo.Framework.Client.Providers;

namespace Dratavo.DorriRo.Service.SystemManagement.RestApi.Controllers
{
   [Authorize]
   [IsSystemAdmin]
   [Route("hosts")]
   public class HostController : BasicController, Framework.Client.Services.IHostService
   {
      // ReSharper disable once ArrangeModifiersOrder
      private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(HostController));

      public HostController(IReadOnlyHostProvider readOnlyHostProvider,
         IHostProvider hostProvider)
      {
         ReadOnlyHostProvider = readOnlyHostProvider ?? throw new ArgumentNullException(nameof(readOnlyHostProvider));
         HostProvider = hostProvider ?? throw new ArgumentNullException(nameof(hostProvider));
      }

      private IReadOnlyHostProvider ReadOnlyHostProvider { get; }
      private IHostProvider HostProvider { get; }

      [HttpGet]
      [Route("")]
      public Task<IEnumerable<HostModel>> GetHosts()
      {
         // The provider call is synchronous, and Task.FromResult wraps its result to fit the async
         // IHostService signature.
         return Task.FromResult(ReadOnlyHostProvider.GetHosts());
      }

      [HttpPut]
      [Route("{id}/override")]
      public async Task<HostModel> UpdateOverrideValraNixUrl(Guid id, bool overrideValraNixUrl){
         LogExtensions.TraceBegin(Log);
         // Returns the host model that the provider produces after it applies the flag to the host
         // with this id.
         var result = await HostProvider.UpdateOverrideValraNixUrl(id,overrideValraNixUrl);
         LogExtensions.TraceEnd(Log);
         return result;
      }
   }
}
