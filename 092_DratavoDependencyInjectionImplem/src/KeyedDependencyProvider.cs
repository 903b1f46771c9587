/*
 * Exposes keyed services of one type as a read-only dictionary whose lookups go straight to the
 * service provider. The indexer resolves a required keyed service and TryGetValue resolves an
 * optional one. Keys, ContainsKey and enumeration throw NotSupportedException, so there is no way
 * to list the keys. Values works only when the type's metadata permits duplicate registration.
 */
using System.Collections;
using System.Diagnostics.CodeAnalysis;
using Microsoft.Extensions.DependencyInjection;

namespace Dratavo.DependencyInjection.Implementation
{
    internal class KeyedDependencyProvider<TKey, TService> : IReadOnlyDictionary<TKey, TService>
    {
        private readonly IServiceProvider _serviceProvider;
        private readonly ServiceCollectionMetadata _serviceCollectionMetadata;

        public KeyedDependencyProvider(IServiceProvider serviceProvider, ServiceCollectionMetadata serviceCollectionMetadata)
        {
            _serviceProvider = serviceProvider;
            _serviceCollectionMetadata = serviceCollectionMetadata;
        }

        /// <summary>
        /// An unregistered key makes GetRequiredKeyedService throw, unlike TryGetValue.
        /// </summary>
        public TService this[TKey key]
            => _serviceProvider.GetRequiredKeyedService<TService>(key);

        /// <summary>
        /// Counts the non-keyed services of TService rather than keyed entries, so it need not
        /// match the number of keys in use.
        /// </summary>
        public int Count
            => _serviceProvider.GetServices<TService>().Count();

        IEnumerable<TKey> IReadOnlyDictionary<TKey, TService>.Keys
            => throw new NotSupportedException();

        /// <summary>
        /// A missing configuration (null) is treated like false: only an explicit
        /// AllowDuplicateRegistration of true returns the services.
        /// </summary>
        IEnumerable<TService> IReadOnlyDictionary<TKey, TService>.Values
            => _serviceCollectionMetadata.GetConfiguration(typeof(TService))?.AllowDuplicateRegistration != true
                ? throw new InvalidOperationException($"The {nameof(ServiceTypeConfiguration)} for {typeof(TService).FullName} does not allow multiple registration.")
                : _serviceProvider.GetServices<TService>();

        public bool ContainsKey(TKey key)
            => throw new NotSupportedException("Use TryGetValue instead");

        public IEnumerator<KeyValuePair<TKey, TService>> GetEnumerator()
            => throw new NotSupportedException();

        public bool TryGetValue(TKey key, [MaybeNullWhen(false)] out TService value)
        {
            // A key that resolves to null is reported as absent, the same as an unregistered key.
            value = _serviceProvider.GetKeyedService<TService>(key);
            return value is not null;
        }

        IEnumerator IEnumerable.GetEnumerator()
            => throw new NotSupportedException();
    }
}
