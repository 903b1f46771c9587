/*
 * Runs a hosted loop that polls the auto-assignment service until the host stops. When events are
 * pending it runs one assignment pass; otherwise it sleeps briefly and checks again. A cancelled
 * delay ends the loop, while other exceptions from a pass are logged and the loop carries on.
 */
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Dratavo.Mellerex.SupportRequestService.Implementation.Interfaces;

namespace Dratavo.Mellerex.SupportRequestService.Host.Common.BackgroundServices;

internal class AutoAssignmentBackgroundService : BackgroundService
{
    private readonly ILogger<AutoAssignmentBackgroundService> logger;
    private readonly ISupportRequestAutoAssignmentService autoAssignmentService;

    public AutoAssignmentBackgroundService(ILogger<AutoAssignmentBackgroundService> logger, ISupportRequestAutoAssignmentService autoAssignmentService)
    {
        this.logger = logger;
        this.autoAssignmentService = autoAssignmentService;
    }

    protected override Task ExecuteAsync(CancellationToken stoppingToken)
    {
        return RunAutoAssignmentLoop(stoppingToken);
    }

    private async Task RunAutoAssignmentLoop(CancellationToken cancellationToken)
    {
        while (!cancellationToken.IsCancellationRequested)
        {
            if (autoAssignmentService.GotAutoAssignmentEvents())
            {
                try
                {
                    // Awaiting the pass together with a 2000 ms delay makes each busy iteration
                    // last at least two seconds. For example, a pass that ends after 300 ms still
                    // waits about 1.7 s more, while a slower pass sets the pace itself.
                    await Task.WhenAll(autoAssignmentService.RunAutoAssignment(),
                        Task.Delay(2000, cancellationToken));
                }
                catch (TaskCanceledException)
                {
                    break;
                }
                catch (Exception ex)
                {
                    logger.LogError("RunAutoAssignment() thrown exception: {Ex}", ex);
                }
            }
            else
            {
                try
                {
                    // With nothing pending, the check repeats roughly every 100 ms.
                    await Task.Delay(100, cancellationToken);
                }
                catch (TaskCanceledException)
                {
                    break;
                }
            }
        }
    }
}
