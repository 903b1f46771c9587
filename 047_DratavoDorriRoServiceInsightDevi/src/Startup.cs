/*
 * Sets up the deviceAnalysis service host on top of ServiceStartup. RegisterTypes fills the Unity
 * container with module services, a request-bound IIdentity, an IMcInstanceProvider factory,
 * controllers, the master service provider, a configuration provider chosen by the SettingsCache
 * toggle, batch import jobs and a health check. PostConfiguration loads tenant pages into
 * InsightConfiguration and starts the master service provider, tying its shutdown to application
 * stop, and PostStartup launches a background data sync. ConfigureServicesWithUnity adds Swagger
 * generation limited to LiveView Xds controllers, and Configuration serves Swagger ahead of the
 * base pipeline.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Security.Claims;
using System.Security.Principal;
using System.Threading.Tasks;
using FluentScheduler;
using log4net;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.Controllers;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Http;
using Microsoft.OpenApi.Models;
using Dratavo.DorriRo.Framework.Caching;
using Dratavo.DorriRo.Framework.Client.Connection;
using Dratavo.DorriRo.Framework.Client.Providers;
using Dratavo.DorriRo.Framework.Configuration.Database.Interface;
using Dratavo.DorriRo.Framework.Configuration.Providers;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Framework.Core.Configuration;
using Dratavo.DorriRo.Framework.MobiControl;
using Dratavo.DorriRo.Framework.MobiControl.Implementation.Providers;
using Dratavo.DorriRo.Framework.MobiControl.Model;
using Dratavo.DorriRo.Framework.RestApi.Providers;
using Dratavo.DorriRo.Framework.SelfHost;
using Dratavo.DorriRo.Framework.SelfHost.Database.Interface;
using Dratavo.DorriRo.Framework.SelfHost.Providers;
using Dratavo.DorriRo.Framework.Security.Clients;
using Dratavo.DorriRo.Framework.Session;
using Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Api.Controllers;
using Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Api.Providers;
using Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Api.ScheduledJobs;
using Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Core;
using Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Core.Providers;
using Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Lib;
using Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Lib.Services;
using Dratavo.DorriRo.Service.Insight.LiveView.Xds.Controllers;
using Swashbuckle.AspNetCore.SwaggerUI;
using Unity;
using Unity.Injection;
using Unity.Lifetime;

namespace Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Api
{
    public class Startup : ServiceStartup
    {
        /// <summary>
        /// Used both as the configuration section name and as the first constructor argument of
        /// MasterServiceProvider.
        /// </summary>
        public const string ServiceName = "deviceAnalysis";
        private static readonly ILog Log = LogManager.GetLogger(typeof(Startup));
        public override string ConfigSectionName { get { return ServiceName; } }
        public override bool UseDependencyResolver
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// The public API is reported only while the Insight feature toggle is enabled.
        /// </summary>
        public override bool HasPublicApi => FeatureToggles.IsEnabled("Insight");

        public override IEnumerable<string> ConnectionStringNames
        {
            get
            {
                // Only these two names are reported to the base class; RegisterTypes reads further
                // connection strings straight from the configuration manager.
                return new[] { "InsightDwDatabaseConnection", "InsightCookDatabaseConnection" };
            }
        }

        protected override void RegisterTypes(IUnityContainer container)
        {
            // Base registrations come first; IConfigurationManager, resolved on the next line, is
            // not registered anywhere in this method.
            base.RegisterTypes(container);

            var configManager = container.Resolve<IConfigurationManager>();
            var dwConnString = configManager.GetConnectionString("InsightDwDatabaseConnection");
            var lvConnString = configManager.GetConnectionString("InsightLvDatabaseConnection");
            var mobiControlConnectionString = configManager.GetConnectionString("MobiControlDb");

            // The Tla infrastructure module is wired to the Dw database.
            TlaInfrastructure.DependencyInjection.ConfigureServices(container, dwConnString);

            var systemConnString = configManager.GetConnectionString("SystemDatabaseConnection");

            // more modules
            Core.DependencyInjection.ConfigureServices(container);

            DeviceAnalysis.Lib.DependencyInjection.ConfigureServices(container);

            // One accessor shared for the container's lifetime; the IIdentity factory below reads
            // the current request through it.
            container.RegisterSingleton<IHttpContextAccessor, HttpContextAccessor>();

            void ConfigureIdentityFactory(IUnityContainer container)
            {
                // Each resolve reads the user of the current HTTP request; outside a request
                // HttpContext is null, so an empty ClaimsIdentity is returned and consumers never
                // receive a null identity.
                container.RegisterFactory<IIdentity>(
                    c => c.Resolve<IHttpContextAccessor>().HttpContext?.User?.Identity ?? new ClaimsIdentity()
                );
            }

            void ConfigureMcInstanceProviderFactory(IUnityContainer container, string mobiControlConnString)
            {
                // The factory captures the MobiControlDb connection string from the enclosing call
                // and resolves the other six constructor arguments, including the request-bound
                // IIdentity, from the container at resolve time.
                container.RegisterFactory<IMcInstanceProvider>(
                    c =>
                    {
                        var serviceFactory = c.Resolve<IServiceClientFactory>();
                        var service = c.Resolve<IMobiControlClientProvider>();
                        var hostProvider = c.Resolve<IReadOnlyHostProvider>();
                        var identity = c.Resolve<IIdentity>();
                        var tokenGenerator = c.Resolve<ITokenGenerator>();
                        var mcConnectionsCacheConfiguration = c.Resolve<McConnectionsCacheConfiguration>();

                        return new McInstanceProvider(
                            serviceFactory,
                            service,
                            hostProvider,
                            identity,
                            tokenGenerator,
                            mcConnectionsCacheConfiguration,
                            mobiControlConnString
                        );
                    }
                );
            }

            void RegisterControllers(IUnityContainer container)
            {
                container.RegisterType<PagesController>();
                container.RegisterType<DashboardController>();
                container.RegisterType<GroupsController>();
                container.RegisterType<WatchlistController>();
                container.RegisterType<ProfileController>();
                container.RegisterType<PcgController>();
                container.RegisterType<LiveViewController>();
                container.RegisterType<GeneralApiController>();
                container.RegisterType<DatagenController>();
            }

            ConfigureIdentityFactory(container);
            ConfigureMcInstanceProviderFactory(container, mobiControlConnectionString);
            RegisterControllers(container);

            // ServiceHostDataProvider receives the system database connection string as its only
            // constructor argument.
            container.RegisterType<IServiceHostDataProviderEx, ServiceHostDataProvider>(
                new InjectionConstructor(systemConnString)
            );

            // InjectionConstructor picks the constructor by these arguments in this order: the
            // service name first, then five container-resolved dependencies; a change to that
            // constructor's parameters needs the same change here.
            container.RegisterType<IMasterServiceProvider, MasterServiceProvider>(
                new InjectionConstructor(
                    ServiceName,
                    new ResolvedParameter<IServiceHostDataProviderEx>(),
                    new ResolvedParameter<IReadOnlyHostProvider>(),
                    new ResolvedParameter<Dratavo.DorriRo.Framework.Messaging.IMessenger>(),
                    new ResolvedParameter<Dratavo.DorriRo.Framework.Client.Models.HostConfig>(),
                    new ResolvedParameter<IServiceClientFactory>()
                )
            );

            // With SettingsCache on, one ConfigurationCacheProvider is kept for the container's
            // lifetime, while every resolve of IConfigurationProvider builds a fresh
            // CachingConfigurationProvider and SettingsDataProvider around it; with the toggle
            // off, each resolve gets a DefaultConfigurationProvider without that shared cache.
            if (FeatureToggles.IsEnabled("SettingsCache"))
            {
                // The cache provider's configuration carries the section name, here
                // deviceAnalysis.
                container.RegisterInstance(new ConfigurationCacheProviderConfig { ServiceName = ConfigSectionName });

                container.RegisterType<IConfigurationCacheProvider, ConfigurationCacheProvider>(
                    new ContainerControlledLifetimeManager()
                );

                container.RegisterFactory<IConfigurationProvider>(
                    c => new CachingConfigurationProvider(
                        c.Resolve<IConfigurationCacheProvider>(),
                        new SettingsDataProvider(systemConnString)
                    ),
                    new PerResolveLifetimeManager()
                );
            }
            else
            {
                container.RegisterFactory<IConfigurationProvider>(
                    c => new DefaultConfigurationProvider(new SettingsDataProvider(systemConnString)),
                    new PerResolveLifetimeManager()
                );
            }

            var cookConnString = configManager.GetConnectionString("InsightCookDatabaseConnection");

            // Must stay after the IConfigurationProvider registrations above, because
            // RegisterBatchImport resolves that provider immediately rather than when a job runs.
            RegisterBatchImport(container, dwConnString, cookConnString);

            RegisterLandanixHealthCheckService(container, dwConnString);
        }

        private static void RegisterBatchImport(IUnityContainer container, string dwConnString, string cookConnString)
        {
            // Resolved once, at registration: the single BatchImportDataProvider built here is
            // registered as an instance, so it keeps this configuration provider for the rest of
            // the container's life.
            var configProvider = container.Resolve<IConfigurationProvider>();
            var dataProvider = new BatchImportDataProvider(dwConnString, cookConnString, configProvider);
            container.RegisterInstance<IBatchImportDataProvider>(dataProvider);
            container.RegisterType<ISyncService, SyncService>();
            // Every resolve of IEnumerable<IJob> builds the four import tasks anew, listed in this
            // order: group path, device info, instance, then initiate data processing.
            container.RegisterFactory<IEnumerable<IJob>>(
                c => new IJob[]
                {
                    c.Resolve<McGroupPathImportTask>(),
                    c.Resolve<McDeviceInfoImportTask>(),
                    c.Resolve<McInstanceImportTask>(),
                    c.Resolve<InitiateDataProcessingTask>()
                });

            // BatchDataProcessingModel and BatchImportJob below are each created once and shared
            // by the container.
            container.RegisterType<DeviceAnalysis.Api.Models.BatchDataProcessingModel>(
                new ContainerControlledLifetimeManager()
            );

            container.RegisterType<BatchImportJob>(new ContainerControlledLifetimeManager());
        }

        private static void RegisterLandanixHealthCheckService(IUnityContainer container, string dwConnString)
        {
            var landanixStatusProvider = new LandanixStatusDataProvider(dwConnString);

            // Named registration whose name is the Dw connection string itself; the one
            // LandanixStatusDataProvider created above is shared by every AgentServiceHealthCheck
            // this factory produces.
            container.RegisterFactory<IHealthCheck>(dwConnString, c => new AgentServiceHealthCheck(landanixStatusProvider));
        }

        protected override void PostConfiguration(IApplicationBuilder appBuilder)
        {
            // Tenant pages are loaded before the master service provider starts; both calls block,
            // so a failure in either ends PostConfiguration with an exception.
            InsightConfiguration.Init(Container.Resolve<TenantService>().LoadTenantInfo().Pages);
            var masterServiceProvider = Container.Resolve<IMasterServiceProvider>();
            masterServiceProvider.StartupAsync().GetAwaiter().GetResult();
            // The same master service provider instance started above is shut down, synchronously,
            // when the host raises ApplicationStopping.
            appBuilder.ApplicationServices.GetService<IHostApplicationLifetime>().ApplicationStopping.Register(
                () =>
                {
                    masterServiceProvider.ShutdownAsync().GetAwaiter().GetResult();
                }
            );
        }

        public override void PostStartup()
        {
            // The sync task is not awaited, so startup continues at once; the continuation runs
            // only when the task faults and logs its AggregateException, so a failed sync does not
            // stop the service.
            Container.Resolve<ISyncService>().RunDataSync(onStartup: true)
                .ContinueWith(t => Log.Error("Startup data sync failed.", t.Exception), TaskContinuationOptions.OnlyOnFaulted);
        }

        /// <inheritdoc />
        protected override ICollection<Assembly> GetServiceAssemblies()
        {
            var assemblies = base.GetServiceAssemblies();
            // Adds the assembly holding LiveViewController to the returned collection; if the base
            // returns null, nothing is added and null is returned.
            assemblies?.Add(typeof(LiveViewController).Assembly);

            return assemblies;
        }

        /// <inheritdoc />
        protected override void ConfigurePostAuthenticationMiddleware(IApplicationBuilder appBuilder)
        {
            // WebSockets are enabled after the base post-authentication middleware, so they sit
            // later in the pipeline.
            base.ConfigurePostAuthenticationMiddleware(appBuilder);

            //Enable WebSockets
            appBuilder.UseWebSockets();
        }

        public override void Configuration(IApplicationBuilder appBuilder, IUnityContainer container)
        {
            // Swagger middleware is added before the base configuration, so its endpoints come
            // first in the pipeline.
            ConfigureLiveViewRoutes(appBuilder);
            base.Configuration(appBuilder, container);
        }

        public override void ConfigureServicesWithUnity(IServiceCollection services, IUnityContainer unityContainer)
        {
            // Registers IHttpClientFactory and related services in the service collection.
            services.AddHttpClient();

            var configManager = unityContainer.Resolve<IConfigurationManager>();
            
            // The accountRestApi settings are read once here and captured by the Swagger lambda
            // below for the OAuth2 token address.
            var restApiConfigs = configManager.GetSection<Framework.Security.Models.IRestApiConfigCollection>("restApis");
            var accountRestApiConfig = restApiConfigs.GetConfig("accountRestApi");

            services.AddSwaggerGen(
                c =>
                {
                    c.SwaggerDoc("v1", new() { Title = "DRATAVO_DORRIRO_API", Version = "v1" });
                    
                    // filter the swagger file contents to only show any part of this type of endpoint - "LiveView/Api/[controller]"
                    c.DocInclusionPredicate(
                        (docName, apiDesc) =>
                        {
                            // Actions not backed by an MVC controller are left out.
                            if (apiDesc.ActionDescriptor is not ControllerActionDescriptor controllerActionDescriptor)
                            {
                                return false;
                            }
    
                            // Included only when the controller namespace begins with the LiveView
                            // Xds controllers namespace; a null namespace makes the result false.
                            return controllerActionDescriptor.ControllerTypeInfo.Namespace?.StartsWith(
                                "Dratavo.DorriRo.Service.Insight.LiveView.Xds.Controllers"
                            ) ?? false;
                        }
                    );
                    
                    // The token address is built by string concatenation, so BaseUri must end with
                    // a slash: a base ending in "/account/" gives "/account/oauth2/token", while
                    // one without the slash yields "accountoauth2/token".
                    c.AddSecurityDefinition("oauth2", new OpenApiSecurityScheme
                    {
                        Type = SecuritySchemeType.OAuth2,
                        Flows = new OpenApiOAuthFlows
                        {
                            Password = new OpenApiOAuthFlow
                            {
                                TokenUrl = new Uri(accountRestApiConfig.BaseUri + "oauth2/token"),
                            }
                        }
                    });
                    
                    // Applies the oauth2 scheme to every documented operation; the reference Id
                    // must equal the name given to AddSecurityDefinition, and no scopes are
                    // required.
                    c.AddSecurityRequirement(
                        new OpenApiSecurityRequirement
                        {
                            {
                                new OpenApiSecurityScheme
                                {
                                    Reference = new OpenApiReference
                                    {
                                        Type = ReferenceType.SecurityScheme,
                                        Id = "oauth2",
                                    },
                                },
                                Array.Empty<string>()
                            }
                        });
                    
                    var xmlFile = "Dratavo.DorriRo.Service.Insight.LiveView.Xds.xml";
                    var xmlPath = System.IO.Path.Combine(AppContext.BaseDirectory, xmlFile);
                    // XML documentation for the LiveView Xds assembly is included only when the
                    // file sits in the application base directory.
                    if (System.IO.File.Exists(xmlPath))
                    {
                        c.IncludeXmlComments(xmlPath);
                    }
                }
            );
            
            // The base configuration runs after the HTTP client and Swagger registrations.
            base.ConfigureServicesWithUnity(services, unityContainer);
        }
        private void ConfigureLiveViewRoutes(IApplicationBuilder appBuilder)
        {
            // configure Swagger middleware
            appBuilder.UseSwagger();

            // configure Swagger UI middleware
            appBuilder.UseSwaggerUI(
                c =>
                {
                    // The relative path resolves against the Swagger UI page, and v1 must match
                    // the document name given to SwaggerDoc.
                    c.SwaggerEndpoint("./v1/swagger.json", "Public API LiveView");
                }
            );
        }
    }
}
