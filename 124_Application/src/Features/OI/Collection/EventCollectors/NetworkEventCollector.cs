using Application.Abstractions;
using Application.Common;
using Application.Features.OI.Collection.Abstractions;
using Domain.Enums;
using Domain.ValueObjects;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Application.Features.OI.Collection.EventCollectors;

/// <summary>
/// On every network change it runs the signal collector for the network type, and on connect events
/// it also records the network name.
/// </summary>
public sealed class NetworkEventCollector : IEventCollector<NetworkInfo>
{
    private readonly ILogger<NetworkEventCollector> _logger;
    private readonly IServiceProvider _sp;
    private readonly IOptionsMonitor<Core.Options.ServerConfigs.ProfOiConfig> _profOptions;
    private readonly IOptionsMonitor<Core.Options.ServerConfigs.LiveViewConfig> _liveViewOptions;

    public NetworkEventCollector(ILogger<NetworkEventCollector> logger, IServiceProvider sp, IOptionsMonitor<Core.Options.ServerConfigs.ProfOiConfig> options, IOptionsMonitor<Core.Options.ServerConfigs.LiveViewConfig> liveViewOptions)
    {
        _logger = logger;
        _sp = sp;
        _profOptions = options;
        _liveViewOptions = liveViewOptions;
    }

    public async void OnEvent(object sender, EventDataArgs<NetworkInfo> args)
    {
        _logger.LogDebug("Network changed: {Network}", args.Info);
        var type = args.Info.Type;

        // The scope is disposed when the handler returns, so the collectors and repository
        // resolved from it must not be kept past this call.
        using var scope = _sp.CreateScope();
        // Network types other than Cellular and Wifi trigger no signal collection, but a Connect
        // event is still recorded.
        ICollector? collector = type switch
        {
            NetworkType.Cellular => scope.ServiceProvider.GetRequiredService<ICollector<Domain.Entities.CellularSignalEntity>>(),
            NetworkType.Wifi => scope.ServiceProvider.GetRequiredService<ICollector<Domain.Entities.WifiEntity>>(),
            _ => null
        };

        if (collector is not null)
            await collector.Collect(CancellationToken.None);

        if (args.Info.EventType != NetworkChangeEventType.Connect) return;
        var networkRepo = scope.ServiceProvider.GetRequiredService<IGenericRepository<Domain.Entities.NetworkEntity>>();
        var entity = new Domain.Entities.NetworkEntity
        {
            NetworkId = args.Info.Name
        };
        await networkRepo.Insert(entity);
    }

    /// <summary>
    /// Active when the Network flag is set or when live view has any system topics, so live view
    /// alone keeps network events flowing.
    /// </summary>
    public bool IsActive() => _profOptions.CurrentValue.Composite.CookerFlag.HasFlag(CookerFlags.Network) || _liveViewOptions.CurrentValue.SystemConfig.Topics.Count > 0;
}
