/*
 * Sets up the "system" service by registering its controllers, providers and health checks in the
 * Unity container. It also starts host presence tracking and the ping scheduler, and routes host
 * and API client messages to handlers. RegisterTypes first adds health checks for other hosted
 * services and REST APIs, then the system-specific types. It starts the host provider and the
 * scheduler only after IHostProvider is registered. The object resolved as IReadOnlyHostProvider
 * is shared as IHostEvents, so the message handlers and the host provider work on the same
 * instance. PostConfiguration ties the host stop notice to application shutdown and checks the
 * agent certificate.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.Linq;
using FluentScheduler;
using log4net;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Dratavo.DorriRo.Framework.Caching.CacheStorage;
using Dratavo.DorriRo.Framework.Client.Connection;
using Dratavo.DorriRo.Framework.Client.Models;
using Dratavo.DorriRo.Framework.Client.Providers;
using Dratavo.DorriRo.Framework.Configuration.Providers;
using Dratavo.DorriRo.Framework.Core.Configuration;
using Dratavo.DorriRo.Framework.Core.Cryptography;
using Dratavo.DorriRo.Framework.Messaging;
using Dratavo.DorriRo.Framework.RestApi.Providers;
using Dratavo.DorriRo.Framework.Security.Clients;
using Dratavo.DorriRo.Framework.Security.Models;
using Dratavo.DorriRo.Framework.Security.Providers;
using Dratavo.DorriRo.Framework.SelfHost;
using Dratavo.DorriRo.Framework.SelfHost.Configuration;
using Dratavo.DorriRo.Service.SystemManagement.Database.Interface;
using Dratavo.DorriRo.Service.SystemManagement.RestApi.Controllers;
using Dratavo.DorriRo.Service.SystemManagement.RestApi.Properties;
using Dratavo.DorriRo.Service.SystemManagement.RestApi.Providers;
using Unity;
using Unity.Injection;
using IHost = Dratavo.DorriRo.Framework.SelfHost.IHost;
using Dratavo.DorriRo.Framework.Core;
using LogExtensions = Dratavo.DorriRo.Framework.Core.LogExtensions;

namespace Dratavo.DorriRo.Service.SystemManagement.RestApi
{
    public class Startup : ServiceStartup
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(Startup));

        /// <summary>
        /// Used both as the config section name and to leave this service out of the per-service
        /// API health checks.
        /// </summary>
        public const string ServiceName = "system";

        public override string ConfigSectionName => ServiceName;

        /// <inheritdoc />
        public override bool UseDependencyResolver => true;

        /// <summary>
        /// The encryption key health checks read this with Single(), which throws if the array
        /// holds anything other than exactly one name.
        /// </summary>
        public override IEnumerable<string> ConnectionStringNames => new[] { "SystemDatabaseConnection" };

        protected override void RegisterTypes(IUnityContainer container)
        {
            base.RegisterTypes(container);

            // Needs IConfigurationManager and IHost to be resolvable at this point, since it
            // resolves both right away.
            LoadRestApis(container);

            // Reads the "services" section at each resolve and picks the entry keyed by
            // ConfigSectionName, that is "system".
            container.RegisterFactory<ServiceConfigSection>(
                c => c.Resolve<IConfigurationManager>().GetSection<ServiceConfigCollection>("services").
                    GetConfig(ConfigSectionName), null);
            container.RegisterType<ApiClientController>();
            // Injects the IConfigurationProvider registered under the name "System" instead of the
            // default registration.
            container.RegisterType<MessagingController>(
                new InjectionConstructor(new ResolvedParameter<IConfigurationProvider>("System")));

            container.RegisterType<ILogReader, LogFileReader>();
            container.RegisterType<HostController>();

            // Register Host messaging and scheduler
            var readOnlyHostProvider = container.Resolve<IReadOnlyHostProvider>();
            // The cast throws InvalidCastException if the resolved provider does not implement
            // IHostEvents. Host messages handled further down reach this same instance.
            container.RegisterInstance<IHostEvents>((IHostEvents)readOnlyHostProvider);
            // Every DefaultHostProvider built here wraps the one readOnlyHostProvider captured
            // above, which is also the IHostEvents instance.
            container.RegisterFactory<IHostProvider>(
                c => new DefaultHostProvider(
                    c.Resolve<IHostDataProviderEx>(),       // Concrete implementation of IHostData
                    readOnlyHostProvider,                   // Wrapper implementation of IHostData
                    c.Resolve<IHostEvents>(),               // Host notification events
                    c.Resolve<IConfigurationManager>(),     // Resolve for API URI values
                    c.Resolve<HostConfig>(),                // Configuration affecting this process
                    c.Resolve<IMessenger>()));              // Sending messages to UI

            // Register encryption key health checks
            var configManager = container.Resolve<IConfigurationManager>();
            // Read once at registration time and captured by each health check factory below.
            var connectionStringSettings =
                configManager.ConnectionStrings[ConnectionStringNames.Single()];
            // Each health check gets its own name. In Unity, registering the same type under the
            // same name replaces the earlier registration.
            container.RegisterFactory<IHealthCheck>(EncryptionKeyName.Device.ToString(),
                c => new SystemEncryptionKeyHealthCheck(
                    connectionStringSettings,
                    EncryptionKeyName.Device,
                    c.Resolve<IEncryptionManager>(),
                    null));
            container.RegisterFactory<IHealthCheck>(EncryptionKeyName.Host.ToString(),
                c => new HostEncryptionKeyHealthCheck(
                    connectionStringSettings,
                    EncryptionKeyName.Host,
                    c.Resolve<IEncryptionManager>()));
            container.RegisterFactory<IHealthCheck>(EncryptionKeyName.TokenSigning.ToString(),
                c => new TokenSigningKeyHealthCheck(
                    connectionStringSettings,
                    EncryptionKeyName.TokenSigning,
                    c.Resolve<IEncryptionManager>(),
                    c.Resolve<ITokenGenerator>(),
                    c.Resolve<IServiceClientFactory>(),
                    c.Resolve<IConfigurationManager>(),
                    null,
                    null));

            // Register Agent Settings
            container.RegisterType<IAgentSettingsProvider, AgentSettingsProvider>(
                new InjectionConstructor(new ResolvedParameter<IConfigurationProvider>("System")));
            container.RegisterType<AgentSettingsController>();

            // Register Agent Cert Provider (For importing the agent cert in RootMDM.
            container.RegisterType<IAgentCertificateProvider, AgentCertificateProvider>();


            // Register Tunnel Service (system service)
            container.RegisterFactory<IWindowsServiceProvider>(
                "TunnelService",
                _ => new WindowsServiceProvider("DRATAVOTunnelService",
                    string.Format(
                        CultureInfo.CurrentCulture,
                        Resources.Tunnel_Service_Display_Name)));
            // ResolveAll returns only named registrations, so this named entry is the one
            // ServiceManagerController receives.
            container.RegisterFactory<IWindowsServiceHealthCheck>(
                "TunnelService",
                c => new WindowsServiceHealthCheck(c.Resolve<IWindowsServiceProvider>("TunnelService")));
            container.RegisterFactory<IHealthCheck>(
                "TunnelServiceHealthCheck",
                c => new TunnelServiceHealthCheck(
                    connectionStringSettings,
                    c.Resolve<ITokenGenerator>(),
                    c.Resolve<IServiceClientFactory>(),
                    c.Resolve<IConfigurationManager>(),
                    null,
                    null));

            // Register our service management rest controller
            container.RegisterFactory<ServiceManagerController>(
                c =>
                {
                    // Resolved at each construction, so the controller sees every
                    // IWindowsServiceHealthCheck registered by then.
                    var host = c.Resolve<IHost>();
                    var servicesHealthChecks = c.ResolveAll<IWindowsServiceHealthCheck>();
                    return new ServiceManagerController(host: host, windowsServiceHealthChecks: servicesHealthChecks);
                },
                null);

            // Start listening for and notifying other hosts of our presence
            try
            {
                // Runs before the scheduler starts pinging. If RegisterStartup throws, the
                // scheduler is never initialized, and the exception is only logged so startup
                // continues.
                Container.Resolve<IHostProvider>().RegisterStartup();

                // The handler is attached before Initialize so that failures in the immediate
                // first ping are logged too.
                JobManager.JobException += JobManagerExceptionHandler;
                // Resolving the registry builds it from IHostProvider and HostConfig, and it
                // schedules Ping now and then every PingIntervalInSeconds.
                JobManager.Initialize(Container.Resolve<HostSchedulerRegistry>());
            }
            catch (Exception ex)
            {
                _logger.LogException(ex);
            }
        }

        public override void ConfigureServicesWithUnity(IServiceCollection services, IUnityContainer unityContainer)
        {
            base.ConfigureServicesWithUnity(services, unityContainer);
            // Currently no additional configuration is needed for Core services
        }

        protected override void PostConfiguration(IApplicationBuilder appBuilder)
        {
            _logger.TraceBegin();
            if (appBuilder == null)
            {
                throw new ArgumentNullException(nameof(appBuilder));
            }
            var applicationLifetime = appBuilder.ApplicationServices.GetService<IHostApplicationLifetime>();
            // IHostProvider is resolved when the application stops, not when the callback is
            // registered.
            applicationLifetime.ApplicationStopping.Register(() => { Container.Resolve<IHostProvider>().RegisterStop(); });

            // Check the imported agent certificate
            var provider = Container.Resolve<IAgentCertificateProvider>();
            // Checks the agent certificate at startup, after the container is built.
            provider.Validate();

            _logger.TraceEnd();
        }
        private static void LoadRestApis(IUnityContainer container)
        {
            var restApis =
                container.Resolve<IConfigurationManager>().GetSection<IRestApiConfigCollection>("restApis");
            var hostService = container.Resolve<IHost>();

            // For example, a hosted service named "device" gets no health check here, while any
            // name outside the list does.
            foreach (var hostedService in hostService.Services.Values)
            {
                var serviceName = hostedService.Name;
                if (serviceName != ServiceName && serviceName != "device" && serviceName != "mock" &&
                    serviceName != "chat" && serviceName != "externalincident" && serviceName != "modelContextProtocol")
                {
                    // Keyed by ServiceUri, so two services with the same URI leave only the last
                    // registration. The lambda captures this iteration's hostedService, so each
                    // factory targets its own service.
                    container.RegisterFactory<IHealthCheck>(
                        hostedService.ServiceUri,
                        c => new ApiHealthCheck(
                            c.Resolve<IServiceClientFactory>().CreateServiceClient(hostedService.Name),
                            typeof(IBasicConnection))
                        {
                            Checks = new[] { "connection", "database", "enckey" }
                        });
                }
            }

            // Create RestApiConfig health check for restApis.
            CreateRestApiConfigHealthCheck(container, restApis, "dratavoLicenseRestApi");
            CreateRestApiConfigHealthCheck(container, restApis, "usageCollectingRestApi");
        }

        /// <summary>
        /// Unlike the hosted-service checks, these test only the connection, built directly from
        /// the REST API config.
        /// </summary>
        private static void CreateRestApiConfigHealthCheck(IUnityContainer container, IRestApiConfigCollection restApis, string restApiName)
        {
            // The config is used without a null check, so a missing entry fails at
            // restApiConfig.BaseUri.
            IRestApiConfig restApiConfig = restApis.GetConfig(restApiName);

            container.RegisterFactory<IHealthCheck>(
                restApiConfig.BaseUri,
                c => new ApiHealthCheck(
                    new BasicConnection(restApiConfig),
                    typeof(IBasicConnection))
                {
                    Checks = new[] { "connection" }
                });
        }

        protected override void ConfigureMessaging()
        {
            var messenger = Container.Resolve<IMessenger>();

            // Register client/host messages
            messenger.Subscribe<object>("ApiClient.Created", OnApiClientsUpdated);
            messenger.Subscribe<object>("ApiClient.Deleted", OnApiClientsUpdated);
            messenger.Subscribe<HostModel>("Host.Started", OnHostStarted);
            messenger.Subscribe<int>("Host.Ping", OnHostPing);
            messenger.Subscribe<int>("Host.Stopped", OnHostStopped);
            messenger.Subscribe<HostModel>("Host.Updated", OnHostUpdated);
        }

        /// <summary>
        /// Clears the cached API clients, then reloads audiences from the current client list, so
        /// the next request repopulates the cache.
        /// </summary>
        private ResponseStatus OnApiClientsUpdated(IMessage<object> message)
        {
            // Clear Oauth client cache so it can be repopulated in next request
            Container.Resolve<ICacheStorage>("ApiClients")?.Clear();

            // Load audiences
            var configSection = Container.Resolve<OAuthConfigSection>();
            var apiClientProvider = Container.Resolve<IReadOnlyApiClientProvider>();
            LoadAudiences(configSection, apiClientProvider);

            return ResponseStatus.Ok;
        }

        private ResponseStatus OnHostStarted(IMessage<HostModel> message)
        {
            // Forwards to the shared IHostEvents instance, the same object the host provider
            // wraps.
            Container.Resolve<IHostEvents>().OnHostStarted(message.TypedContent);
            return ResponseStatus.ApiResponded;
        }

        private ResponseStatus OnHostPing(IMessage<int> message)
        {
            Container.Resolve<IHostEvents>().OnHostPing(message.TypedContent);
            return ResponseStatus.ApiResponded;
        }

        private ResponseStatus OnHostStopped(IMessage<int> message)
        {
            Container.Resolve<IHostEvents>().OnHostStopped(message.TypedContent);
            return ResponseStatus.ApiResponded;
        }

        private ResponseStatus OnHostUpdated(IMessage<HostModel> message)
        {
            Container.Resolve<IHostEvents>().OnHostUpdated(message.TypedContent);
            return ResponseStatus.ApiResponded;
        }

        /// <summary>
        /// Logs thrown exception from the scheduler.
        /// </summary>
        private void JobManagerExceptionHandler(JobExceptionInfo jobExceptionInfo)
        {
            // Logs the failure and nothing else, so a failing job stays scheduled as far as this
            // handler goes.
            _logger.ErrorFormat("Exception from scheduled job {0}: {1}", jobExceptionInfo.Name, jobExceptionInfo.Exception);
        }
    }
}
