using Application.Abstractions;
using Domain.ValueObjects;

namespace Infrastructure.Linux;

/// <inheritdoc />
public sealed class LinuxBatteryEventApi : IEventApi<BatteryInfo>
{
    /// <inheritdoc />
    public Task Subscribe(CancellationToken token) => Task.CompletedTask;

    /// <inheritdoc />
    public Task Listen(CancellationToken token) => Task.CompletedTask;

    /// <inheritdoc />
    public Task UnSubscribe(CancellationToken token) => Task.CompletedTask;

    /// <inheritdoc />
    public event EventHandler<Application.Common.EventDataArgs<BatteryInfo>>? EmitEvent;
}
