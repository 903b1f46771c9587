/*
 * Resolves services of type T by string name through keyed lookups. It lists all services of T
 * only when the type's metadata allows duplicate registration.
 */
using Microsoft.Extensions.DependencyInjection;
using Dratavo.DependencyInjection.Abstractions;

namespace Dratavo.DependencyInjection.Implementation
{
    [Obsolete]
    internal sealed class NamedDependencyProvider<T> : INamedDependencyProvider<T>
    {
        private readonly IServiceProvider _serviceProvider;
        private readonly ServiceCollectionMetadata _serviceCollectionMetadata;

        public NamedDependencyProvider(IServiceProvider serviceProvider, ServiceCollectionMetadata serviceCollectionMetadata)
        {
            _serviceProvider = serviceProvider;
            _serviceCollectionMetadata = serviceCollectionMetadata;
        }

        /// <summary>
        /// GetKeyedService returns null for an unknown name; that null becomes a
        /// KeyNotFoundException carrying both the name and the abstraction type.
        /// </summary>
        T INamedDependencyProvider<T>.Get(string name)
            => _serviceProvider.GetKeyedService<T>(name) ?? throw new KeyNotFoundException("Implementation type with a Key " + name + " not registered for the abstraction " + typeof(T).FullName);

        /// <summary>
        /// A null configuration and a false flag both throw. Only an explicit true returns the
        /// non-keyed enumerable of T.
        /// </summary>
        IEnumerable<T> INamedDependencyProvider<T>.GetAll()
            => _serviceCollectionMetadata.GetConfiguration(typeof(T))?.AllowDuplicateRegistration != true
                ? throw new InvalidOperationException($"The {nameof(ServiceTypeConfiguration)} for {typeof(T).FullName} does not allow multiple registration.")
                : _serviceProvider.GetServices<T>();
    }
}
