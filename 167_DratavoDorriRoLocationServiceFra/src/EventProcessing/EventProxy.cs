using Dratavo.DorriRo.LocationService.Framework.Contracts.EventProcessing;

namespace Dratavo.DorriRo.LocationService.Framework.Core.EventProcessing;

/// <summary>
/// Provides a proxy implementation of the IEventHandler&lt;TEvent&gt; interface that
/// delegates event handling to a configurable inner handler, allowing dynamic
/// replacement or deferred assignment of the handler instance.
/// </summary>
/// <remarks>Use EventProxy&lt;TEvent&gt; to decouple event publishers from specific handler
/// implementations, enabling scenarios such as hot-swapping handlers or providing a
/// default no-op handler when none is assigned. If no handler is set, incoming events are
/// ignored. This is useful in dependency injection scenarios or when configuring handlers
/// at runtime. Thread safety is not guaranteed; concurrent changes to the Handler property
/// should be coordinated externally.</remarks>
/// <typeparam name="TEvent">The type of event to be handled by this proxy.</typeparam>
public sealed class EventProxy<TEvent> : IEventHandler<TEvent>
{
    /// <summary>
    /// Gets or sets the event handler that processes events of the specified type.
    /// </summary>
    /// <remarks>Assign an implementation of IEventHandler&lt;TEvent&gt; to this property to receive and
    /// process events. If set to null, events are ignored until a handler is assigned. This
    /// property supports late binding, allowing handlers to be assigned after initialization.</remarks>
    public IEventHandler<TEvent>? Handler { get; set; }

    /// <summary>
    /// Processes the specified event asynchronously using the assigned handler.
    /// </summary>
    /// <remarks>If no handler is assigned to the Handler property, the event is ignored and the returned
    /// task completes immediately.</remarks>
    /// <param name="eventToHandle">The event to be handled.</param>
    /// <param name="cancellationToken">A cancellation token that can be used to cancel the event handling operation.</param>
    /// <returns>A task that represents the asynchronous event handling operation. The task completes when the event has been
    /// handled or if no handler is assigned.</returns>
    Task IEventHandler<TEvent>.Handle(TEvent eventToHandle, CancellationToken cancellationToken)
    {
        // With no handler assigned, events are dropped without error instead of being queued for
        // later delivery.
        return Handler is null ? Task.CompletedTask : Handler.Handle(eventToHandle, cancellationToken);
    }
}
