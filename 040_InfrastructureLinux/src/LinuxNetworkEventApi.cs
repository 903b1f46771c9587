using Application.Abstractions;
using Application.Common;
using Domain.ValueObjects;

namespace Infrastructure.Linux;

/// <summary>
/// Network changes are not reported on this platform; the event is declared but never raised.
/// </summary>
public sealed class LinuxNetworkEventApi : IEventApi<NetworkInfo>
{
    /// <summary>
    /// This method is not implemented for Linux.
    /// </summary>
    /// <param name="token">The cancellation token.</param>
    /// <returns>A task that represents the asynchronous operation.</returns>
    public Task Subscribe(CancellationToken token) => Task.CompletedTask;

    /// <summary>
    /// This method is not implemented for Linux.
    /// </summary>
    /// <param name="token">The cancellation token.</param>
    /// <returns>A task that represents the asynchronous operation.</returns>
    public Task Listen(CancellationToken token) => Task.CompletedTask;

    /// <summary>
    /// This method is not implemented for Linux.
    /// </summary>
    /// <param name="token">The cancellation token.</param>
    /// <returns>A task that represents the asynchronous operation.</returns>
    public Task UnSubscribe(CancellationToken token) => Task.CompletedTask;

    /// <summary>
    /// Emits when details has been changed. This event is not implemented for Linux
    /// </summary>
    public event EventHandler<EventDataArgs<NetworkInfo>>? EmitEvent;
}
