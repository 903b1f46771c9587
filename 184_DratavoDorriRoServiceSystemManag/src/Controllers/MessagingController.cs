/*
 * Reads and writes two configuration sections, MessagingConfig and RestMessageTransportConfig,
 * through the injected configuration provider at "messaging/config" and "messaging/config/rest".
 * The GET actions return the section the provider reads. The PUT actions reject a null body with
 * ArgumentNullException and return whatever UpdateConfiguration gives back. The whole controller
 * requires authentication, the system-admin check and a Development license status, and the
 * updates also carry a plain LicenseAuthorize.
 */
using System.Diagnostics.CodeAnalysis;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Dratavo.DorriRo.Framework.Configuration.Providers;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Framework.Messaging.Configuration;
using Dratavo.DorriRo.Framework.RestApi.Controllers;
using Dratavo.DorriRo.Framework.RestApi.Security;
using Dratavo.DorriRo.Framework.Security;
using LogExtensions = Dratavo.DorriRo.Framework.Core.LogExtensions;

namespace Dratavo.DorriRo.Service.SystemManagement.RestApi.Controllers
{
   [Route("messaging")]
   [Authorize]
   [IsSystemAdmin]
   [LicenseAuthorize(LicenseStatus.Development)]
   public class MessagingController : BasicController
   {
      // ReSharper disable once ArrangeModifiersOrder
      private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(MessagingController));
      private IConfigurationProvider ConfigurationProvider { get; }

      [ExcludeFromCodeCoverage] //no value testing the default constructor
      public MessagingController(IConfigurationProvider configurationProvider)
      {
         ConfigurationProvider = configurationProvider;
      }
      
      [HttpGet]
      [Route("config")]
      public Task<MessagingConfig> GetMessagingConfig()
      {
         LogExtensions.TraceBegin(Log);
         // The type argument picks which configuration section is read.
         var result = ConfigurationProvider.ReadConfiguration<MessagingConfig>();
         LogExtensions.TraceEnd(Log);
         return Task.FromResult(result);
      }

      [HttpPut]
      [Route("config")]
      [LicenseAuthorize]
      public Task<MessagingConfig> UpdateMessagingConfig(MessagingConfig messagingConfig)
      {
         LogExtensions.TraceBegin(Log);
         // This check runs after TraceBegin, so a missing body logs a begin with no matching end.
         if (messagingConfig == null)
         {
            throw new ArgumentNullException(nameof(messagingConfig));
         }
         
         // The response is the provider's return value, not the incoming object echoed back.
         var result = ConfigurationProvider.UpdateConfiguration(messagingConfig);
         
         LogExtensions.TraceEnd(Log);
         return Task.FromResult(result);
      }
      
      [HttpGet]
      [Route("config/rest")]
      public Task<RestMessageTransportConfig> GetRestTransportConfig()
      {
         LogExtensions.TraceBegin(Log);
         var result = ConfigurationProvider.ReadConfiguration<RestMessageTransportConfig>();
         LogExtensions.TraceEnd(Log);
         return Task.FromResult(result);
      }

      [HttpPut]
      [Route("config/rest")]
      [LicenseAuthorize]
      public Task<RestMessageTransportConfig> UpdateRestTransportConfig(RestMessageTransportConfig restMessageTransportConfig)
      {
         LogExtensions.TraceBegin(Log);
         if (restMessageTransportConfig == null)
         {
            throw new ArgumentNullException(nameof(restMessageTransportConfig));
         }
         
         // The same pattern as UpdateMessagingConfig, applied to the REST transport section.
         var result = ConfigurationProvider.UpdateConfiguration(restMessageTransportConfig);
         
         LogExtensions.TraceEnd(Log);
         return Task.FromResult(result);
      }
   }
}
