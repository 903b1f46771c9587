/*
 * Sets up the device REST service on top of ServiceStartup. It names the "device" config section,
 * exposes IMcPublicService and declares the device database connection. RegisterTypes adds the
 * service's types after the base registrations. The configuration provider is caching or plain
 * depending on the SettingsCache toggle. It also registers a health check spanning every
 * MobiControl connection, a sort-order binder, the controllers and the device watcher types.
 * ConfigureMessaging subscribes to MobiControl connection changes and service-user updates, and to
 * configuration changes when the toggle is on. Each handler resolves its collaborator from
 * Container when a message arrives.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Security.Claims;
using log4net;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Dratavo.DorriRo.Framework.Caching;
using Dratavo.DorriRo.Framework.Caching.CacheStorage;
using Dratavo.DorriRo.Framework.Client.Connection;
using Dratavo.DorriRo.Framework.Client.Models;
using Dratavo.DorriRo.Framework.Configuration.Database.Interface;
using Dratavo.DorriRo.Framework.Configuration.Providers;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Framework.Core.Configuration;
using Dratavo.DorriRo.Framework.Core.Cryptography;
using Dratavo.DorriRo.Framework.Messaging;
using Dratavo.DorriRo.Framework.MobiControl;
using Dratavo.DorriRo.Framework.MobiControl.Client;
using Dratavo.DorriRo.Framework.MobiControl.Client.Models;
using Dratavo.DorriRo.Framework.RestApi.ModelBinders;
using Dratavo.DorriRo.Framework.RestApi.Providers;
using Dratavo.DorriRo.Framework.SelfHost;
using Dratavo.DorriRo.Framework.Task;
using Dratavo.DorriRo.Framework.Security.Extensions;
using Dratavo.DorriRo.Service.Contracts.DeviceWatcher;
using Dratavo.DorriRo.Service.Device.RestApi.Controllers;
using Dratavo.DorriRo.Service.Device.RestApi.Providers;
using Unity;
using Unity.Injection;
using Unity.Lifetime;

namespace Dratavo.DorriRo.Service.Device.RestApi
{
    /// <summary>
    ///     Class used to setup this service
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class Startup : ServiceStartup
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(Startup));

        /// <inheritdoc />
        public override string ConfigSectionName => ServiceName;

        /// <summary>
        ///     The service name
        /// </summary>
        public const string ServiceName = "device";

        /// <inheritdoc />
        public override IEnumerable<Type> RestApiTypes => new[]
        {
            typeof(IMcPublicService)
        };

        /// <inheritdoc />
        public override bool UseDependencyResolver => true;

        /// <inheritdoc />
        public override IEnumerable<string> ConnectionStringNames => new[]
        {
            "DeviceDatabaseConnection"
        };

        /// <inheritdoc />
        protected override void PostConfiguration(IApplicationBuilder appBuilder)
        {
            log.TraceBegin();
            log.Debug("Configuring Device Service");

            log.TraceEnd();
        }

        /// <inheritdoc />
        protected override void RegisterTypes(IUnityContainer container)
        {
            // Runs the base registrations first. Unity keeps the last registration for a type and
            // name, so the registrations below replace any matching base ones.
            base.RegisterTypes(container);

            // IConfigurationManager must already be resolvable here, because the connection string
            // is read at registration time.
            var deviceDatabaseConnectionString = container.Resolve<IConfigurationManager>().GetConnectionString("DeviceDatabaseConnection");
            // An empty Guid from the claims is turned into null. A user with no public id
            // therefore reaches the configuration provider as null, not as Guid.Empty.
            container.RegisterFactory<Guid?>("UserInfoPublicId", c =>
            {
                var publicUserId = c.Resolve<ClaimsIdentity>().GetUserInfoPublicId(false);
                return publicUserId != Guid.Empty ? publicUserId : (Guid?)null;
            });

            // Resolved per call from the current ClaimsIdentity and passed to the configuration
            // provider as the "IsAnonymous" argument.
            container.RegisterFactory<bool?>("IsAnonymous", c => c.Resolve<ClaimsIdentity>().HasAssumeRoleClaim());
            container.RegisterType<ISettingsDataProvider, SettingsDataProvider>(
                new InjectionConstructor(deviceDatabaseConnectionString));

            // This toggle must agree with the one in ConfigureMessaging.
            // ProcessConfigurationChanged resolves IConfigurationCacheProvider, which is
            // registered only in this branch.
            if (FeatureToggles.IsEnabled("SettingsCache"))
            {
                // The cache provider is a single instance for the container, while the
                // configuration provider is created per resolve. Both the encryption key and the
                // int? argument are passed as null.
                container
                    .RegisterInstance(new ConfigurationCacheProviderConfig { ServiceName = ServiceName })
                    .RegisterType<IConfigurationCacheProvider, ConfigurationCacheProvider>(new ContainerControlledLifetimeManager())
                    .RegisterType<IConfigurationProvider, CachingConfigurationProvider>(new PerResolveLifetimeManager(),
                        new InjectionConstructor(new ResolvedParameter<IConfigurationCacheProvider>(), new ResolvedParameter<ISettingsDataProvider>(),
                            new InjectionParameter<IEncryptionKey>(null), new InjectionParameter<int?>(null), new ResolvedParameter<Guid?>("UserInfoPublicId"),
                            new ResolvedParameter<bool?>("IsAnonymous")));
            }
            else
            {
                // Takes the same arguments as the caching branch, minus the cache provider.
                container.RegisterType<IConfigurationProvider, DefaultConfigurationProvider>(new PerResolveLifetimeManager(),
                    new InjectionConstructor(new ResolvedParameter<ISettingsDataProvider>(),
                        new InjectionParameter<IEncryptionKey>(null), new InjectionParameter<int?>(null), new ResolvedParameter<Guid?>("UserInfoPublicId"),
                        new ResolvedParameter<bool?>("IsAnonymous")));
            }

            // Blocks to list all MobiControl connections and fetches one public-service client per
            // connection, each wrapped in its own ApiHealthCheck. Each client must implement
            // IBasicConnection or the cast throws.
            container.RegisterFactory<IHealthCheck>("MultiMcHealthCheck", c =>
            {
                var mcClientProvider = c.Resolve<IMobiControlClientProvider>();
                return new MultipleApiHealthCheck(mcClientProvider.GetAllMConnections()
                                                                  .Result
                                                                  .Select(n => new ApiHealthCheck((IBasicConnection)mcClientProvider.GetMcPublicServiceClient(n.Id, false)
                                                                                                                  .Result, typeof(IBasicConnection))));
            });

            // The binder is given an empty dictionary.
            container.RegisterFactory<SortOrderModelBinder<McDeviceModel>>(c => new SortOrderModelBinder<McDeviceModel>(new Dictionary<string, object>()));
            container.RegisterType<UnmanagedDeviceController>();
            container.RegisterType<DeviceController>();

            // Reads the watcher settings through whichever IConfigurationProvider was registered
            // above, once per resolve.
            container.RegisterFactory<DeviceWatcherConfiguration>(c => c.Resolve<IConfigurationProvider>().ReadConfiguration<DeviceWatcherConfiguration>(),
                new PerResolveLifetimeManager());
            container.RegisterType<ICheckInStartTimeProvider, CheckInStartTimeProvider>();
            container.RegisterType<IDeviceWatcherProvider, DeviceWatcherProvider>();
            container.RegisterType<DeviceWatcherController>();
        }

        /// <inheritdoc />
        protected override void ConfigureMessaging()
        {
            var messenger = Container.Resolve<IMessenger>();
            // The created, updated and deleted events share one handler, and each carries an int
            // payload.
            messenger.Subscribe<int>("McConnection.Created", ProcessMcConnectionChange);
            messenger.Subscribe<int>("McConnection.Updated", ProcessMcConnectionChange);
            messenger.Subscribe<int>("McConnection.Deleted", ProcessMcConnectionChange);
            // Any service-user update triggers a cache clean, whatever the payload.
            messenger.Subscribe<object>("Account.ServiceUser.Updated", ClearCacheOnUserUpdate);

            if (FeatureToggles.IsEnabled("SettingsCache"))
            {
                // The message names are built from ConfigSectionName, so only changes to the
                // "device" section are received.
                messenger.Subscribe<ConfigurationUpdatedMessage>(MessageNames.Configurations.Updated(ConfigSectionName), ProcessConfigurationChanged);
                messenger.Subscribe<ConfigurationUpdatedMessage>(MessageNames.Configurations.Deleted(ConfigSectionName), ProcessConfigurationChanged);
            }
        }

        /// <inheritdoc />
        protected override IEnumerable<KeyValuePair<Type, IModelBinder>> GetCustomModelBinders()
            => new List<KeyValuePair<Type, IModelBinder>>
            {
                 new KeyValuePair<Type, IModelBinder>(typeof(SortOrderCollection<McDeviceModel>), Container.Resolve<SortOrderModelBinder<McDeviceModel>>())
            };

        /// <summary>
        /// Hands the message to the cache provider. This works only in the SettingsCache setup,
        /// which is the only case in which it is subscribed.
        /// </summary>
        private ResponseStatus ProcessConfigurationChanged(IMessage<ConfigurationUpdatedMessage> message)
        {
            Container.Resolve<IConfigurationCacheProvider>().HandleDataSourceChanged(message);
            return ResponseStatus.Successful;
        }

        private ResponseStatus ClearCacheOnUserUpdate(IMessage<object> _)
        {
            // Clears caches through ICacheCleaner and ignores the message content.
            Container.Resolve<ICacheCleaner>().Clean();
            return ResponseStatus.SuccessfulNoOtherListeners;
        }

        private ResponseStatus ProcessMcConnectionChange(IMessage<int> message)
        {
            var mcCache = Container.Resolve<IMobiControlClientProvider>();
            // The connection change is handled on a background task, so Successful is returned
            // before HandleMcConnectionChange finishes.
            new SafeTaskRunner().RunAsync(() => mcCache.HandleMcConnectionChange(message));
            return ResponseStatus.Successful;
        }
    }
}
