/*
 * Runs periodic live-view collection as a job: PreRun loads the topics to collect, Run collects,
 * and PostRun stops the service.
 */
using System;

using Application.Abstractions;
using Application.Core.Options.ServerConfigs;

namespace Application.Features.LiveView.Services;

public sealed class LiveViewCollectionJob : IJob
{
    private readonly ILiveViewPeriodicCollectionService _service;

    public LiveViewCollectionJob(ILiveViewPeriodicCollectionService service)
    {
        this._service = service;
    }

    public async Task PreRun()
    {
        // Makes the code run async..
        await Task.Yield();

        // The evaluation time is captured once here and passed to LoadTopics.
        var context = new MonitorContext
        {
            EvaluationTime = DateTimeOffset.Now,
        };
        _service.LoadTopics(context);
    }

    public async Task Run()
    {
        await _service.Collect();
    }

    public async Task PostRun()
    {
        await _service.Stop();
    }
}

public readonly record struct MonitorContext
{
    public DateTimeOffset EvaluationTime { get; init; }

    public bool IsPassive(LiveViewConfig config)
    {
        // Passive when the seconds since midnight divide evenly by MinimumFrequency. At 10:00:30,
        // 36030 % 30 == 0, so the run is passive. A MinimumFrequency of zero throws
        // DivideByZeroException.
        return (int)EvaluationTime.TimeOfDay.TotalSeconds % config.Composite.MinimumFrequency == 0;
    }
}
