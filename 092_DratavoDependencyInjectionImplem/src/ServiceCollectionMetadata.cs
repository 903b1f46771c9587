using Microsoft.Extensions.DependencyInjection;

namespace Dratavo.DependencyInjection.Implementation;
/// <summary>
/// Cache for complete <see cref="ServiceCollection"/> metadata.
/// </summary>
[EnumerableService(MultipleRegistration = MultipleRegistration.Ignore)]
internal class ServiceCollectionMetadata
{
    /// <summary>
    /// This is the decorator's live cache, so entries added after construction are visible here
    /// too.
    /// </summary>
    private readonly IReadOnlyDictionary<Type, ServiceTypeConfiguration> _serviceTypeConfiguration;

    /// <summary>
    /// Creates a new instance of <see cref="ServiceCollectionMetadata"/>.
    /// </summary>
    /// <param name="services">Complete <see cref="ServiceCollection"/> service descriptor list.</param>
    /// <param name="serviceTypeConfiguration">Service type configurations calculated for the registered service types.</param>
    public ServiceCollectionMetadata(IServiceCollection services, IReadOnlyDictionary<Type, ServiceTypeConfiguration> serviceTypeConfiguration)
    {
        Services = services;
        _serviceTypeConfiguration = serviceTypeConfiguration;
    }

    public IServiceCollection Services { get; }

    /// <summary>
    /// Returns null for types whose configuration has never been computed; unlike the decorator, it
    /// never computes one.
    /// </summary>
    internal ServiceTypeConfiguration? GetConfiguration(Type type)
    {
        // Closed generic types are looked up by their open definition, to match how the decorator
        // stores them.
        if (type.IsGenericType && !type.IsGenericTypeDefinition)
            type = type.GetGenericTypeDefinition();

        if (!_serviceTypeConfiguration.TryGetValue(type, out var result))
            return null;

        return result;
    }
}
