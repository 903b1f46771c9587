/*
 * Attaches extra data to Microsoft service collections and descriptors without changing those
 * types, and switches a collection between immediate validation and validation when the provider
 * is built. Two ConditionalWeakTables hold this state: one maps each collection to its single
 * decorator, the other maps each descriptor to a ServiceDescriptorExtra. Each entry lives only as
 * long as its key object. EnforceDratavoDependencyInjection decorates the collection if needed and
 * then makes it read-only. The OnBuild variant requires the caller to pass a decorator it already
 * holds.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Dratavo.DependencyInjection.Implementation
{
    /// <summary>
    /// Auto enforcements for Microsoft services
    /// </summary>
    public static class ServiceCollectionExtensions
    {
        /// <summary>
        /// Keyed by the raw collection, so Decorate called twice on the same collection returns the
        /// same decorator.
        /// </summary>
        internal static readonly ConditionalWeakTable<IServiceCollection, ServiceCollectionDecorator> _decorators = new();
        /// <summary>
        /// A descriptor with no entry here has no extra data, and TryGetExtra returns null for it.
        /// </summary>
        private static readonly ConditionalWeakTable<ServiceDescriptor, ServiceDescriptorExtra> _desciptorsExtraProperties = new();

        internal static ServiceDescriptor SetExtra(this ServiceDescriptor serviceDescriptor,
                                        AutomaticServiceType? type = null,
                                        object? originalKey = null,
                                        int? originalIndex = null)
        {
            // GetOrCreateValue adds an empty extra on first use. A null argument leaves the
            // existing field as it is, so SetExtra can set a field but never clear one.
            ServiceDescriptorExtra extra = _desciptorsExtraProperties.GetOrCreateValue(serviceDescriptor);
            if (type is not null)
            {
                extra.AutomaticServiceType = type;
            }
            if (originalKey is not null)
            {
                extra.OriginalKey = originalKey;
            }
            if (originalIndex is not null)
            {
                extra.OriginalIndex = originalIndex;
            }

            return serviceDescriptor;
        }

        /// <summary>
        /// Mark the current decriptor as pointing to the original one.
        /// Used to create multiple registration for the same service (for keyed, enumerable and more)
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static ServiceDescriptor PointsTo(this ServiceDescriptor serviceDescriptor, ServiceDescriptor original, int? originalIndex = null)
        {
            // The original may have no extra at all, in which case every copied field below is
            // null.
            ServiceDescriptorExtra? originalExtra = original.TryGetExtra();
            ServiceDescriptorExtra extra = _desciptorsExtraProperties.GetOrCreateValue(serviceDescriptor);
            // Unlike SetExtra, all fields are overwritten, including with null, so earlier values
            // on this descriptor are lost.
            extra.AutomaticServiceType = originalExtra?.AutomaticServiceType;
            extra.OriginalKey = originalExtra?.OriginalKey;
            // An explicit originalIndex wins over the original's own index.
            extra.OriginalIndex = originalIndex ?? originalExtra?.OriginalIndex;
            // The depth grows by one per hop. Pointing at an original with no extra gives 1;
            // pointing at a descriptor of depth 1 gives 2.
            extra.PointsToDepth = 1 + (originalExtra?.PointsToDepth ?? 0);

            return serviceDescriptor;
        }

        internal static ServiceDescriptorExtra? TryGetExtra(this ServiceDescriptor? serviceDescriptor)
        {
            if (serviceDescriptor is null)
            {
                return null;
            }

            _desciptorsExtraProperties.TryGetValue(serviceDescriptor, out ServiceDescriptorExtra? extra);
            return extra;
        }

        internal static AutomaticServiceType GetAutomaticServiceType(this ServiceDescriptor? serviceDescriptor)
            => serviceDescriptor.TryGetExtra()?.AutomaticServiceType ?? AutomaticServiceType.None;

        /// <summary>
        /// Applies Dratavo enforcements when ServiceProvider is built (see https://docs.microsoft.com/en-us/dotnet/api/microsoft.extensions.dependencyinjection.serviceprovider)
        /// or an <see cref="IContainerWrapper"/> is created.
        /// Validations include:
        /// - Service descriptor was decorated
        /// - MultipleRegistration
        /// - Enumerable / IReadOnlyCollection
        /// - IReadOnlyDictionary
        /// - OptionsAttribute
        /// - AutomaticOptions
        /// </summary>
        public static void EnforceDratavoDependencyInjectionOnBuild(this IServiceCollection services)
        {
            if (services is null)
                throw new ArgumentNullException(nameof(services));

            // Only the decorator instance itself is accepted. Passing the raw collection throws
            // even if it was decorated before, because the weak table is not consulted here.
            if (services is ServiceCollectionDecorator decorator)
                decorator.ImmediateValidation = false;
            else
                throw new Exception($"Enforcements cannot be delayed to {nameof(ServiceProvider)} build because it is not decorated");
        }

        /// <summary>
        /// Forwards with no configuration and no read-only action, so a non-standard collection
        /// type ends in the InvalidOperationException from MakeReadOnly.
        /// </summary>
        public static void EnforceDratavoDependencyInjection(this IServiceCollection services)
            => EnforceDratavoDependencyInjection(services, null, null);

        /// <summary>
        /// For a non-decorator, Decorate returns the stored decorator or a new one with immediate
        /// validation, so the cast holds.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static void Dump(this IServiceCollection services)
            => (services as ServiceCollectionDecorator ?? (ServiceCollectionDecorator)services.Decorate()).DumpServices();

        /// <summary>
        /// Applies Dratavo enforcements on the service itself (adding) not on build.
        /// See validations listed at EnforceDratavoDependencyInjectionOnBuild(IServiceCollection)
        /// </summary>
        public static void EnforceDratavoDependencyInjection(this IServiceCollection services,
                                                          IConfiguration? configuration = null,
                                                          Action? makeReadOnly = null)
        {
            if (services is null)
                throw new ArgumentNullException(nameof(services));

            // On a raw collection, the method calls itself on the decorator, which sets immediate
            // validation and makes the decorator read-only. MakeReadOnly below then runs again on
            // the raw collection.
            if (services is ServiceCollectionDecorator decorator)
                decorator.ImmediateValidation = true;
            else
                Decorate(services, configuration).EnforceDratavoDependencyInjection(configuration, makeReadOnly);

            MakeReadOnly(services, makeReadOnly);
        }

        /// <summary>
        /// Uses one of three routes: a standard ServiceCollection uses its own MakeReadOnly; a
        /// decorator receives the caller's action wrapped so its underlying-collection argument is
        /// ignored; any other collection must supply an action.
        /// </summary>
        private static void MakeReadOnly(IServiceCollection services, Action? makeReadOnly)
        {
            if (services is ServiceCollection serviceCollection)
            {
                serviceCollection.MakeReadOnly();
            }
            else if (services is ServiceCollectionDecorator decorator)
            {
                if (makeReadOnly is not null)
                {
                    decorator.MakeReadOnly(underlying => makeReadOnly());
                }
                else
                {
                    decorator.MakeReadOnly();
                }
            }
            else
            {
                if (makeReadOnly is not null)
                {
                    makeReadOnly();
                    // The action has to actually flip IsReadOnly; returning without doing so is
                    // treated as failure.
                    if (!services.IsReadOnly)
                        throw new InvalidOperationException("The service collection did not turned readonly by the method you have provided!");
                }
                else
                {
                    // An unknown collection type without an action cannot be made read-only, so
                    // this throws.
                    throw new InvalidOperationException($"The '{services.GetType().FullName}' is not standard, please supply {nameof(makeReadOnly)} action to provide a way to make your custom service collection readonly!");
                }
            }
        }

        public static IServiceCollection Decorate(this IServiceCollection services)
            => Decorate(services, null, true);

        public static IServiceCollection Decorate(this IServiceCollection services,
                                                  IConfiguration? configuration = null,
                                                  bool immediateValidation = true)
        {
            if (services is null)
                throw new ArgumentNullException(nameof(services));

            // A decorator is never wrapped again.
            if (services is ServiceCollectionDecorator)
                return services;

            // configuration and immediateValidation take effect only when the decorator is first
            // created. Later calls for the same collection return the stored decorator with its
            // original settings.
            if (!_decorators.TryGetValue(services, out ServiceCollectionDecorator? decorator))
            {
                decorator = new ServiceCollectionDecorator(services, configuration, immediateValidation);
                _decorators.Add(services, decorator);
            }

            return decorator;
        }
    }
}
