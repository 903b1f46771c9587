using Application.Abstractions;
using Domain.Enums;

namespace Infrastructure.Linux.Api;
/// <summary>
/// Service class for Sleep
/// </summary>
public sealed class LinuxSleepApi : ISleepWatcher
{
    /// <summary>
    /// Fires when the server changes state
    /// </summary>
    public EventHandler<DeviceState>? StateChanged { get; set; }
}
