using Application.Abstractions;
using Application.Common;
using Application.Features.OI.Collection.Abstractions;
using Application.Core.Options.ServerConfigs;
using Domain.Entities;
using Domain.Enums;
using Domain.ValueObjects;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Application.Features.OI.Collection.EventCollectors;

/// <summary>
/// Turns battery events into stored rows while the battery flag is set in the configuration.
/// </summary>
public sealed class BatteryEventCollector : IEventCollector<BatteryInfo>
{
    private readonly ILogger<BatteryEventCollector> _logger;
    private readonly IGenericRepository<BatteryEntity> _repository;
    private readonly IOptionsMonitor<ProfOiConfig> _options;
    public BatteryEventCollector(ILogger<BatteryEventCollector> logger, IGenericRepository<BatteryEntity> repository, IOptionsMonitor<ProfOiConfig> options)
    {
        _logger = logger;
        _repository = repository;
        _options = options;
    }

    
    /// <summary>
    /// An async void handler, so an exception thrown by Insert is not returned to the event raiser.
    /// </summary>
    public async void OnEvent(object sender, EventDataArgs<BatteryInfo> args)
    {
        _logger.LogDebug("New battery raw: {@Info}", args.Info);
        var batteryInfo = args.Info;
        var entity = new BatteryEntity
        {
            Level = batteryInfo.Level,
            Health = batteryInfo.Health,
            Plugged = (int)batteryInfo.Plugged,
            Temperature = 0,
        };
        await _repository.Insert(entity);

    }

    /// <summary>
    /// Re-read from CurrentValue on every call, so configuration changes take effect without a
    /// restart.
    /// </summary>
    public bool IsActive() => _options.CurrentValue.Composite.CookerFlag.HasFlag(CookerFlags.Battery);
}
