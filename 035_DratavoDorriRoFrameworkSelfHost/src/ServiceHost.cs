/*
 * Wraps one web service: its startup object, its endpoint configuration and the handle returned by
 * the web-app starter delegate. StartService builds comma-separated endpoint URLs and a child
 * container, then calls the delegate. The returned IDisposable is the only state, and it decides
 * Status. StopService awaits StopAsync when that handle is a generic host, then disposes it and
 * clears it. PostStartup runs the startup's hook, and its failures are logged but not rethrown.
 */
using log4net;
using log4net.Core;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Dratavo.DorriRo.Framework.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Unity;

namespace Dratavo.DorriRo.Framework.SelfHost
{
    public class ServiceHost : IServiceHost
    {
        private readonly static ILog log = LogManager.GetLogger(typeof(ServiceHost));

        public ServiceHost(string name, StartupBase startup, Framework.Security.Models.ServiceConfigSection serviceConfig, Func<IEnumerable<string>, IUnityContainer, Action<IApplicationBuilder>, Action<IServiceCollection>, IDisposable> startWebApp, bool supportsServiceManagement) //NOSONAR
        {
            Name = name ?? throw new ArgumentNullException(nameof(name));
            Startup = startup ?? throw new ArgumentNullException(nameof(startup));
            ServiceConfig = serviceConfig;
            StartWebApp = startWebApp ?? throw new ArgumentNullException(nameof(startWebApp));
            SupportsServiceManagement = supportsServiceManagement;
        }

        public string Name { get; }

        public ServiceStatus Status
        {
            get
            {
                // A service counts as started exactly while the handle from StartWebApp is held. A
                // skipped or failed start leaves it stopped.
                if (Disposal is not null)
                {
                    return ServiceStatus.Started;
                }

                return ServiceStatus.Stopped;
            }
        }

        public string ServiceUri
        {
            get
            {
                Framework.Security.Models.ServiceConfigSection? config = this.Startup.Config ?? this.ServiceConfig;
                if (config is null)
                {
                    return string.Empty;
                }

                string endPoint = config.EndPoint;
                // Only the first listed endpoint is reported, without trimming. For example,
                // "api,admin" becomes "api".
                if (endPoint.Contains(","))
                {
                    endPoint = endPoint.Split(",")[0];
                }
                return endPoint;
            }
        }

        public bool HasPublicApi { get => this.Startup.HasPublicApi; }

        public bool SupportsServiceManagement { get; }

        private Framework.Security.Models.ServiceConfigSection? ServiceConfig { get; }

        private StartupBase Startup { get; }

        private Func<IEnumerable<string>, IUnityContainer, Action<IApplicationBuilder>, Action<IServiceCollection>, IDisposable> StartWebApp { get; }

        private IDisposable? Disposal { get; set; }

        public void StartService(IUnityContainer hostContainer)
        {
            // The startup's own Config takes precedence over the section found in the "services"
            // configuration.
            Framework.Security.Models.ServiceConfigSection? config = this.Startup.Config ?? this.ServiceConfig;
            if (config is null)
            {
                log.WarnFormat("Can't start service {0} because no configuration was found", Name);
                return;
            }

            // A port of 0 or less skips the start with a warning instead of throwing.
            if (config.Port <= 0)
            {
                log.WarnFormat("Can't start service {0} because of invalid port number", Name);
                return;
            }

            log.InfoFormat("Starting {0} at /{1}", Name, config.EndPoint);
            try
            {
                IUnityContainer childContainer = this.CreateContainer(hostContainer);
                // Each service gets its own child container. That container is handed to the web
                // app only when UseDependencyResolver is set, but Configuration and
                // ConfigureServicesWithUnity always receive it.
                this.Disposal = this.StartWebApp(YieldEndpoints(config), this.Startup.UseDependencyResolver ? childContainer : null, (app) => this.Startup.Configuration(app, childContainer), (services) => this.Startup.ConfigureServicesWithUnity(services, childContainer));
            }
            catch (Exception e)
            {
                log.ErrorFormat("Can't start service [{0}] at /{1} with exception: {2}", Name, config.EndPoint, e.Message);
                log.Error("Service Start Exception", e);
                // The exception is rethrown after logging, which aborts the Host's whole startup
                // sequence.
                throw;
            }
        }

        public async Task StopService()
        {
            if (this.Disposal is not null)
            {
                log.InfoFormat("Stopping service: {0}", Name);

                if (this.Disposal is Microsoft.Extensions.Hosting.IHost host)
                {
                    // A generic host is stopped gracefully before it is disposed. Other handles
                    // are only disposed.
                    await host.StopAsync();
                }

                this.Disposal.Dispose();
                // Clearing the handle makes repeated calls do nothing and makes Status report
                // Stopped.
                this.Disposal = null;
            }
        }

        public void PostStartup()
        {
            try
            {
                // Failures are logged and not rethrown, so one service's failure does not block
                // the post-startup of the others.
                this.Startup.PostStartup();
            }
            catch (Exception exception)
            {
                log.ErrorFormat("PostStartup failed for service [{0}] with exception: {1}", Name, exception.Message);
                log.Error("PostStartup Exception", exception);
            }
        }

        protected virtual IUnityContainer CreateContainer(IUnityContainer hostContainer)
        {
            if (hostContainer is null)
            {
                throw new ArgumentNullException(nameof(hostContainer));
            }

            // Registrations made by the service go into this child container. Resolutions still
            // reach the host container's registrations through the parent.
            return hostContainer.CreateChildContainer();
        }

        private static IEnumerable<string> YieldEndpoints(Framework.Security.Models.ServiceConfigSection config)
        {
            return config.EndPoint.Split(",").Select(e => e.Trim()).Select(e => string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}://+:{1}/{2}", config.Scheme, config.Port, e));
        }
    }
}
