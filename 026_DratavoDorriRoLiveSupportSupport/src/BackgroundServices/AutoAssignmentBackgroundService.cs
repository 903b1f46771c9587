/*
 * Runs a hosted loop that waits for pending auto-assignment events and then runs one assignment
 * pass. It polls GotAutoAssignmentEvents every 100 ms while nothing is pending. Cancelling the
 * stopping token ends the loop, and other exceptions from a pass are logged without stopping it.
 */
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Dratavo.DorriRo.LiveSupport.SupportRequestService.Implementation.Interfaces;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.DorriRo.LiveSupport.SupportRequestService.Host.Common.BackgroundServices
{
    internal class AutoAssignmentBackgroundService : BackgroundService
    {
        private ILogger<AutoAssignmentBackgroundService> _logger;
        private ISupportRequestAutoAssignmentService _autoAssignmentService;

        public AutoAssignmentBackgroundService(ILogger<AutoAssignmentBackgroundService> logger,
            ISupportRequestAutoAssignmentService autoAssignmentService)
        {
            _logger = logger;
            _autoAssignmentService = autoAssignmentService;
        }

        protected override Task ExecuteAsync(CancellationToken stoppingToken)
        {
            return StartService(stoppingToken);
        }

        private async Task StartService(CancellationToken cancellationToken)
        {
            // auto assignment exit conditions
            while (!cancellationToken.IsCancellationRequested)
            {
                while (!_autoAssignmentService.GotAutoAssignmentEvents())
                {
                    try
                    {
                        // Cancelling the token makes Task.Delay throw TaskCanceledException, so
                        // shutdown returns at once instead of waiting for an event.
                        await Task.Delay(100, cancellationToken);
                    }
                    catch (TaskCanceledException)
                    {
                        return;
                    }
                }

                try
                {
                    // Awaiting the pass together with a 2000 ms delay makes each cycle last at
                    // least two seconds. For example, a 300 ms pass still waits 1700 ms more
                    // before the next check.
                    await Task.WhenAll(_autoAssignmentService.RunAutoAssignment(),
                    Task.Delay(2000, cancellationToken));
                }
                catch (TaskCanceledException)
                {
                    break;
                }
                catch (Exception e)
                {
                    _logger.LogError("RunAutoAssignment() thrown exception: {Ex}", e);
                }
            }
        }
    }
}
