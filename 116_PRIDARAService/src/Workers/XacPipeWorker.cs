/*
 * Listens on the XAC connection, attaching the DataReceived handler before StartAsync. Each
 * received string is logged at debug level and passed to the router. Routing exceptions are logged
 * together with the offending data, so they do not escape the async void handler. Stopping
 * detaches the handler before stopping the connection and the base service.
 */
using System.Threading;
using System.Threading.Tasks;
using Application.Abstractions;
using Application.Core.XacBus;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace PRIDARA.Service.Workers;

sealed class XacPipeWorker(ILogger<XacPipeWorker> logger, IXacConnection xac, XacMessageRouter router) : BackgroundService
{
    protected override async Task ExecuteAsync(CancellationToken token)
    {
        logger.LogDebug("Starting XAC connection worker: {TokenStatus}",
            !token.IsCancellationRequested);

        if (token.IsCancellationRequested) return;

        xac.DataReceived += OnDataReceived;

        await xac.StartAsync(token);
    }

    async void OnDataReceived(object? sender, string e)
    {
        // The raw message is logged before routing, so input that later fails to route also
        // appears in the debug log.
        logger.LogDebug("XAC: {Data}", e);

        try
        {
            await router.Route(e);
        }
        catch (System.Exception ex)
        {
            logger.LogError(ex, "XAC: routing failed for {Data}", e);
        }
    }

    public override async Task StopAsync(CancellationToken token)
    {
        logger.LogDebug("Stopping XAC connection worker");

        xac.DataReceived -= OnDataReceived;

        await xac.StopAsync(token);
        
        await base.StopAsync(token);
    }
}
