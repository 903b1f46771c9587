/*
 * Runs a hosted loop that starts the comm manager once and then, every minute, checks heartbeat
 * health, asking the comm manager to connect only when no heartbeat is seen. Stopping the host
 * stops the comm manager before the base shutdown runs.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Application.Core.Comm;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace PRIDARA.Service.Workers;

sealed class DratavoCommProtocolWorker(
    ILogger<DratavoCommProtocolWorker> logger,
    HeartBeatService heartBeatService,
    ICommManagerService comm) : BackgroundService
{
    protected override async Task ExecuteAsync(CancellationToken token)
    {
        logger.LogInformation("Starting DRATAVO.Comm.Protocol worker: {TokenStatus}",
            !token.IsCancellationRequested);

        if (token.IsCancellationRequested) return;

        #region [ CommManager Execution ]

        await comm.Start();

        while (!token.IsCancellationRequested)
        {
            var health = heartBeatService.HeatBeatHealth();

            logger.LogDebug("Heart beat health: {Health}", health);

            switch (health)
            {
                // Only a missing heartbeat triggers a connect attempt; bad and good heartbeats and
                // a missing client all fall through with no action.
                case HeartHealthKind.NoHeartBeat:
                    await comm.ConnectAsync();

                    break;

                case HeartHealthKind.BadHeartBeat:
                case HeartHealthKind.GoodHeartBeat:
                case HeartHealthKind.NoClient:
                default:

                    break;
            }

            // Passing the token ends the one-minute wait with a cancellation exception at shutdown
            // instead of letting it run out.
            await Task.Delay(TimeSpan.FromMinutes(1), token);
        }

        #endregion
    }

    public override async Task StopAsync(CancellationToken cancellationToken)
    {
        logger.LogInformation("Stopping DRATAVO.Comm.Protocol worker");

        // The comm manager is stopped first; base.StopAsync then cancels the loop token and waits
        // for ExecuteAsync to end or for the shutdown token to fire.
        await comm.Stop();
        
        await base.StopAsync(cancellationToken);
        
        logger.LogInformation("Stopped DRATAVO.Comm.Protocol worker");
    }
}
