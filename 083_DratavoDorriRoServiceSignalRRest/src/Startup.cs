/*
 * Wires the SignalR service into the shared self-host. It fills the Unity container, adds SignalR,
 * puts a short-term password check into the request pipeline, maps the live data hub and attaches
 * handlers to the messenger. Registration builds the client credentials provider eagerly, so
 * configuration, JWT audience and encryption services must already resolve at that point. The
 * "SettingsCache" toggle decides whether configuration reads go through a cache, and also whether
 * configuration-updated and configuration-deleted messages refresh that cache.
 */
using System.Diagnostics.CodeAnalysis;

using log4net;

using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.DependencyInjection;

using Dratavo.DorriRo.Framework.Caching;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Framework.Core.Configuration;
using Dratavo.DorriRo.Framework.Core.Cryptography;
using Dratavo.DorriRo.Framework.Configuration.Database.Interface;
using Dratavo.DorriRo.Framework.Configuration.Providers;
using Dratavo.DorriRo.Framework.Messaging;
using Dratavo.DorriRo.Framework.SelfHost;
using Dratavo.DorriRo.Framework.Security.Formats;
using Dratavo.DorriRo.Framework.Security.Models;
using Dratavo.DorriRo.Service.Contracts.SignalR;
using Dratavo.DorriRo.Service.SignalR.RestApi.Controllers;
using Dratavo.DorriRo.Service.SignalR.RestApi.Factories;
using Dratavo.DorriRo.Service.SignalR.RestApi.Handlers;
using Dratavo.DorriRo.Service.SignalR.RestApi.MessageHandlers;
using Dratavo.DorriRo.Service.SignalR.RestApi.Middleware;
using Dratavo.DorriRo.Service.SignalR.RestApi.Providers;
using Dratavo.DorriRo.Service.SignalR.RestApi.TopicHandlers;

using Microsoft.Extensions.DependencyInjection;

using Unity;
using Unity.Lifetime;
using Unity.Microsoft.DependencyInjection;

