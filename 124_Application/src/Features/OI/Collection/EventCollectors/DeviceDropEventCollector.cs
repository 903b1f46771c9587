using Application.Abstractions;
using Application.Common;
using Application.Features.OI.Collection.Abstractions;
using Domain.Entities;
using Domain.Enums;
using Domain.ValueObjects;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Application.Features.OI.Collection.EventCollectors;

/// <summary>
/// Records a device drop as an empty entity. The event payload is not stored.
/// </summary>
public sealed class DeviceDropEventCollector : IEventCollector<DeviceDropInfo>
{
    private readonly ILogger<DeviceDropEventCollector> _logger;
    private readonly IGenericRepository<DeviceDropEntity> _repository;
    private readonly IOptionsMonitor<Core.Options.ServerConfigs.ProfOiConfig> _options;
    public DeviceDropEventCollector(ILogger<DeviceDropEventCollector> logger, IGenericRepository<DeviceDropEntity> repository, IOptionsMonitor<Core.Options.ServerConfigs.ProfOiConfig> options)
    {
        _logger = logger;
        _repository = repository;
        _options = options;
    }

    
    public async void OnEvent(object sender, EventDataArgs<DeviceDropInfo> e)
    {
        // Logs the current local time rather than the event info.
        _logger.LogDebug("New Device drop: {@Info}", DateTime.Now);
        await _repository.Insert(new());
    }

    /// <summary>
    /// Activation depends on the Battery flag, the same one used by the battery collector, so both
    /// are switched on and off together.
    /// </summary>
    public bool IsActive() => _options.CurrentValue.Composite.CookerFlag.HasFlag(CookerFlags.Battery);
}
