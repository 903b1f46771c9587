/*
 * Sets up the location manager service on the shared ServiceStartup base. It registers the
 * controllers, the bulk camera processor and a named health check in Unity, and adds the location
 * services and a user-info data provider. It also copies selected ASP.NET Core services into the
 * parent Unity container once the application service provider exists. JSON uses Newtonsoft with a
 * geometry converter, and Swagger shows only the actions that WhitelistControllersConvention
 * allows. In both ConfigureServicesWithUnity and Configuration, the service's own registrations
 * run before the base call.
 */
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ApplicationModels;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO.Converters;
using Newtonsoft.Json;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Framework.Core.Configuration;
using Dratavo.DorriRo.Framework.RestApi;
using Dratavo.DorriRo.Framework.RestApi.Providers;
using Dratavo.DorriRo.Framework.SelfHost;
using Dratavo.DorriRo.LocationService.Database.Access.RawData;
using Dratavo.DorriRo.LocationService.Database.Access.ServiceHealth;
using Dratavo.DorriRo.LocationService.Framework.Contracts;
using Dratavo.DorriRo.LocationService.Framework.Contracts.Comm;
using Dratavo.DorriRo.LocationService.Framework.Contracts.LiveView;
using Dratavo.DorriRo.LocationService.Framework.Contracts.MobiControl;
using Dratavo.DorriRo.LocationService.Framework.Core.Telemetry;
using Dratavo.DorriRo.Service.LocationManager.Api.Controllers;
using Swashbuckle.AspNetCore.SwaggerGen;
using Unity;
using Unity.Injection;
using Unity.Lifetime;
using ILog = log4net.ILog;
using LogManager = log4net.LogManager;

namespace Dratavo.DorriRo.Service.LocationManager.Api
{
    [ExcludeFromCodeCoverage]
    public class Startup : ServiceStartup
    {
        private const string SectionName = "LocationService";
        /// <summary>
        /// Holds only SectionName, so "LocationService" names the one required connection string
        /// and also keys the health check registration.
        /// </summary>
        private static readonly IReadOnlyList<string> s_connectionStringNames = new[] { SectionName };

        private static readonly ILog s_logger = LogManager.GetLogger(typeof(Startup));
        public const string ServiceName = "locationManager";

        public override bool UseDependencyResolver => true;

        /// <summary>
        /// Uses ServiceName ("locationManager") for settings, which differs from SectionName
        /// ("LocationService") used for the connection string and health check.
        /// </summary>
        public override string ConfigSectionName => ServiceName;

        #region Service Configuration

        /// <summary>
        /// Performs post-startup configuration.
        /// </summary>
        /// <param name="appBuilder">The application builder.</param>
        protected override void PostConfiguration(IApplicationBuilder appBuilder)
        {
            // Only logs here; the service adds no pipeline steps at this stage.
            s_logger.TraceBegin();

            s_logger.Debug("Configuring LocationManager Service");

            s_logger.TraceEnd();
        }

        /// <summary>
        /// Register mock/runtime services with Unity service locator. This container will be the primary resolver.
        /// </summary>
        /// <param name="container">UnityContainer</param>
        protected override void RegisterTypes(IUnityContainer container)
        {
            // Base registrations come first, so the registrations below are added on top of them.
            base.RegisterTypes(container);

            container.RegisterType<ExceptionFilter>()
                .RegisterType<LocationManagerController>()
                .RegisterType<LocationController>()
                .RegisterType<FilterSettingsController>()
                .RegisterType<LocationImageController>()
                .RegisterType<GeofenceController>()
                .RegisterType<SmartObjectPlacementController>()
                .RegisterType<CameraController>()
                .RegisterType<AccessPointController>()
                .RegisterType<Cameras.ICameraBulkProcessor, Cameras.CameraBulkProcessor>();
            // Registered under the name SectionName so it can sit beside other IHealthCheck
            // registrations. The factory resolves the client and the repository only when this
            // named health check is resolved, so both need to be registered by then.
            container.RegisterFactory<IHealthCheck>(
                    SectionName,
                    c =>
                    {
                        return new LocationServiceHealthCheck(
                            c.Resolve<ILocationServiceClient>(),
                            c.Resolve<IServiceInstanceRepository>()
                        );
                    }
                );

        }

