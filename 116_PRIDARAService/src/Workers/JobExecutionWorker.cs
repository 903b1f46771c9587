using System.Threading;
using System.Threading.Tasks;
using Application.Abstractions;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace PRIDARA.Service.Workers;

/// <summary>
/// Hands the host's stopping token to the task scheduler, which runs for as long as the host does.
/// </summary>
sealed class JobExecutionWorker(ITaskScheduler scheduler) : BackgroundService
{
    protected override async Task ExecuteAsync(CancellationToken token)
    {
        // Skips starting the scheduler if shutdown began before this worker ran.
        if (token.IsCancellationRequested) return;

        await scheduler.Execute(token);
    }
}
