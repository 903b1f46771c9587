/*
 * Job whose run step awaits MonitorController.LostOutOfContact. Its pre-run and post-run steps do
 * nothing and return already completed tasks.
 */
using Application.Abstractions;
using Application.Features.FMD.Controllers;

namespace Application.Features.FMD.Services;

public sealed class FdCommConnectionLostJob : IJob
{
    private readonly MonitorController _monitorController;

    public FdCommConnectionLostJob(MonitorController monitorController)
    {
        _monitorController = monitorController;
    }

    public Task PreRun()
    {
        return Task.CompletedTask;
    }

    public async Task Run()
    {
        await _monitorController.LostOutOfContact();
    }
    public Task PostRun()
    {
        return Task.CompletedTask;
    }
}