        /// <summary>
        /// Configure the services using Unity and the provided dependency injection resolver.
        /// </summary>
        /// <param name="services">The service collection.</param>
        /// <param name="unityContainer">The unity container.</param>
        public override void ConfigureServicesWithUnity(IServiceCollection services, IUnityContainer unityContainer)
        {
            // The same location service setup also runs in the static ConfigureServices below.
            LocationDependencies.ConfigureLocationServices(services);

            var configurationManager = unityContainer.Resolve<IConfigurationManager>();
            // The connection string is read once here and then fixed into the constructor
            // arguments of the registration below.
            var connectionString = configurationManager.GetConnectionString("UserInfoDatabaseConnection");
            // InjectionConstructor passes the connection string as the constructor argument, so
            // Unity does not try to resolve a string from the container.
            unityContainer.RegisterType<Service.UserInfo.Database.Interface.IUserInfoDataProvider, Service.UserInfo.Database.Interface.UserInfoDataProvider>(new InjectionConstructor(connectionString));
            // Runs after the user-info registration, so that type is already in the container when
            // the base setup continues.
            base.ConfigureServicesWithUnity(services, unityContainer);
        }

        /// <summary>
        /// Configures the dependency injection service collection.
        /// </summary>
        /// <param name="services">The service collection.</param>
        [SuppressMessage("Minor Code Smell", "S1172:Unused method parameters should be removed", Justification = "PostConfigureService requirement.")]
        public static void ConfigureServices(IServiceCollection services)
        {
            LocationDependencies.ConfigureLocationServices(services);

            // Each action goes through WhitelistControllersConvention, which sets whether API
            // Explorer shows it.
            services.AddControllers(c =>
            {
                // Hide all but LocationManager actions from the Swagger documentation
                c.Conventions.Add(new WhitelistControllersConvention());
            });

            services.AddSwaggerGen();
        }

        /// <summary>
        /// Configures the application's pipeline.
        /// </summary>
        /// <param name="appBuilder">The application builder.</param>
        /// <param name="unityContainer">The unity container.</param>
        public override void Configuration(IApplicationBuilder appBuilder, IUnityContainer unityContainer)
        {
            s_logger.TraceBegin();

            // These five services live in the ASP.NET Core provider, which can be reached only
            // through ApplicationServices at this point. Each is copied as an instance into the
            // parent Unity container before base.Configuration runs. GetRequiredService throws if
            // any of them is not registered.
            unityContainer.Parent.RegisterInstance(appBuilder.ApplicationServices.GetRequiredService<IPositionCoordinator>());
            unityContainer.Parent.RegisterInstance(appBuilder.ApplicationServices.GetRequiredService<IMobiControlLocationClientFactory>());
            unityContainer.Parent.RegisterInstance(appBuilder.ApplicationServices.GetRequiredService<ILastKnownPositionRepository>());
            unityContainer.Parent.RegisterInstance(appBuilder.ApplicationServices.GetRequiredService<IServiceInstanceRepository>());
            unityContainer.Parent.RegisterInstance(appBuilder.ApplicationServices.GetRequiredService<ITelemetryPublisher>());
            base.Configuration(appBuilder, unityContainer);
            // Response caching is added after the base pipeline has been configured.
            appBuilder.UseResponseCaching();
            s_logger.TraceEnd();
        }

        public static void Configure()
        {
        }

        #endregion

        /// <summary>
        /// Gets the set of connection string names required for the service
        /// </summary>
        public override IEnumerable<string> ConnectionStringNames => s_connectionStringNames;

        /// <inheritdoc />
        protected override void ConfigureJsonSerialization(IMvcBuilder mvcBuilder)
        {
            // Adds a NetTopologySuite GeometryConverter built on a new default GeometryFactory, so
            // Geometry values go to and from GeoJSON in requests and responses.
            mvcBuilder.AddNewtonsoftJson(options => options.SerializerSettings.Converters.Add(new GeometryConverter(new GeometryFactory(), 3)));
        }
    }
}
