/*
 * Scheduled job that runs an automatic cook, that is one with manual set to false, and then
 * records when the next cook is due. PostRun derives that time from the current CookerPeriod
 * minutes through RightPeriod and stores it under "next_cook_time".
 */
using Application.Abstractions;
using Application.Core.Options.ServerConfigs;
using Domain.Extensions;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Application.Features.OI.Cook.Services;

public sealed class CookJob : IJob
{
  private readonly CookerService _cookerService;
  private readonly IOptionsMonitor<CookConfig> _cookOptions;
  private readonly IKeyValueStore _store;
  private readonly ILogger<CookJob> _logger;

  public CookJob(IKeyValueStore store, IOptionsMonitor<CookConfig> cookOptions, CookerService cookerService, ILogger<CookJob> logger)
  {
    _logger = logger;
    _store = store;
    _cookOptions = cookOptions;
    _cookerService = cookerService;
  }

  public Task PreRun()
  {
    return Task.CompletedTask;
  }

  public async Task Run()
  {
    await _cookerService.InitiateCook(manual: false);
  }

  public async Task PostRun()
  {
    // CurrentValue is read on every call, so a changed cook period takes effect at the next
    // PostRun.
    var cookSpan = TimeSpan.FromMinutes(_cookOptions.CurrentValue.CookerPeriod);
    var (_, next) = DateTimeOffset.Now.RightPeriod(cookSpan);
    await _store.Set("next_cook_time", next);
    _logger.LogInformation("Next cook at {Time}", next);
  }
}
