/*
 * Defines a contravariant event handler whose default priority and batch processing implementers
 * may override.
 */
namespace Dratavo.DorriRo.LocationService.Framework.Contracts.EventProcessing;

public interface IEventHandler<in TEvent>
{
    Task Handle(TEvent eventToHandle, CancellationToken cancellationToken);
    int Priority => 1;

    /// <summary>
    /// Handles events sequentially; an exception skips the remaining ones.
    /// </summary>
    async Task HandleBatch(IEnumerable<TEvent> eventsToHandle, CancellationToken cancellationToken)
    {
        foreach (var eventToHandle in eventsToHandle)
        {
            await Handle(eventToHandle, cancellationToken);
        }
    }
}
