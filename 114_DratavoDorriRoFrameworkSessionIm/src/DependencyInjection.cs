/*
 * Registers the session implementation in a Unity container: the clients and session data
 * providers, a date-time provider, the MobiControl token provider factory and the session service.
 * The session encryption key is resolved once, during registration, so IEncryptionManager must
 * already be registered before AddSessionService runs, and a failure to get the key surfaces here
 * rather than at first use. That single key object is injected into both the factory and the
 * session service.
 */
using Dratavo.DorriRo.Framework.Client.Providers;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Framework.Core.Cryptography;
using Dratavo.DorriRo.Framework.DataAccess;
using Dratavo.DorriRo.Framework.DataAccess.Providers.Ado;
using Dratavo.DorriRo.Framework.MobiControl;
using Dratavo.DorriRo.Framework.Security.Models;
using Dratavo.DorriRo.Framework.Session.Implementation.Providers;
using Dratavo.DorriRo.Framework.Session.Implementation.Providers.Ado;
using Dratavo.DorriRo.Framework.Session.Implementation.Services;
using Dratavo.DorriRo.Framework.Session.Services;
using Dratavo.DorriRo.Framework.TorreRel;
using Unity;
using Unity.Injection;
using Unity.Lifetime;

namespace Dratavo.DorriRo.Framework.Session.Implementation
{
    /// <summary>
    /// Registers all services in the current assembly.
    /// </summary>
    public static class DependencyInjection
    {
        /// <summary>
        /// Register all services in the current assembly.
        /// </summary>
        /// <param name="container">The container to register the types.</param>
        public static void AddSessionService(this IUnityContainer container)
        {
            // Register the data provider
            container.RegisterType<IClientsDataProvider, ClientsDataProvider>(
                new InjectionConstructor(new ResolvedParameter<string>("SystemDatabaseConnection")));
            // Like the clients provider, the session provider gets its connection string from a
            // named string registration, so a string must be registered under that name or
            // resolving either provider fails.
            container.RegisterType<ISessionDataProvider, SessionDataProvider>(
                new InjectionConstructor(new ResolvedParameter<string>("SystemDatabaseConnection")));

            // Register utility services.
            container.RegisterType<IDateTimeProvider, DateTimeProvider>();
            // Cryptography.
            var encryptionKey = container.Resolve<IEncryptionManager>()
                .GetEncryptionKey(EncryptionKeyName.SessionKeyVersion1);

            // No lifetime manager is given here, so Unity builds a new factory on each resolve,
            // while the session service below uses ContainerControlledLifetimeManager and stays
            // one instance per container.
            container.RegisterType<IMobiControlTokenProviderFactory, MobiControlTokenProviderFactory>(
                new InjectionConstructor(
                    new ResolvedParameter<ITorreRelConfigurationHandler>(),
                    new ResolvedParameter<IMobiControlClientProvider>(),
                    new ResolvedParameter<IClientsDataProvider>(),
                    new InjectionParameter<IEncryptionKey>(encryptionKey)));
            // Register the SessionService.
            container.RegisterType<ISessionService, SessionService>(
                new ContainerControlledLifetimeManager(),
                new InjectionConstructor(
                    new ResolvedParameter<OAuthConfigSection>(),
                    new ResolvedParameter<ISessionDataProvider>(),
                    new ResolvedParameter<IMobiControlClientProvider>(),
                    new ResolvedParameter<IReadOnlyHostProvider>(),
                    new ResolvedParameter<IMobiControlTokenProviderFactory>(),
                    new InjectionParameter<IEncryptionKey>(encryptionKey),
                    new ResolvedParameter<IDateTimeProvider>()));
        }
    }
}
