namespace Dratavo.DorriRo.LiveSupport.Integration.Xds
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.Security.Claims;
    using System.Threading.Tasks;
    using MediatR;
    using log4net;
    using Microsoft.AspNetCore.Builder;
    using Microsoft.AspNetCore.Http;
    using Microsoft.Extensions.DependencyInjection;
    using Dratavo.DorriRo.Framework.Core.Configuration;
    using Dratavo.DorriRo.Framework.Core.Cryptography;
    using Dratavo.DorriRo.Framework.Configuration;
    using Dratavo.DorriRo.Framework.Configuration.Database;
    using Dratavo.DorriRo.Framework.Configuration.Database.Interface;
    using Dratavo.DorriRo.Framework.Configuration.Providers;
    using Dratavo.DorriRo.Framework.Messaging;
    using Dratavo.DorriRo.Framework.Security.Extensions;
    using Dratavo.DorriRo.Framework.SelfHost;
    using Dratavo.DorriRo.LiveSupport.Host.Common;
    using Dratavo.DorriRo.LiveSupport.InterServerMessaging;
    using Dratavo.DorriRo.LiveSupport.Share.Settings;
    using Dratavo.DorriRo.LiveSupport.Integration.Common;
    using Dratavo.DorriRo.LiveSupport.Integration.Xds.Controllers;
    using Dratavo.DorriRo.LiveSupport.Integration.Xds.Interfaces;
    using Dratavo.DorriRo.LiveSupport.Integration.Xds.Middlewares;
    using Dratavo.DorriRo.LiveSupport.Integration.Xds.Services;
    using Dratavo.DorriRo.LiveSupport.Integration.Xds.Providers;
    using Dratavo.DorriRo.LiveSupport.SignalingService.Common.Interfaces;
    using Dratavo.DorriRo.LiveSupport.SupportRequestService.Implementation.Interfaces;
    using Unity;
    using Unity.Injection;
    using Unity.Lifetime;
    using Dratavo.DorriRo.Framework.Security;
    using Dratavo.DorriRo.LiveSupport.AccessControl.Implementation;
    using Dratavo.DorriRo.LiveSupport.AccessControl.Abstractions.Configurations;
    using Dratavo.DorriRo.Framework.Client.Providers;
    using Dratavo.DorriRo.Framework.CommConnections.Common;
    using Dratavo.DorriRo.Framework.CommConnections.DsClient;
    using Dratavo.DorriRo.LiveSupport.ParticipantService.Abstractions.Interfaces;
    
    
    /// <summary>
    /// Class Startup.
    /// Implements the <see cref="Dratavo.DorriRo.Framework.SelfHost.ServiceStartup" />
    /// </summary>
    /// <seealso cref="Dratavo.DorriRo.Framework.SelfHost.ServiceStartup" />
    /// <inheritdoc />
    public class Startup : ServiceStartup
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(Startup));
    
        /// <summary>
        /// The Unity container
        /// </summary>
        private IUnityContainer? container;

        /// <inheritdoc/>
        public override void ConfigureServicesWithUnity(IServiceCollection services, IUnityContainer unityContainer)
        {
            this.container = unityContainer.Parent; // Not using base.Container as Startup.Container is not set at this point
            var configurationManager = unityContainer.Resolve<IConfigurationManager>();
            var chatConnectionString = configurationManager.GetConnectionString("ChatDatabaseConnection");
            var systemConnectionString = configurationManager.GetConnectionString("SystemDatabaseConnection");
        
            services.AddMediatR(config => config.RegisterServicesFromAssembly(typeof(Startup).Assembly));
            
            services.AddChatAccessControlService<XdsChatAccessControlService>(() =>
            {
                var chatConfig = ChatIntegrationConfig.GetConfiguration(refreshCache: false);
                
                return Task.FromResult(
                    new Dratavo.DorriRo.LiveSupport.AccessControl.Abstractions.Configurations.ChatConfiguration
                    {
                        IsAdhocEnabled = chatConfig.IsAdhocEnabled,
                        IsSupportRequestEnabled = chatConfig.IsSupportRequestEnabled,
                    });
            });
            
            RegisterServiceDependencies(services, chatConnectionString);  
        
            //*** Framework extensions
            services.AddSingleton<IReadOnlyHostProvider>(c => unityContainer.Resolve<IReadOnlyHostProvider>());
            services.AddSingleton<IConnectionValidator>(c => unityContainer.Resolve<IConnectionValidator>());
            
            services.AddChatDependencies(chatConnectionString, SignalingServerType.Xds);
            
            //*** Participant service extensions
            services.AddScoped<IExternalParticipantSearchService, XdsParticipantSearchService>();
            
            RegisterSupportRequestServiceDependencies(services, systemConnectionString);
            base.ConfigureServicesWithUnity(services, unityContainer);
        }
        
        /// <inheritdoc/>
        protected override void RegisterTypes(IUnityContainer container)
        {
            container.RegisterFactory<Guid?>("UserInfoPublicId", (c) =>
            {
                var claimsIdentity = c.Resolve<ClaimsIdentity>();
                return claimsIdentity.HasUserInfoPublicId() ? claimsIdentity.GetUserInfoPublicId(): null;
            });
            
            container.RegisterFactory<bool?>("IsAnonymous", c =>
            {
                return c.Resolve<ClaimsIdentity>().HasAssumeRoleClaim();
            });
            
            container.RegisterType<IConfigurationProvider, DefaultConfigurationProvider>(
                new PerResolveLifetimeManager(),
                new InjectionConstructor(new ResolvedParameter<Dratavo.DorriRo.Framework.Configuration.Database.Interface.ISettingsDataProvider>(),
                    new InjectionParameter<IEncryptionKey>(null),
                    new ResolvedParameter<int?>("GroupId"),
                    new ResolvedParameter<Guid?>("UserInfoPublicId"),
                    new ResolvedParameter<bool?>("IsAnonymous")
                ));
            
            container.RegisterFactory<System.Security.Principal.IPrincipal>(
                (c) => c.Resolve<IHttpContextAccessor>()?.HttpContext?.User);
            
            container.RegisterMellerexControllers();
        
            container.RegisterType<ChatIntegrationController>();
            container.RegisterType<ChatConfigurationController>();
            
            base.RegisterTypes(container);
        }
        
        /// <inheritdoc/>
        protected override void ConfigurePostAuthenticationMiddleware(IApplicationBuilder appBuilder)
        {
            base.ConfigurePostAuthenticationMiddleware(appBuilder);
            appBuilder.MellerexConfigurePostAuthenticationMiddleware();
            appBuilder.UseMiddleware<StartChatMiddleware>();

            var scopedProvider = appBuilder.ApplicationServices.GetRequiredService<IServiceScopeFactory>().CreateScope().ServiceProvider;
            RegisterService<IMellerexServerIdProvider>(scopedProvider, container);
            RegisterService<IInterMellerexServerManager>(scopedProvider, container);
            RegisterService<IInterMellerexMessageHandler>(scopedProvider, container);
            RegisterService<IChatIntegrationService>(scopedProvider, container);
            RegisterService<IParticipantAnonymizationService>(scopedProvider, container);
            RegisterService<IParticipantService>(scopedProvider, container);
            RegisterService<IChatConfigurationService>(scopedProvider, container);
            RegisterService<Lazy<IChatConfigurationHandler>>(scopedProvider, container);
        }
        
        /// <inheritdoc/>
        protected override void ConfigureMessaging()
        {
            var messageService = this.Container.Resolve<IMessenger>();
            messageService.Subscribe<LicenseUpdateNotification>("Account.License.Activated", value => HandleLicenseUpdateNotifications(value));
            messageService.Subscribe<LicenseUpdateNotification>("Account.License.Updated", value => HandleLicenseUpdateNotifications(value));
        
            Logger.Info("Mellerex Startup: Registered message notification handlers");
        }
        
        private ResponseStatus HandleLicenseUpdateNotifications(IMessage<LicenseUpdateNotification> message)
        {
            try
            {
                var chatIntegrationService = this.Container.Resolve<IChatIntegrationService>();
                chatIntegrationService.ConfigureMcLicense(message.TypedContent);
                return ResponseStatus.Success;
            }
            catch
            {
                return ResponseStatus.Failed;
            }
        }
        
        private static void RegisterServiceDependencies(IServiceCollection services, string connectionString)
        {
            services.AddSingleton<IChatIntegrationService, ChatIntegrationService>();
            services.AddSingleton<IChatConfigurationHandler, ChatConfigurationHandler>();
            
            services.AddTransient<Lazy<ISupportRequestService>>(provider => new Lazy<ISupportRequestService>(() =>
                provider.GetService<ISupportRequestService>()));
            services.AddSingleton((provider) => new Lazy<IChatConfigurationHandler>(() =>
                provider.GetService<IChatConfigurationHandler>()));
            services.AddSingleton<ISignalingServerInfoProvider, SignalingServerIdProvider>();
            
            services.AddTransient<IMaintenanceDataProvider>(_ => new MaintenanceDataProvider(connectionString));
            services.AddTransient<IMaintenanceService, MaintenanceService>();
            services.AddTransient<IEventDispatcher, EventDispatcher>();
        
            services.AddTransient<IParticipantPreferenceService, XdsParticipantPreferenceService>();
        
            services.AddHostedService<MaintenanceBackgroundService>();
            services.AddHostedService<ChatConfigurationBackgroundService>();
        }
        /// <summary>
        /// Registers a service from the provided service provider to the Unity container.
        /// This method bridges the dependency injection gap between IServiceProvider 
        /// and Unity container by registering a factory method that resolves the service from the service provider.
        /// </summary>
        /// <typeparam name="T">The type of service to register.</typeparam>
        /// <param name="serviceProvider">The service provider containing the service to be registered.</param>
        /// <param name="container">The Unity container where the service will be registered.</param>
        private static void RegisterService<T>(IServiceProvider serviceProvider, IUnityContainer container)
        {
            container.RegisterFactory<T>((_) => serviceProvider.GetService<T>());
        }
        
        private static void RegisterSupportRequestServiceDependencies(IServiceCollection services, string supportRequestServiceConnectionString)
        {
            services.AddSingleton<IDsClientCertificateDataProvider>(new DsClientCertificateDataProvider(supportRequestServiceConnectionString));
            services.AddSingleton<IDsClientCertificateProvider, DsClientCertificateProvider>();
            services.AddHostedService<DsClientCertificateAutoUpdateService>();
        }
        
        /// <inheritdoc/>
        public override string ConfigSectionName
        {
            get { return "chat"; }
        }
        
        /// <inheritdoc/>
        public override bool UseDependencyResolver
        {
            get
            {
                return true;
            }
        }
    }
}
