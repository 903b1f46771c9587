/*
 * Wraps an IServiceCollection so callers can register singleton, transient and keyed ("named")
 * services through one object, and resolve services from a provider they pass in. The constructor
 * first sends the collection through Decorate, so every registration goes to the decorator stored
 * for that collection rather than to the raw collection. Registration methods forward directly to
 * the Microsoft.Extensions.DependencyInjection extension methods. Resolve methods reject a null
 * provider and then delegate to it. The wrapper keeps no provider of its own, so each resolve call
 * needs one that the caller has already built.
 */
using Microsoft.Extensions.DependencyInjection;
using Dratavo.DependencyInjection.Abstractions;

namespace Dratavo.DependencyInjection.Implementation
{
    [Obsolete("Use Microsoft.Extensions.Hosting.Host or Microsoft.Extensions.DependencyInjection.ServiceProvider")]
    public class ContainerWrapper : IContainerWrapper
    {
        /// <summary>
        /// Holds the collection returned by Decorate, not the instance passed to the constructor;
        /// every Add method writes here.
        /// </summary>
        private readonly IServiceCollection _serviceCollection;

        /// <exception cref="ArgumentNullException"></exception>
        [Obsolete]
        public ContainerWrapper(IServiceCollection serviceCollection) : this(serviceCollection, ApplicationHostType.BackgroundService)
        {
        }

        /// <exception cref="ArgumentNullException"></exception>
        [Obsolete]
        public ContainerWrapper(IServiceCollection serviceCollection, ApplicationHostType hostType)
        {
            // The ?. lets a null collection skip Decorate and reach the throw. An existing
            // decorator is returned unchanged, and two wrappers over the same raw collection share
            // one decorator through the weak table in ServiceCollectionExtensions.
            _serviceCollection = serviceCollection?.Decorate()
                ?? throw new ArgumentNullException(nameof(serviceCollection));
            // Only stored here; the one-argument constructor supplies BackgroundService, and
            // nothing in this class reads the value.
            HostType = hostType;
        }

        [Obsolete]
        public ApplicationHostType HostType { get; }

        [Obsolete]
        public void AddSingleton<TService>(TService implementationInstance)
            where TService : class
            => _serviceCollection.AddSingleton(implementationInstance);

        [Obsolete]
        public void AddSingleton(Type serviceType, object implementationInstance)
            => _serviceCollection.AddSingleton(serviceType, implementationInstance);

        [Obsolete]
        public void AddSingleton(Type serviceType)
            => _serviceCollection.AddSingleton(serviceType);

        [Obsolete]
        public void AddSingleton<TService>()
            where TService : class
            => _serviceCollection.AddSingleton<TService>();

        [Obsolete]
        public void AddSingleton(Type serviceType, Type implementationType)
            => _serviceCollection.AddSingleton(serviceType, implementationType);

        [Obsolete]
        public void AddSingleton<TService, TImplementation>()
            where TService : class
            where TImplementation : class, TService
            => _serviceCollection.AddSingleton<TService, TImplementation>();

        /// <summary>
        /// Passing typeof(TService) selects the non-generic AddSingleton(Type,
        /// Func&lt;IServiceProvider, object&gt;) overload, so the factory result is registered as
        /// an object under TService.
        /// </summary>
        [Obsolete]
        public void AddSingleton<TService>(Func<IServiceProvider, TService> implementationFactory)
            where TService : class
            => _serviceCollection.AddSingleton(typeof(TService), implementationFactory);

        /// <summary>
        /// The service is registered under TService while the factory builds TImplementation. The
        /// Func&lt;IServiceProvider, TImplementation&gt; fits the Func&lt;IServiceProvider,
        /// object&gt; parameter by delegate covariance, which the class constraint on
        /// TImplementation allows.
        /// </summary>
        [Obsolete]
        public void AddSingleton<TService, TImplementation>(Func<IServiceProvider, TImplementation> implementationFactory)
            where TService : class
            where TImplementation : class, TService
            => _serviceCollection.AddSingleton(typeof(TService), implementationFactory);

        [Obsolete]
        public void AddTransient(Type serviceType, Type implementationType)
            => _serviceCollection.AddTransient(serviceType, implementationType);

        [Obsolete]
        public void AddTransient<TService, TImplementation>()
            where TService : class
            where TImplementation : class, TService
            => _serviceCollection.AddTransient<TService, TImplementation>();

        [Obsolete]
        public void AddTransient(Type serviceType)
            => _serviceCollection.AddTransient(serviceType);

        [Obsolete]
        public void AddTransient<TService>()
            where TService : class
            => _serviceCollection.AddTransient<TService>();

