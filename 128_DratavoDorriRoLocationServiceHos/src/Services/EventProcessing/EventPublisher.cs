/*
 * Hands events to a channel writer so a channel reader can process them later. Publish returns the
 * writer's WriteAsync task, so callers wait until the channel accepts the event.
 */
using Dratavo.DorriRo.LocationService.Framework.Contracts.EventProcessing;
using System.Threading.Channels;

namespace Dratavo.DorriRo.LocationService.Hosting.Server.Services.EventProcessing;

/// <inheritdoc cref="IEventPublisher{TEvent}"/>
internal class EventPublisher<TEvent> : IEventPublisher<TEvent>
{
    private readonly ChannelWriter<TEvent> _writer;

    public EventPublisher(ChannelWriter<TEvent> writer)
    {
        _writer = writer;
    }

    /// <inheritdoc />
    public Task Publish(TEvent eventToPublish)
    {
        return _writer.WriteAsync(eventToPublish).AsTask();
    }
}
