/*
 * Lets system admins list the hosted services, start or stop one by id, and query named
 * Windows-service health checks. Services come from the Services dictionary of the injected host.
 * Lookups by id go through GetServiceInternal, which turns an unknown id into NotFoundException.
 * Start and stop refuse services that don't support service management. When a service is already
 * in the target state, they only log at debug level. The service list alone allows anonymous
 * callers.
 */
using System.Globalization;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Dratavo.DorriRo.Framework.Client.Models;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Framework.RestApi.Controllers;
using Dratavo.DorriRo.Framework.RestApi.Providers;
using Dratavo.DorriRo.Framework.RestApi.Security;
using Dratavo.DorriRo.Framework.SelfHost;
using Dratavo.DorriRo.Service.SystemManagement.RestApi.Models;
using Dratavo.DorriRo.Service.SystemManagement.RestApi.Properties;
using IHost = Dratavo.DorriRo.Framework.SelfHost.IHost;
using Resources = Dratavo.DorriRo.Service.SystemManagement.RestApi.Properties.Resources;

namespace Dratavo.DorriRo.Service.SystemManagement.RestApi.Controllers
{
   [Route("services")]
   [Authorize]
   [IsSystemAdmin]
   public class ServiceManagerController : BasicController, Framework.Client.Services.IServiceManagerService
   {
      // ReSharper disable once ArrangeModifiersOrder
      private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(ServiceManagerController));

      public ServiceManagerController(IHost host, IEnumerable<IWindowsServiceHealthCheck> windowsServiceHealthChecks)
      {
         Host = host;
         WindowsServiceHealthChecks = windowsServiceHealthChecks;
      }

      private IHost Host { get; set; }
      private IEnumerable<IWindowsServiceHealthCheck> WindowsServiceHealthChecks { get; }

      [HttpGet]
      [AllowAnonymous]
      [Route("")]
      public Task<IEnumerable<ServiceModel>> GetServices()
      {
         LogExtensions.TraceBegin(Log);
         // The Select is lazy, so ToModel runs for each service when the caller enumerates the
         // result.
         var result = Host.Services.Values.Select(service => service.ToModel());
         LogExtensions.TraceEnd(Log);
         return Task.FromResult(result);
      }

      [HttpGet]
      [Route("{id}")]
      public Task<ServiceModel> GetService(string id)
      {
         LogExtensions.TraceBegin(Log);
         var result = GetServiceInternal(id).ToModel();
         LogExtensions.TraceEnd(Log);
         return Task.FromResult(result);
      }

      [HttpPost]
      [Route("{id}/start")]
      public Task StartService(string id)
      {                   
         LogExtensions.TraceBegin(Log);
         var service = GetServiceInternal(id);
         // Support is checked before status, so an unmanageable service raises
         // InvalidInputException even if it is already running.
         if (!service.SupportsServiceManagement)
         {
            throw new InvalidInputException(string.Format(CultureInfo.CurrentCulture, 
                                        Resources.Error_ServiceManagementNotSupported, id));

         }

         // Any status other than Started leads to a start attempt.
         if (service.Status != ServiceStatus.Started)
         {
            // StartService receives the host's container. PostStartup follows only once
            // StartService returns, and only on this path.
            service.StartService(Host.Container);
            service.PostStartup();
         }
         else
         {
            Log.DebugFormat("Service {0} is already started", id);
         }
         
         LogExtensions.TraceEnd(Log);
         // Returns an already completed task, since all the work above is synchronous.
         return Task.FromResult(0);
      }

      [HttpPost]
      [Route("{id}/stop")]
      public Task StopService(string id)
      {                   
         LogExtensions.TraceBegin(Log);
         var service = GetServiceInternal(id);
         if (!service.SupportsServiceManagement)
         {
            throw new InvalidInputException(string.Format(CultureInfo.CurrentCulture, 
               Resources.Error_ServiceManagementNotSupported, id));

         }
         // Any status other than Stopped calls StopService. Unlike start, no post-step follows.
         if (service.Status != ServiceStatus.Stopped)
         {
            service.StopService();
         }
         else
         {
            Log.DebugFormat("Service {0} is already stopped", id);
         }
         
         LogExtensions.TraceEnd(Log);
         return Task.FromResult(0);
      }

      [HttpGet]
      [Route("{name}/status")]
      public Task<HealthCheckResult> GetWindowsServiceStatus(string name)
      {
         LogExtensions.TraceBegin(Log);

         Task<HealthCheckResult> result;
         // Names are compared with ==, so the match is exact and case-sensitive. The first
         // matching check is used.
         var healthCheck = WindowsServiceHealthChecks.FirstOrDefault(provider => provider.Name == name);
         if (healthCheck != null)
         {
            // The check's task is returned without being awaited, so TraceEnd may log before the
            // test finishes.
            result = healthCheck.Test(null);
         }
         else
         {
            // An unknown name yields a Warning result of type "windowsService" instead of an
            // exception.
            result = Task.FromResult(new HealthCheckResult()
            {
               Type = "windowsService",
               Name = name,
               Status = HealthStatus.Warning,
               Message = string.Format(CultureInfo.CurrentCulture, Resources.HealthStatus_ServiceManager_Error_Not_Found, name)   
            });
         }
         LogExtensions.TraceEnd(Log);
         return result;
      }

      private IServiceHost GetServiceInternal(string id)
      {
         // When the id is missing, TryGetValue leaves result null, and the check below turns that
         // into NotFoundException.
         Host.Services.TryGetValue(id, out var result);
         if (result == null)
         {
            throw new NotFoundException();
         }

         return result;
      }

   }


}
