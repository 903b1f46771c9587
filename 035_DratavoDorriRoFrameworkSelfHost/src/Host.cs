/*
 * Hosts a set of web services in one process around a single Unity container. Each service becomes
 * a ServiceHost keyed by its config section name, with an optional system service held apart so it
 * can start first and stop last. StartServices builds the container, loads the encryption manager
 * from the system database, runs the caller's registrations, and starts the services. It then
 * registers the comm server and service channels, runs each service's post-startup, and finally
 * starts the comm server and clients. Dispose reverses this: it stops the comm links first, then
 * the ordinary services in parallel, then the system service.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using log4net;
using Microsoft.AspNetCore.Builder;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.DependencyInjection;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Framework.Core.Configuration;
using Dratavo.DorriRo.Framework.Core.Cryptography;
using Dratavo.DorriRo.Framework.CommConnections.Common;
using Dratavo.DorriRo.Framework.CommConnections.Common.Tracer;
using Dratavo.DorriRo.Framework.CommConnections.XdsToXds;
using Dratavo.DorriRo.Framework.CommConnections.LandanixClient;
using Dratavo.Comm.Protocol;
using Dratavo.MobiControl.DataTypes;
using Dratavo.DorriRo.Framework.Security.Models;
using Dratavo.DorriRo.Framework.SelfHost.Configuration;
using Dratavo.DorriRo.Framework.SelfHost.Unity;
using Dratavo.DorriRo.LiveSupport.InterServerMessaging;
using Dratavo.DorriRo.VideoAgent.Contracts.Comm;
using Unity;
using Unity.Extension;
using Landanix.Shared;

namespace Dratavo.DorriRo.Framework.SelfHost
{
    public class Host : IDisposable, IHost
    {
        /// <summary>
        /// Shared by every Host in the process and completed by whichever StartServices call
        /// finishes first, since TrySetResult and TrySetException ignore later attempts.
        /// RunContinuationsAsynchronously keeps awaiting code from running inline on the startup
        /// thread.
        /// </summary>
        public static readonly TaskCompletionSource FinishedStartServices = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        private readonly static ILog log = LogManager.GetLogger(typeof(Host));

        /// <summary>
        /// Also used as the wait limit for stopping services in Dispose: 60 * 1000 ms, so 60
        /// seconds.
        /// </summary>
        private const int TIMEOUT_COMM_SERVER = 60 * 1000;

        private bool isDisposed;

        /// <summary>
        /// Keys the map by ConfigSectionName, so two services with the same section name make
        /// ToDictionary throw ArgumentException. A service whose section is missing from "services"
        /// gets a null config and is skipped with a warning when started.
        /// </summary>
        public Host(IConfigurationManager configurationManager, IEnumerable<StartupBase> servicesList, Func<IEnumerable<string>, IUnityContainer, Action<IApplicationBuilder>, Action<IServiceCollection>, IDisposable> startWebApp)
        {
            ArgumentNullException.ThrowIfNull(configurationManager, nameof(configurationManager));
            ArgumentNullException.ThrowIfNull(servicesList, nameof(servicesList));
            ArgumentNullException.ThrowIfNull(startWebApp, nameof(startWebApp));

            ServiceConfigCollection serviceConfigs = configurationManager.GetSection<ServiceConfigCollection>("services");

            Dictionary<string, IServiceHost> serviceHostMap = servicesList.ToDictionary(service => service.ConfigSectionName, service => (IServiceHost)new ServiceHost(service.ConfigSectionName, service, GetServiceConfig(serviceConfigs, service), startWebApp, true));

            Services = new ReadOnlyDictionary<string, IServiceHost>(serviceHostMap);
        }

        public Host(IConfigurationManager configurationManager, StartupBase systemService, IEnumerable<StartupBase> servicesList, Func<IEnumerable<string>, IUnityContainer, Action<IApplicationBuilder>, Action<IServiceCollection>, IDisposable> startWebApp)
        {
            ArgumentNullException.ThrowIfNull(configurationManager, nameof(configurationManager));
            ArgumentNullException.ThrowIfNull(systemService, nameof(systemService));
            ArgumentNullException.ThrowIfNull(servicesList, nameof(servicesList));
            ArgumentNullException.ThrowIfNull(startWebApp, nameof(startWebApp));

            ServiceConfigCollection serviceConfigs = configurationManager.GetSection<ServiceConfigCollection>("services");

            Dictionary<string, IServiceHost> serviceHostMap = servicesList.ToDictionary(service => service.ConfigSectionName, service => (IServiceHost)new ServiceHost(service.ConfigSectionName, service, GetServiceConfig(serviceConfigs, service), startWebApp, true));

            // The system service gets a reference to this Host. Services.Add throws if its name
            // equals one already in servicesList.
            SystemService = new SystemServiceHost(systemService.ConfigSectionName, systemService, GetServiceConfig(serviceConfigs, systemService), startWebApp, this);

            serviceHostMap.Add(SystemService.Name, SystemService);

            Services = new ReadOnlyDictionary<string, IServiceHost>(serviceHostMap);
        }

        ~Host()
        {
            // Only marks the instance disposed; services and comm links are stopped only through
            // Dispose().
            Dispose(false);
        }

        public IUnityContainer Container { get; private set; }

        public ReadOnlyDictionary<string, IServiceHost> Services { get; private set; }

        private IServiceHost SystemService { get; }

        /// <summary>
        /// Builds its own container apart from any Host's Container. Registrations go into the
        /// root, and the service is configured on a child container. app may be null, and it is
        /// passed through unchanged.
        /// </summary>
        public static void StartService(StartupBase service, Action<IUnityContainer> registerTypes, IApplicationBuilder? app)
        {
            log.TraceBegin();

            ArgumentNullException.ThrowIfNull(service, nameof(service));
            ArgumentNullException.ThrowIfNull(registerTypes, nameof(registerTypes));

            IUnityContainer unityContainer = new UnityContainer();

            if (FeatureToggles.IsEnabled("UnityInstantiationDiagnostics"))
            {
                unityContainer.AddNewExtension<global::Unity.Diagnostic>();
            }

            // It is expected that StartupBase.RegisterTypes() implementations will call Container.RegisterType/Instance methods to initialize its container.
            registerTypes(unityContainer);

            log.InfoFormat("Starting {0}", service.ConfigSectionName);
            service.Configuration(app, unityContainer.CreateChildContainer());

            log.TraceEnd();
        }

        [ExcludeFromCodeCoverage]
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public void StartServices(Action<IUnityContainer> registerTypes)
        {
            try
            {
                StartServicesInternal(registerTypes);
                // Reached even when StartServicesInternal returns early on a null delegate, so
                // waiters see success in that case too. On failure the task is faulted and the
                // exception is still rethrown to the caller.
                FinishedStartServices.TrySetResult();
            }
            catch (Exception exception)
            {
                FinishedStartServices.TrySetException(exception);
                throw;
            }
        }

        private void StartServicesInternal(Action<IUnityContainer> registerTypes)
        {
            log.TraceBegin();

            if (registerTypes is null)
            {
                log.ErrorFormat("Null UnityContainer {0}", nameof(registerTypes));
                return;
            }

            // The container is created here rather than in the constructor, so Container stays
            // null until startup reaches the assignment below.
            var unityContainer = new UnityContainer();

            if (FeatureToggles.IsEnabled("UnityInstantiationDiagnostics"))
            {
                unityContainer.AddNewExtension<global::Unity.Diagnostic>();
                unityContainer.AddNewExtension<DiagnosticBuilderExtension>();
            }

            // get our stuff up and going
            SetEncryptionKeys(unityContainer);

            // Assigned before the remaining steps so that Dispose can still stop any comm links
            // that were registered if a later step throws.
            Container = unityContainer;

            // It is expected that StartupBase.RegisterTypes() implementations will call Container.RegisterType/Instance methods to initialize its container.
            registerTypes.Invoke(unityContainer);

            // The system service starts only when both toggles are on. When they are off it is
            // never started, because the loops below always exclude it by name.
            bool isEnabled = FeatureToggles.IsEnabled("EnableAspNetCore") && FeatureToggles.IsEnabled("EnableAspNetCore_SystemService");
            if (isEnabled)
            {
                this.SystemService?.StartService(unityContainer);
                this.SystemService?.PostStartup();
            }

            string systemServiceName = this.SystemService?.Name ?? string.Empty;
            // Services start in dictionary order, each on its own child of the shared container.
            // An exception from one service stops the rest from starting.
            foreach (var serviceHost in this.Services)
            {
                if (serviceHost.Key != systemServiceName)
                {
                    serviceHost.Value.StartService(unityContainer);
                }
            }

            // Needs the handlers that registerTypes registered (IInterMellerexMessageHandler,
            // IXdsServerCommands, IXvaClientChannel). It runs before PostStartup, so post-startup
            // code can already resolve ICommServer and the tracer settings manager.
            StartCommConnections(unityContainer);

            foreach (var serviceHost in this.Services)
            {
                if (serviceHost.Key != systemServiceName)
                {
                    serviceHost.Value.PostStartup();
                }
            }

            // Starts the comm server and clients last, after every service has started and run its
            // post-startup.
            StartCommServer(unityContainer);

            log.TraceEnd();
        }

        /// <summary>
        /// Implements IDisposable.
        /// </summary>
        /// <param name="disposing">true if invoked by user; otherwise false.</param>
        protected virtual void Dispose(bool disposing)
        {
            log.TraceBegin();

            if (isDisposed)
            {
                return;
            }

            if (disposing)
            {
                // Comm links are stopped first. The call does nothing if startup never assigned
                // Container.
                this.StopCommConnections(this.Container);

                if (this.Services is not null)
                {
                    string systemServiceName = this.SystemService?.Name ?? string.Empty;
                    var stopServices = new List<Task>();
                    foreach (var serviceHost in this.Services)
                    {
                        if (serviceHost.Key != systemServiceName)
                        {
                            stopServices.Add(serviceHost.Value.StopService());
                        }
                    }

                    // Non-system services stop concurrently. WaitAll returns false instead of
                    // throwing if they take longer than 60 seconds, and disposal then carries on.
                    Task.WaitAll(stopServices.ToArray(), TIMEOUT_COMM_SERVER);
                }

                // The system service is stopped only after the other services.
                this.SystemService?.StopService().Wait(TIMEOUT_COMM_SERVER);
            }

            isDisposed = true;

            log.TraceEnd();
        }

        private static ServiceConfigSection? GetServiceConfig(ServiceConfigCollection serviceConfigs, StartupBase service)
        {
            // Matches on Name == ConfigSectionName. It returns the first match, or null when none
            // exists.
            return serviceConfigs.FirstOrDefault(config => config.Name == service.ConfigSectionName);
        }

        private static void SetEncryptionKeys(UnityContainer unityContainer)
        {
            try
            {
                var configurationManager = new ConfigurationManager();
                var connection = configurationManager.GetConnectionString(nameof(Constants.SystemDatabaseConnection));

                // The result is registered as a single instance. Any exception is logged and
                // rethrown, which faults FinishedStartServices.
                var encryptionManager = DatabaseSafeGuard.WaitAndRetry(() => EncryptionManager.CreateFromDatabase(connection));
                unityContainer.RegisterInstance<IEncryptionManager>(encryptionManager);
            }
            catch (Exception e)
            {
                log.Error($"Failed to load encryption keys: {e}");
                throw;
            }
        }

        private static void StartCommConnections(UnityContainer container)
        {
            var insightDwConnectionString = container.Resolve<IConfigurationManager>().GetConnectionString(nameof(Constants.InsightDwDatabaseConnection));
            // The signing key is taken from the InsightDw connection string, while the tracer
            // settings below come from the InsightCook connection string.
            CommConnectionsHelper.InitializeSigningKey(insightDwConnectionString);

            var settingsProvider = new CommTracerSettingsProvider(container.Resolve<IConfigurationManager>().GetConnectionString(nameof(Constants.InsightCookDatabaseConnection)));
            var tracerSettingsManager = new CommTracerSettingsManager(new DebugHandler(), settingsProvider, DebuggableCommConnection.Server);

            // Registered before the CommServer is built from it, so services can resolve the same
            // tracer settings manager instance.
            container.RegisterInstance(tracerSettingsManager);

            var commServer = new CommServer(tracerSettingsManager);
            container.RegisterInstance<ICommServer>(commServer);
            // The first two services are registered with CommConnectionsHelper.EnsureAuthenticated
            // as their callback. IXvaClientChannel is registered without one.
            ServiceChannelFactory.RegisterService<IInterMellerexMessageHandler>(container.Resolve<IInterMellerexMessageHandler>(), mustAuthenticateCommAccess: false, CommConnectionsHelper.EnsureAuthenticated);
            ServiceChannelFactory.RegisterService<IXdsServerCommands>(container.Resolve<IXdsServerCommands>(), mustAuthenticateCommAccess: false, CommConnectionsHelper.EnsureAuthenticated);
            ServiceChannelFactory.RegisterService<IXvaClientChannel>(container.Resolve<IXvaClientChannel>(), mustAuthenticateCommAccess: false);
        }

        private static void StartCommServer(UnityContainer container)
        {
            var commServerConfig = new ConfigurationManager().GetSection<CommServerConfig>("commServer");

            // The comm server starts with the "commServer" section, followed by the Landanix client,
            // the Xds client and the monitor. Each is resolved from the container, so each must
            // have been registered by then.
            container.Resolve<ICommServer>().Start(commServerConfig);
            container.Resolve<ILandanixServiceClient>().Start();
            container.Resolve<IXdsServiceClient>().Start();
            container.Resolve<LandanixServiceMonitor>().Start();
        }

        private void StopCommConnections(IUnityContainer? container)
        {
            if (container is null)
            {
                return;
            }

            // Stops the clients and monitor before the comm server, the reverse of
            // StartCommServer.
            StopCommConnection<ILandanixServiceClient>(container);
            StopCommConnection<IXdsServiceClient>(container);
            StopCommConnection<LandanixServiceMonitor>(container);
            StopCommConnection<ICommServer>(container);
        }

        private static void StopCommConnection<T>(IUnityContainer container)
        {
            // Types that were never registered are skipped, so a partly completed startup can
            // still be disposed.
            if (container.IsRegistered<T>())
            {
                T connection = container.Resolve<T>();
                // The Stop method is found by reflection on T. If T declares no public
                // parameterless "Stop", nothing is called.
                typeof(T).GetMethod("Stop")?.Invoke(connection, null);
            }
        }
    }
}
