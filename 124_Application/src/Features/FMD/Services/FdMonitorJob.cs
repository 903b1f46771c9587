/*
 * Job whose run step awaits MonitorController.OnTimer on every run. Its pre-run and post-run steps
 * do nothing and complete at once.
 */
using Application.Abstractions;
using Application.Features.FMD.Controllers;

namespace Application.Features.FMD.Services;

public sealed class FdMonitorJob : IJob
{
    private readonly MonitorController _monitorController;

    public FdMonitorJob(MonitorController monitorController)
    {
        _monitorController = monitorController;
    }

    public Task PreRun()
    {
        return Task.CompletedTask;
    }

    public async Task Run()
    {
        await _monitorController.OnTimer();
    }
    public Task PostRun()
    {
        return Task.CompletedTask;
    }
}
