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
/// Records the foreground application each time it changes, keyed by executable path.
/// </summary>
public sealed class ForegroundEventCollector : IEventCollector<ForegroundAppInfo>
{
    private readonly IGenericRepository<ForegroundEntity> _repository;
    private readonly ILogger<ForegroundEventCollector> _logger;
    private readonly IOptionsMonitor<Core.Options.ServerConfigs.ProfOiConfig> _options;

    public ForegroundEventCollector(IGenericRepository<ForegroundEntity> repository, ILogger<ForegroundEventCollector> logger, IOptionsMonitor<Core.Options.ServerConfigs.ProfOiConfig> options)
    {
        _repository = repository;
        _logger = logger;
        _options = options;
    }

    /// <summary>
    /// An async void handler, so an exception from Insert is not observed by the event raiser.
    /// </summary>
    public async void OnEvent(object sender, EventDataArgs<ForegroundAppInfo> args)
    {
        _logger.LogDebug("New foreground app: {@Info}", args.Info);
        var foregroundAppInfo = args.Info;
        var appId = foregroundAppInfo.ExePath;
        // Events with no executable path are dropped, because AppId takes its value from ExePath.
        if (string.IsNullOrWhiteSpace(appId))
            return;

        var entity = new ForegroundEntity
        {
            Title = foregroundAppInfo.Title,
            AppId = appId,
            ProcessId = foregroundAppInfo.ProcessId,
            ThreadId = foregroundAppInfo.ThreadId
        };
        await _repository.Insert(entity);
    }

    /// <summary>
    /// Active only while the Foreground flag is set, and read afresh from the current options on
    /// each call.
    /// </summary>
    public bool IsActive()
    {
        return _options.CurrentValue.Composite.CookerFlag.HasFlag(CookerFlags.Foreground);
    }
}
