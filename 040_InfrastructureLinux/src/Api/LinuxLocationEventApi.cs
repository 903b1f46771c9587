/*
 * Satisfies the location event contract without doing any work: listening, subscribing and
 * unsubscribing finish at once, and nothing in this class raises EmitEvent.
 */
using Application.Abstractions;
using Application.Common;
using Domain.ValueObjects;
using System.Threading.Tasks;

namespace Infrastructure.Linux.Api;

/// <summary>
/// This API has no requirement
/// </summary>
internal class LinuxLocationEventApi : IEventApi<LocationInfo>
{
    public event EventHandler<EventDataArgs<LocationInfo>>? EmitEvent = default;

    /// <summary>
    /// Ignores the token and returns an already completed task, so awaiting callers continue
    /// immediately.
    /// </summary>
    public Task Listen(CancellationToken token)
    {
        return Task.CompletedTask;
    }

    public Task Subscribe(CancellationToken token)
    {
        return Task.CompletedTask;
    }

    public Task UnSubscribe(CancellationToken token)
    {
        return Task.CompletedTask;
    }
}
