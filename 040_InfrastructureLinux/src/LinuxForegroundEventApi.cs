using Domain.ValueObjects;
using Application.Abstractions;

namespace Infrastructure.Linux;

/// <inheritdoc />
public sealed class LinuxForegroundEventApi : IEventApi<ForegroundAppInfo>
{
    /// <inheritdoc />
    public Task Subscribe(CancellationToken token) => Task.CompletedTask;

    /// <inheritdoc />
    public Task Listen(CancellationToken token) => Task.CompletedTask;

    /// <inheritdoc />
    public Task UnSubscribe(CancellationToken token) => Task.CompletedTask;

    /// <inheritdoc />
    public event EventHandler<Application.Common.EventDataArgs<ForegroundAppInfo>>? EmitEvent;
}
