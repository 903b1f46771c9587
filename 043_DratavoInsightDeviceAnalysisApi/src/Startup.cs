/*
 * Configures the device analysis service host: its config section, connection strings, Unity
 * registrations, Swagger document, and startup and shutdown steps. RegisterTypes reads connection
 * strings and runs the shared DI setups for the infrastructure, core and library layers. It then
 * registers controllers, the instance provider, the master service provider, a configuration
 * provider chosen by the SettingsCache toggle, the batch import jobs and a health check. After
 * configuration, page settings are loaded and the master service provider is started, with its
 * shutdown tied to application stopping. After startup, a data sync runs in the background.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Security.Claims;
using System.Security.Principal;
using System.Threading.Tasks;
using FluentScheduler;
using LiveView.Xds.Controllers;
using log4net;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.OpenApi.Models;
using Dratavo.HelpDesk.Framework.Client.Connection;
using Dratavo.HelpDesk.Framework.Client.Models;
using Dratavo.HelpDesk.Framework.Client.Providers;
using Dratavo.HelpDesk.Framework.Configuration.Database.Interface;
using Dratavo.HelpDesk.Framework.Configuration.Providers;
using Dratavo.HelpDesk.Framework.Core;
using Dratavo.HelpDesk.Framework.Core.Configuration;
using Dratavo.HelpDesk.Framework.Messaging;
using Dratavo.HelpDesk.Framework.RestApi.Providers;
using Dratavo.HelpDesk.Framework.SelfHost;
using Dratavo.HelpDesk.Framework.SelfHost.Database.Interface;
using Dratavo.HelpDesk.Framework.SelfHost.Providers;
using Dratavo.HelpDesk.Framework.Security.Clients;
using Dratavo.HelpDesk.Framework.Security.Models;
using Dratavo.Insight.DeviceAnalysis.Api.Controllers;
using Dratavo.Insight.DeviceAnalysis.Api.Models;
using Dratavo.Insight.DeviceAnalysis.Api.Providers;
using Dratavo.Insight.DeviceAnalysis.Api.ScheduledJobs;
using Dratavo.Insight.DeviceAnalysis.Core;
using Dratavo.Insight.DeviceAnalysis.Core.Providers;
using Dratavo.Insight.DeviceAnalysis.Lib;
using Dratavo.Insight.DeviceAnalysis.Lib.Services;
using Dratavo.Insight.TlaInfrastructure;
using Dratavo.DorriRo.Framework.Caching;
using Dratavo.DorriRo.Framework.MobiControl;
using Dratavo.DorriRo.Framework.MobiControl.Implementation.Providers;
using Swashbuckle.AspNetCore.SwaggerUI;
using Unity;
using Unity.Injection;
using Unity.Lifetime;

namespace Dratavo.Insight.DeviceAnalysis.Api
{
    public class Startup : ServiceStartup
    {
        public const string ServiceName = "deviceAnalysis";
        private static readonly ILog Log = LogManager.GetLogger(typeof(Startup));

        public override string ConfigSectionName
        {
            get { return ServiceName; }
        }

        public override bool UseDependencyResolver
        {
            get { return true; }
        }

        public override bool HasPublicApi
        {
            // The getter reads the Insight feature toggle each time it is called.
            get { return FeatureToggles.IsEnabled("Insight"); }
        }

        public override IEnumerable<string> ConnectionStringNames
        {
            // This lists only the two Insight connections, but RegisterTypes also reads other
            // connection strings by name.
            get { return new[] { "InsightDwDatabaseConnection", "InsightCookDatabaseConnection" }; }
        }

        protected override void RegisterTypes(IUnityContainer container)
        {
            // The configuration manager is resolved right after the base registrations, so it must
            // be available by this point.
            base.RegisterTypes(container);
            var config = container.Resolve<IConfigurationManager>();
            var warehouse = config.GetConnectionString("InsightDwDatabaseConnection");
            config.GetConnectionString("InsightLvDatabaseConnection");
            var mobiControlConnectionString = config.GetConnectionString("MobiControlDb");

            // The infrastructure layer receives the warehouse connection string, while the core
            // and library setups take only the container.
            Dratavo.Insight.TlaInfrastructure.DependencyInjection.ConfigureServices(container, warehouse);
            var systemConnectionString = config.GetConnectionString("SystemDatabaseConnection");
            Dratavo.Insight.DeviceAnalysis.Core.DependencyInjection.ConfigureServices(container);
            Dratavo.Insight.DeviceAnalysis.Lib.DependencyInjection.ConfigureServices(container);

            container.RegisterSingleton<IHttpContextAccessor, HttpContextAccessor>();
            // Each resolve reads the current HTTP request's user. Outside a request, such as in a
            // scheduled job, or when there is no user, it returns an empty ClaimsIdentity instead
            // of null.
            container.RegisterFactory<IIdentity>(c => c.Resolve<IHttpContextAccessor>().HttpContext?.User?.Identity ?? new ClaimsIdentity());

            // A factory is used so the provider can receive the MobiControlDb connection string,
            // captured from this method, alongside the resolved services. The IIdentity it
            // receives comes from the factory above.
            container.RegisterType<IMcInstanceProvider>(new InjectionFactory(c =>
            {
                var serviceClientFactory = c.Resolve<IServiceClientFactory>();
                var mobiControlClientProvider = c.Resolve<IMobiControlClientProvider>();
                var reader = c.Resolve<IReadOnlyHostProvider>();
                var identityInfo = c.Resolve<IIdentity>();
                var tokenGenerator = c.Resolve<ITokenGenerator>();
                var cacheConfiguration = c.Resolve<McConnectionsCacheConfiguration>();

                return new McInstanceProvider(serviceClientFactory, mobiControlClientProvider, reader, identityInfo, tokenGenerator, cacheConfiguration, mobiControlConnectionString);
            }));

            container.RegisterType<PagesController>();
            container.RegisterType<DashboardController>();
            container.RegisterType<GroupsController>();
            container.RegisterType<WatchlistController>();
            container.RegisterType<ProfileController>();
            container.RegisterType<PcgController>();
            container.RegisterType<LiveViewController>();
            container.RegisterType<GeneralApiController>();
            container.RegisterType<DatagenController>();
            // The host data provider is constructed with the system database connection string
            // rather than a resolved argument.
            container.RegisterType<IServiceHostDataProviderEx, ServiceHostDataProvider>(new InjectionConstructor(systemConnectionString));
            // The master service provider receives the literal service name and five resolved
            // services, in this constructor order.
            container.RegisterType<IMasterServiceProvider, MasterServiceProvider>(
                new InjectionConstructor(ServiceName,
                                         new ResolvedParameter<IServiceHostDataProviderEx>(),
                                         new ResolvedParameter<IReadOnlyHostProvider>(),
                                         new ResolvedParameter<IMessenger>(),
                                         new ResolvedParameter<HostConfig>(),
                                         new ResolvedParameter<IServiceClientFactory>()));

            // With SettingsCache on, one container-wide cache provider backs a caching
            // configuration provider. In either branch, a new configuration provider over the
            // system database's settings is created for each resolve call.
            if (FeatureToggles.IsEnabled("SettingsCache"))
            {
                // The cache configuration carries the same name as the config section,
                // deviceAnalysis.
                container.RegisterInstance(new ConfigurationCacheProviderConfig
                {
                    ServiceName = ConfigSectionName,
                });
                container.RegisterType<IConfigurationCacheProvider, ConfigurationCacheProvider>(new ContainerControlledLifetimeManager());
                container.RegisterFactory<IConfigurationProvider>(c =>
                {
                    return new CachingConfigurationProvider(
                        c.Resolve<IConfigurationCacheProvider>(),
                        new SettingsDataProvider(systemConnectionString));
                }, new PerResolveLifetimeManager());
            }
            else
            {
                container.RegisterFactory<IConfigurationProvider>(c => { return new DefaultConfigurationProvider(new SettingsDataProvider(systemConnectionString)); }, new PerResolveLifetimeManager());
            }

            var cook = config.GetConnectionString("InsightCookDatabaseConnection");

            // Task dependencies come last because ConfigureTaskDependencies resolves
            // IConfigurationProvider, which is registered only just above.
            ConfigureTaskDependencies(container, warehouse, cook);
            ConfigureXsHealthService(container, warehouse);
        }

        /// <summary>
        /// Registers one shared batch import data provider built from both connection strings, the
        /// sync service, the job list, and the single-instance models the jobs use.
        /// </summary>
        private static void ConfigureTaskDependencies(IUnityContainer container, string warehouse, string cook)
        {
            // The configuration provider is resolved once here, so the data provider keeps this
            // one instance rather than getting a fresh one per use.
            var configurationProvider = container.Resolve<IConfigurationProvider>();
            var dataProvider = new BatchImportDataProvider(warehouse, cook, configurationProvider);

            container.RegisterInstance<IBatchImportDataProvider>(dataProvider);
            container.RegisterType<ISyncService, SyncService>();
            // The job list is rebuilt on each resolve, with the three import tasks listed first
            // and InitiateDataProcessingTask last.
            container.RegisterFactory<IEnumerable<IJob>>(c => new IJob[]
            {
                c.Resolve<McGroupPathImportTask>(),
                c.Resolve<McDeviceInfoImportTask>(),
                c.Resolve<McInstanceImportTask>(),
                c.Resolve<InitiateDataProcessingTask>()
            });

            // This is container-controlled, so every InitiateDataProcessingTask resolved from this
            // container shares one BatchDataProcessingModel and reads whatever Mode is set on it.
            container.RegisterType<BatchDataProcessingModel>(new ContainerControlledLifetimeManager());
            // BatchImportJob is likewise a single instance per container.
            container.RegisterType<BatchImportJob>(new ContainerControlledLifetimeManager());
        }

        private static void ConfigureXsHealthService(IUnityContainer container, string warehouse)
        {
            var landanixStatusProvider = new LandanixStatusDataProvider(warehouse);
            // The health check is registered under a name equal to the warehouse connection
            // string, and every resolve of it reuses the one status provider created above.
            container.RegisterFactory<IHealthCheck>(warehouse, c => new AgentServiceHealthCheck(landanixStatusProvider));
        }

        protected override void PostConfiguration(IApplicationBuilder appBuilder)
        {
            // Page settings from the tenant info are loaded into InsightConfiguration before the
            // master service provider starts.
            InsightConfiguration.Init(Container.Resolve<TenantService>().LoadTenantInfo().Pages);
            var masterServiceProvider = Container.Resolve<IMasterServiceProvider>();
            // Startup is blocked on, so configuration does not finish until the master service
            // provider has started, and a failure there propagates out of this method.
            masterServiceProvider.StartupAsync().GetAwaiter().GetResult();

            // Shutdown is hooked to the host's ApplicationStopping token and also blocks until it
            // completes.
            appBuilder.ApplicationServices.GetService<IHostApplicationLifetime>().ApplicationStopping.Register(() => { masterServiceProvider.ShutdownAsync().GetAwaiter().GetResult(); });
        }

        public override void PostStartup()
        {
            // The sync is started but not awaited, so this method returns at once. Only a faulted
            // sync is logged, and its exception goes no further.
            Container.Resolve<ISyncService>().RunDataSync(true)
                .ContinueWith(t => Log.Error("Startup data sync failed.", t.Exception), TaskContinuationOptions.OnlyOnFaulted);
        }

        protected override ICollection<Assembly> GetServiceAssemblies()
        {
            var fa = base.GetServiceAssemblies();

            // Adds the assembly holding LiveViewController to the base list. If the base returns
            // null, null is passed through unchanged.
            fa?.Add(typeof(LiveViewController).Assembly);

            return fa;
        }

        protected override void ConfigurePostAuthenticationMiddleware(IApplicationBuilder appBuilder)
        {
            base.ConfigurePostAuthenticationMiddleware(appBuilder);

            // WebSockets are added after whatever the base method adds to the pipeline.
            appBuilder.UseWebSockets();
        }

        public override void Configuration(IApplicationBuilder appBuilder, IUnityContainer container)
        {
            base.Configuration(appBuilder, container);
        }

        public override void ConfigureServicesWithUnity(IServiceCollection services, IUnityContainer unityContainer)
        {
            // Registers the HttpClient factory before the Swagger setup and the base registration.
            services.AddHttpClient();

            // The account REST API config is read up front because the OAuth2 token URL below is
            // built from its base URI.
            var restApiConfigCollection = unityContainer.Resolve<IConfigurationManager>().GetSection<IRestApiConfigCollection>("restApis");
            var accountConfig = restApiConfigCollection.GetConfig("accountRestApi");

            services.AddSwaggerGen(c =>
            {
                c.SwaggerDoc("v1", new OpenApiInfo { Title = "DRATAVO_DORRIRO_API", Version = "v1" });

                // We need to exclude the insight api ones (no need to consume them)
                c.DocInclusionPredicate((docName, apiDesc) => apiDesc.ActionDescriptor is Microsoft.AspNetCore.Mvc.Controllers.ControllerActionDescriptor controllerActionDescriptor
                    && controllerActionDescriptor.ControllerTypeInfo.Namespace?.StartsWith("LiveView.Xds.Controllers") == true);

                // The token URL is plain concatenation of BaseUri and oauth2/token, so BaseUri
                // needs a trailing slash or the two run together. Uri also throws if the result is
                // not absolute.
                c.AddSecurityDefinition("oauth2", new OpenApiSecurityScheme
                {
                    Type = SecuritySchemeType.OAuth2,
                    Flows = new OpenApiOAuthFlows
                    {
                        Password = new OpenApiOAuthFlow
                        {
                            TokenUrl = new Uri(accountConfig.BaseUri + "oauth2/token"),
                        },
                    },
                });

                // This requirement applies to every documented operation: each one needs the
                // oauth2 scheme defined above, with no scopes.
                c.AddSecurityRequirement(new OpenApiSecurityRequirement
                {
                    {
                        new OpenApiSecurityScheme
                        {
                            Reference = new OpenApiReference { Type = ReferenceType.SecurityScheme, Id = "oauth2" },
                        },
                        new string[] { }
                    },
                });

                // The XML docs file is looked for in the app's base directory under the executing
                // assembly's name. When it is absent, Swagger is generated without it.
                var xmlFile = Assembly.GetExecutingAssembly().GetName().Name + ".xml";
                var xmlPath = Path.Combine(AppContext.BaseDirectory, xmlFile);

                if (File.Exists(xmlPath))
                {
                    c.IncludeXmlComments(xmlPath);
                }
            });

            // The base registration runs after the HttpClient and Swagger services are added.
            base.ConfigureServicesWithUnity(services, unityContainer);
        }

        /// <summary>
        /// Adds the Swagger JSON endpoint and UI. The UI's document path is relative to the UI
        /// page, so it resolves to v1/swagger.json beside that page.
        /// </summary>
        private void ConfigureSwagger(IApplicationBuilder app)
        {
            app.UseSwagger();
            app.UseSwaggerUI(c =>
            {
                c.SwaggerEndpoint("./v1/swagger.json", "Public API LiveView");
            });
        }
    }
}
