using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Dratavo.DorriRo.LocationService.Framework.Contracts.EventProcessing;

namespace Dratavo.DorriRo.LocationService.Framework.Core.EventProcessing;

/// <summary>
/// Provides extension methods for registering services that utilize an event proxy pattern in dependency injection
/// containers.
/// </summary>
/// <remarks>The EventProxyExtensions class enables advanced scenarios where a service handles events and also
/// needs to act as a hosted service, such as a background worker. It simplifies the registration and wiring of such
/// services by configuring both the event handler and hosted service lifetimes appropriately within the dependency
/// injection system.</remarks>
public static class EventProxyExtensions
{
    /// <summary>
    /// Registers an event proxy as both a keyed singleton and a singleton event handler implementation in the
    /// specified service collection.
    /// </summary>
    /// <remarks>The proxy is registered using a key derived from the specified service type and as a
    /// singleton implementation of the IEventHandler interface for the specified event type. This method is typically
    /// used to facilitate event handling scenarios where a service must be resolvable both by its keyed singleton and
    /// as an event handler.</remarks>
    /// <typeparam name="TService">The type of the service whose name is used as the key of the proxy registration.</typeparam>
    /// <typeparam name="TEvent">The type of the event that the proxy will handle.</typeparam>
    /// <param name="services">The service collection to which the singleton and event handler registrations will be added.</param>
    public static void AddEventProxySingleton<TService, TEvent>(this IServiceCollection services)
    {
        // One proxy instance backs both registrations, so the keyed lookup and IEventHandler
        // resolution share the same Handler slot.
        var service = new EventProxy<TEvent>();
        services.AddKeyedSingleton(GetKey<TService>(), service);
        services.AddSingleton<IEventHandler<TEvent>>(service);
    }

    /// <summary>
    /// Registers a hosted service that implements both IHostedService and IEventHandler&lt;TEvent&gt; with event proxying
    /// support, enabling event propagation from the main host service provider.
    /// </summary>
    /// <remarks>Use this method to enable event proxying for a hosted service that handles events raised in
    /// the main host's service provider. The registered service will receive notifications for the specified event type
    /// and can process them as needed. The optional extraAction parameter allows for additional customization after the
    /// service is registered.</remarks>
    /// <typeparam name="TService">The type of the hosted service to register. Must implement IHostedService and IEventHandler&lt;TEvent&gt;.</typeparam>
    /// <typeparam name="TEvent">The type of the event that the service will handle.</typeparam>
    /// <param name="services">The IServiceCollection to which the hosted service and related dependencies will be added.</param>
    /// <param name="mainHostServiceProvider">The service provider from the main host used to resolve the keyed EventProxy instance for event propagation.</param>
    /// <param name="extraAction">An optional delegate to perform additional initialization or configuration on the hosted service after it is
    /// added. The delegate receives the service collection, the main host service provider, and the created service
    /// instance.</param>
    public static void AddHostedServiceWithEventProxy<TService, TEvent>(
        this IServiceCollection services, IServiceProvider mainHostServiceProvider,
        Action<IServiceCollection, IServiceProvider, TService>? extraAction = null)
        where TService : class, IHostedService, IEventHandler<TEvent>
    {
        // The service is a singleton, so the hosted service and any other consumer resolve the
        // same instance that the proxy forwards to.
        services.AddSingleton<TService>();
        services.AddHostedService(p =>
        {
            var service = p.GetRequiredService<TService>();
            // The proxy is resolved from the main host's provider, not from p, so
            // AddEventProxySingleton must have been called on the main host's services with the
            // same TService. Otherwise this throws when the hosted service is created.
            var proxy = mainHostServiceProvider.GetRequiredKeyedService<EventProxy<TEvent>>(GetKey<TService>());
            // The handler is attached only when the hosted service is resolved, so events raised
            // before that are dropped by the proxy.
            proxy.Handler = service;
            // The callback receives the collection after the provider was built, so services it
            // adds are not seen by the already built provider p.
            extraAction?.Invoke(services, mainHostServiceProvider, service);
            return service;
        });
    }

    /// <summary>
    /// Gets the key used to identify services that proxy events for the specified service type.
    /// </summary>
    /// <remarks>The key is suitable for scenarios where a service needs to be
    /// distinguished by its event-handling role rather than its concrete type. This method is typically used when
    /// registering or resolving services that proxy events, ensuring each event-handling service is unambiguously
    /// identified by its service type.</remarks>
    /// <typeparam name="TService">The type of the service for which to obtain the event proxy key.</typeparam>
    /// <returns>A string that uniquely identifies the event proxy for the specified service type.</returns>
    private static string GetKey<TService>()
    {
        // FullName is null for open generic parameters and some constructed generic types, so
        // those cannot serve as keys.
        return typeof(TService).FullName ?? throw new InvalidOperationException($"EventProxyExtensions: service type can't be empty!");
    }
}
