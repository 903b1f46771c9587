/*
 * Ties the tunnel service's lifetime to the host: start launches the tunnel before the base
 * background loop, and stop halts it, drops the reference and flushes the file log writer.
 * ExecuteAsync only waits for cancellation.
 */
using System;
using Dratavo.Comm;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Hosting;

namespace Dratavo.DorriRo.Tunnel.Service.Host;

// A background service that runs the HTTP tunnel listener continuously.
public class Worker : BackgroundService
{
    private IHttpTunnelService? _tunnelService;

    // Constructor that uses dependency injection to receive the HTTP listener service.
    public Worker(IHttpTunnelService tunnelService)
    {
        _tunnelService = tunnelService;
    }

    // Called when the background service starts.
    public override Task StartAsync(CancellationToken cancellationToken)
    {
        // Start the HTTP listener.
        Console.WriteLine("Starting service");
        // Started synchronously before base.StartAsync, so the listener is up before ExecuteAsync
        // begins.
        _tunnelService.Start();
        return base.StartAsync(cancellationToken);
    }

    // Called when the background service stops.
    public override Task StopAsync(CancellationToken cancellationToken)
    {
        // Stop the HTTP listener.
        Console.WriteLine("Stopping service");
        _tunnelService?.Stop();
        // Cleared after stopping so a repeated StopAsync skips the tunnel through the
        // null-conditional call.
        _tunnelService = null;
        // Writes out buffered log entries, if a writer instance exists, before the host finishes
        // stopping.
        FileLogWriter.Instance?.Flush();
        return base.StopAsync(cancellationToken);
    }

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        try
        {
            // Keep the BackgroundService running until the SCM/host requests shutdown.
            await Task.Delay(Timeout.Infinite, stoppingToken);
        }
        catch (OperationCanceledException)
        {
        }
    }
}
