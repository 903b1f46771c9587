using System;
using System.Threading;
using System.Threading.Tasks;
using Ida.Server.Logging;
using Ida.Server;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Ida.Host;

/// <summary>
/// Background service server/business logic
/// </summary>
public class Worker : BackgroundService
{
    private readonly ILogger<Worker> _logger;
    private Server.Server? _server;

    /// <summary>
    /// Worker ctor
    /// </summary>
    /// <param name="host"></param>
    /// <param name="logger"></param>
    public Worker(IHostApplicationLifetime host, ILogger<Worker> logger)
    {
        _logger = logger;
        // Static hook, so the most recently constructed Worker decides what a stop request from
        // the server does.
        Server.Server.StopService = () => {
            _logger.LogInformation("Requested to stop");
            // Send a signal to the host to shut down the process.
            host.StopApplication();
        };
    }

    /// <summary>
    /// Called when service is starting
    /// </summary>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    public override async Task StartAsync(CancellationToken cancellationToken)
    {
        _logger.LogInformation("Starting service");
        _server = new Server.Server();

        // The server is started before the base start, so ExecuteAsync only runs once the server
        // is up; a failure here aborts host startup.
        await _server.Start();
        await base.StartAsync(cancellationToken);
    }

    /// <summary>
    /// Called when service is about to be stopped
    /// </summary>
    public override Task StopAsync(CancellationToken cancellationToken)
    {

        _logger.LogInformation("Stopping service");
        _server?.Stop();
        _server = null;

		// Flushes buffered file log output after the server stops, so its last messages are kept.
		FileLogWriter.Instance?.Flush();
        return base.StopAsync(cancellationToken);
    }

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        try
        {
            // Waits indefinitely; the work happens in the server, and this only keeps the
            // background service alive until the stop token fires.
            await Task.Delay(-1, stoppingToken);
        }
        catch (OperationCanceledException)
        {
            // Expected when stopping service
        }
    }
}
