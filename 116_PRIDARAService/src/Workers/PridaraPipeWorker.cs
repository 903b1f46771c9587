/*
 * Subscribes to the connection's DataReceived event before starting it, so messages raised once
 * StartAsync runs reach the handler. Stopping detaches the handler first, then stops the
 * connection and finally the base service.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Application.Abstractions;
using Application.Core.PridaraBus;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace PRIDARA.Service.Workers;

/// <summary>
/// Passes every string received on the UI connection to the PRIDARA message router.
/// </summary>
sealed class PridaraPipeWorker(ILogger<PridaraPipeWorker> logger, IPridaraConnection pridara, PridaraMessageRouter router) : BackgroundService
{
    protected override async Task ExecuteAsync(CancellationToken token)
    {
        logger.LogDebug("Starting UI connection worker: {TokenStatus}",
            !token.IsCancellationRequested);

        if (token.IsCancellationRequested) return;

        pridara.DataReceived += OnDataReceived;

        await pridara.StartAsync(token);
    }

    /// <summary>
    /// The handler must be async void to match the event signature, so routing exceptions are
    /// caught and logged here and cannot escape to the thread pool and end the process.
    /// </summary>
    async void OnDataReceived(object? sender, string e)
    {
        try
        {
            await router.Route(e);
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Failed to route message from UI connection");
        }
    }

    public override async Task StopAsync(CancellationToken token)
    {
        logger.LogDebug("Stopping UI connection worker");

        pridara.DataReceived -= OnDataReceived;

        await pridara.StopAsync(token);
        
        await base.StopAsync(token);
    }

    
}