namespace Dratavo.DorriRo.Service.SignalR.RestApi
{
    [ExcludeFromCodeCoverage]
    public class Startup : ServiceStartup
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(Startup));

        public override string ConfigSectionName => "signalr";

        public override bool UseDependencyResolver => true;

        protected override void RegisterTypes(IUnityContainer container)
        {
            log.TraceBegin();

            // Base registrations come first, because ConfigureConfigurationProvider resolves
            // IConfigurationManager at once, and the eager construction below needs services that
            // this method does not register.
            base.RegisterTypes(container);

            log.Debug("Configuring SignalR Types");

            ConfigureConfigurationProvider(container);

            container.RegisterType<LiveDataHub>();
            // CustomJwtFormat uses the JwtAudience registered under the name "DefaultApiClient".
            // No lifetime manager is given, so Unity runs this factory again on each resolve.
            container.RegisterFactory(c => new CustomJwtFormat(container.Resolve<JwtAudience>("DefaultApiClient"),
                container.Resolve<IEncryptionManager>()));

            container.RegisterFactory(c =>
            {
                var configProvider = c.Resolve<SignalRConfiguration>();
                var customJwtFormat = c.Resolve<CustomJwtFormat>();
                return new ClientHolderFactory(configProvider, customJwtFormat);
            });

            container.RegisterFactory<IHubActivator<LiveDataHub>>(c => new HubActivator(Container));
            // Built now rather than on demand: resolving ClientHolderFactory here reads
            // SignalRConfiguration and builds a CustomJwtFormat, so those registrations must come
            // earlier. Registered as an instance, this one provider is shared by the middleware
            // and the topic handlers.
            var clientCredentialsProvider = new DefaultClientCredentialsProvider(container.Resolve<ClientHolderFactory>());
            container.RegisterInstance<IClientCredentialsProvider>(clientCredentialsProvider);

            // Each topic name labels both a message handler and a topic handler. Unity keeps named
            // registrations separate per interface, so the repeated names do not clash.
            container.RegisterType<IMessageHandler, DeviceCheckinMessageHandler>("DeviceCheckin");
            container.RegisterType<IMessageHandler, McTokenExpirationMessageHandler>("TokenExpiration");
            container.RegisterType<IMessageHandler, TicketUpdateMessageHandler>("TicketUpdate");

            container.RegisterType<ITopicHandler, DeviceCheckinTopicHandler>("DeviceCheckin");
            container.RegisterType<ITopicHandler, McTokenExpirationTopicHandler>("TokenExpiration");
            container.RegisterType<ITopicHandler, TicketUpdateTopicHandler>("TicketUpdate");

            // Factories for IEnumerable of each handler interface. ResolveAll returns the named
            // registrations, which here are the three above.
            container.RegisterFactory(c => c.ResolveAll<IMessageHandler>());
            container.RegisterFactory(c => c.ResolveAll<ITopicHandler>());

            // One DefaultSubscriptionsHandler lives for the container's lifetime, and it is the
            // instance that ConfigureMessaging subscribes to the messenger.
            container.RegisterType<ISubscriptionsHandler, DefaultSubscriptionsHandler>(new ContainerControlledLifetimeManager());

            log.TraceEnd();
        }

        private void ConfigureConfigurationProvider(IUnityContainer container)
        {
            var configurationManager = container.Resolve<IConfigurationManager>();
            // Whichever branch the toggle picks, the settings data provider reads from this one
            // connection string.
            var databaseConnectionString = configurationManager.GetConnectionString("DeviceDatabaseConnection");

            if (FeatureToggles.IsEnabled("SettingsCache"))
            {
                container.RegisterInstance(new ConfigurationCacheProviderConfig {ServiceName = ConfigSectionName});
                container.RegisterType<IConfigurationCacheProvider, ConfigurationCacheProvider>(new ContainerControlledLifetimeManager());
                // Each resolve creates a new CachingConfigurationProvider, and all of them share
                // the singleton cache provider keyed to the "signalr" section.
                container.RegisterFactory<IConfigurationProvider>(c => new CachingConfigurationProvider(c.Resolve<IConfigurationCacheProvider>(), new SettingsDataProvider(databaseConnectionString)), new PerResolveLifetimeManager());
            }
            else
            {
                container.RegisterFactory<IConfigurationProvider>(c => new DefaultConfigurationProvider(new SettingsDataProvider(databaseConnectionString)), new PerResolveLifetimeManager());
            }
            // Each resolve reads SignalRConfiguration through the provider, so a consumer built
            // once, such as ClientHolderFactory, keeps the values it received when it was
            // constructed.
            container.RegisterFactory( c => c.Resolve<IConfigurationProvider>().ReadConfiguration<SignalRConfiguration>(), new PerResolveLifetimeManager());
        }

        protected override void ConfigureMiddleware(IApplicationBuilder appBuilder)
        {
            log.TraceBegin();

            log.Debug("Configuring SignalR Service");
            var clientCredentialsProvider = Container.Resolve<IClientCredentialsProvider>();
            // Added before the base middleware, so the password check runs earlier in the pipeline
            // than anything the base adds.
            appBuilder.UseMiddleware<ShortTermPasswordAuthorizationMiddleware>(clientCredentialsProvider);

            base.ConfigureMiddleware(appBuilder);

            log.TraceEnd();
        }

        protected override void ConfigureEndpoints(IApplicationBuilder appBuilder)
        {
            appBuilder.UseEndpoints(endpoints =>
            {
                endpoints.MapHub<LiveDataHub>("/liveDataHub");
            });
            
            base.ConfigureEndpoints(appBuilder);
        }

        public override void ConfigureServicesWithUnity(IServiceCollection services, IUnityContainer unityContainer)
        {
            log.TraceBegin();
            
            services.AddSignalR();
            // A Unity-backed service provider is built only to fetch the SignalR hub context.
            // Registering that instance lets Unity pass it to the topic handlers, which receive it
            // wrapped in Lazy.
            var serviceProvider = services.BuildServiceProvider(unityContainer);
            var hubContext = serviceProvider.GetService<IHubContext<LiveDataHub>>();
            unityContainer.RegisterInstance(hubContext);

            base.ConfigureServicesWithUnity(services, unityContainer);
            
            log.TraceEnd();
        }

        protected override void ConfigureMessaging()
        {
            log.TraceBegin();

            log.Debug("Configuring SignalR Messaging");

            var messenger = Container.Resolve<IMessenger>();
            Container.Resolve<ISubscriptionsHandler>().Subscribe(messenger);

            if (FeatureToggles.IsEnabled("SettingsCache"))
            {
                // Updated and deleted messages for this section both pass the message to
                // HandleDataSourceChanged and answer Ok. Resolving the cache provider per message
                // returns the container-controlled singleton.
                messenger.Subscribe<ConfigurationUpdatedMessage>(MessageNames.Configurations.Updated(ConfigSectionName),
                    message =>
                    {
                        var configurationCacheProvider = Container.Resolve<IConfigurationCacheProvider>();
                        configurationCacheProvider.HandleDataSourceChanged(message);
                        return ResponseStatus.Ok;
                    });
                messenger.Subscribe<ConfigurationUpdatedMessage>(MessageNames.Configurations.Deleted(ConfigSectionName),
                    message =>
                    {
                        var configurationCacheProvider = Container.Resolve<IConfigurationCacheProvider>();
                        configurationCacheProvider.HandleDataSourceChanged(message);
                        return ResponseStatus.Ok;
                    });
            }

            log.TraceEnd();
        }

        public override bool HasPublicApi => false;
    }
}