        /// <summary>
        /// Same as the singleton factory overload, but the factory runs on every resolution instead
        /// of once.
        /// </summary>
        [Obsolete]
        public void AddTransient<TService>(Func<IServiceProvider, TService> implementationFactory)
            where TService : class
            => _serviceCollection.AddTransient(typeof(TService), implementationFactory);

        /// <summary>
        /// Registered under TService while producing TImplementation, using the same covariance as
        /// the singleton version.
        /// </summary>
        [Obsolete]
        public void AddTransient<TService, TImplementation>(Func<IServiceProvider, TImplementation> implementationFactory)
            where TService : class
            where TImplementation : class, TService
            => _serviceCollection.AddTransient(typeof(TService), implementationFactory);

        /// <summary>
        /// The name becomes the service key, so a later lookup must use GetKeyedService with an
        /// equal string.
        /// </summary>
        [Obsolete("Use Microsoft's AddKeyedSingleton")]
        public void AddNamedSingleton<TService, TImplementation>(string name)
            where TService : class
            where TImplementation : class, TService
            => _serviceCollection.AddKeyedSingleton<TService, TImplementation>(name);

        /// <summary>
        /// A keyed factory receives (provider, key). The lambda drops the key, so the caller's
        /// factory never sees the name it was registered under.
        /// </summary>
        [Obsolete("Use Microsoft's AddKeyedSingleton")]
        public void AddNamedSingleton<TService, TImplementation>(string name, Func<IServiceProvider, TImplementation> implementationFactory)
            where TService : class
            where TImplementation : class, TService
            => _serviceCollection.AddKeyedSingleton<TService, TImplementation>(name, (sp, _) => implementationFactory(sp));

        /// <summary>
        /// Keyed transient registration; a new TImplementation is built for each lookup by this
        /// name.
        /// </summary>
        [Obsolete("Use Microsoft's AddKeyedTransient")]
        public void AddNamedTransient<TService, TImplementation>(string name)
            where TService : class
            where TImplementation : class, TService
            => _serviceCollection.AddKeyedTransient<TService, TImplementation>(name);

        /// <summary>
        /// As with the named singleton factory, the key argument is discarded before the caller's
        /// factory is invoked.
        /// </summary>
        [Obsolete("Use Microsoft's AddKeyedTransient")]
        public void AddNamedTransient<TService, TImplementation>(string name, Func<IServiceProvider, TImplementation> implementationFactory)
            where TService : class
            where TImplementation : class, TService
            => _serviceCollection.AddKeyedTransient<TService, TImplementation>(name, (sp, _) => implementationFactory(sp));

        /// <exception cref="ArgumentNullException"></exception>
        [Obsolete]
        public T GetService<T>(IServiceProvider provider)
            => provider is not null
                ? (T)provider.GetService(typeof(T))
                : throw new ArgumentNullException(nameof(provider));

        /// <exception cref="ArgumentNullException"></exception>
        /// <exception cref="InvalidOperationException"></exception>
        [Obsolete]
        public object GetRequiredService(IServiceProvider provider, Type serviceType)
        {
            // Checked explicitly because both branches below dereference the provider.
            if (provider is null)
            {
                throw new ArgumentNullException(nameof(provider));
            }

            // A provider that implements ISupportRequiredService handles the missing case itself.
            // For any other provider, a null from GetService becomes an InvalidOperationException
            // naming the requested type.
            return provider is ISupportRequiredService supportRequired
                ? supportRequired.GetRequiredService(serviceType)
                : provider.GetService(serviceType) ?? throw new InvalidOperationException("There is no service of type " + serviceType.FullName);
        }

        /// <exception cref="ArgumentNullException"></exception>
        [Obsolete]
        public T GetRequiredService<T>(IServiceProvider provider) where T : notnull
            => provider is not null
                ? (T)provider.GetRequiredService(typeof(T))
                : throw new ArgumentNullException(nameof(provider));

        /// <exception cref="ArgumentNullException"></exception>
        [Obsolete]
        public IEnumerable<T> GetServices<T>(IServiceProvider provider) where T : notnull
            => provider is not null
                ? provider.GetRequiredService<IEnumerable<T>>()
                : throw new ArgumentNullException(nameof(provider));

        /// <exception cref="ArgumentNullException"></exception>
        [Obsolete]
        public IEnumerable<object> GetServices(IServiceProvider provider, Type serviceType)
            => provider is not null
                ? (IEnumerable<object>)provider.GetRequiredService(typeof(IEnumerable<>).MakeGenericType(serviceType))
                : throw new ArgumentNullException(nameof(provider));
    }
}
