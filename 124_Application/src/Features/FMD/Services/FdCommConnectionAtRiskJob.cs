/*
 * Job whose run step awaits MonitorController.AtRiskOutOfContact. Its pre-run and post-run steps
 * do nothing and return completed tasks at once.
 */
using Application.Abstractions;
using Application.Features.FMD.Controllers;

namespace Application.Features.FMD.Services;

public sealed class FdCommConnectionAtRiskJob : IJob
{
    private readonly MonitorController _monitorController;

    public FdCommConnectionAtRiskJob(MonitorController monitorController)
    {
        _monitorController = monitorController;
    }

    public Task PreRun()
    {
        return Task.CompletedTask;
    }

    public async Task Run()
    {
        await _monitorController.AtRiskOutOfContact();
    }
    public Task PostRun()
    {
        return Task.CompletedTask;
    }
}
