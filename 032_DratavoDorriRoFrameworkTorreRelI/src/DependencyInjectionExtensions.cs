using Dratavo.DorriRo.Framework.TorreRel.Implementation.Providers;
using Dratavo.DorriRo.Framework.TorreRel.Implementation.Services;
using Unity;
using Unity.Lifetime;

namespace Dratavo.DorriRo.Framework.TorreRel.Implementation
{
    /// <summary>
    /// Extension methods for registering TorreRel integration services in the dependency injection container.
    /// </summary>
    public static class DependencyInjectionExtensions
    {
        /// <summary>
        /// Adds TorreRel integration services to the specified Unity container.
        /// </summary>
        /// <param name="container"><see cref="IUnityContainer"/> to register the services.</param>
        public static void AddTorreRelIntegration(this IUnityContainer container)
        {
            // Registered without a lifetime manager, so each resolve builds a new provider
            // instance.
            container.RegisterType<ITorreRelIngrationProvider, TorreRelIntegrationProvider>();
            container.RegisterType<ITorreRelClientProvider, TorreRelClientProvider>();
            // ContainerControlledLifetimeManager makes the container create one handler on first
            // resolve and return that same instance afterwards, so configuration state is shared
            // by every consumer.
            container.RegisterType(typeof(ITorreRelConfigurationHandler), typeof(TorreRelConfigurationHandler), new ContainerControlledLifetimeManager());
        }
    }
}
