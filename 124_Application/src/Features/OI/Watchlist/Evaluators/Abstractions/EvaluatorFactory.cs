/*
 * Maps a topic ID to a watchlist evaluator resolved from the dependency injection container. The
 * numeric topic value picks one of twelve evaluator types. Any topic of the shared kind is served
 * by the shared-topic evaluator instead. Unknown values yield null and an error log entry, so
 * callers must handle a null result.
 */
using Application.Features.LiveView.Contracts.Primitives;
using Application.Features.OI.Collection.Abstractions;
using Application.Features.OI.Watchlist.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Application.Features.OI.Watchlist.Evaluators.Abstractions;

/// <summary>
/// Factory pattern for creating watchlist evaluators.
/// </summary>
public sealed class EvaluatorFactory
{
    private readonly ILogger<EvaluatorFactory> _logger;
    private readonly IServiceProvider _sp;

    public EvaluatorFactory(
        ILogger<EvaluatorFactory> logger,
        IServiceProvider sp)
    {
        _sp = sp;
        _logger = logger;
    }

    public IWatchlist? GetWatchlist(TopicId topicId)
    {
        // The topic's raw value is cast to WatchlistKind, and values that match none of the listed
        // kinds fall to null. GetRequiredService throws if a matched evaluator type is not
        // registered.
        IWatchlist? evaluator = (WatchlistKind) topicId.Value switch
        {
            WatchlistKind.CPU => _sp.GetRequiredService<CpuEvaluator>(),
            WatchlistKind.USED_MEMORY => _sp.GetRequiredService<MemoryEvaluator>(),
            WatchlistKind.USED_STORAGE => _sp.GetRequiredService<StorageEvaluator>(),
            WatchlistKind.WIFI_SIGNAL => _sp.GetRequiredService<WifiSignalEvaluator>(),
            WatchlistKind.BATTERY_LEVEL => _sp.GetRequiredService<BatteryEvaluator>(),
            WatchlistKind.BATTERY_DISCHARGE => _sp.GetRequiredService<BatteryDischargeEvaluator>(),
            WatchlistKind.BATTERY_CAPACITY => _sp.GetRequiredService<BatteryCapacityEvaluator>(),
            WatchlistKind.HOURLY_DROPS => _sp.GetRequiredService<HourlyDeviceDropsEvaluator>(),
            WatchlistKind.TOTAL_DROPS => _sp.GetRequiredService<TotalDeviceDropsEvaluator>(),
            WatchlistKind.DEVICE_REBOOTS => _sp.GetRequiredService<DeviceRebootsEvaluator>(),
            WatchlistKind.CELLULAR_SIGNAL => _sp.GetRequiredService<CellularSignalEvaluator>(),
            WatchlistKind.NETWORK_SWITCHES => _sp.GetRequiredService<NetworkSwitchesEvaluator>(),
            _ => null
        };

        // Checked after the switch, so a shared topic overrides any kind its value happened to
        // match.
        if (topicId.Kind == TopicKind.SHARED)
            evaluator = _sp.GetRequiredService<SharedTopicEvaluator>();

        if (evaluator == null)
            _logger.LogError("Topic ID: {Id} is unsupported", topicId.Value);
        return evaluator;
    }
}
