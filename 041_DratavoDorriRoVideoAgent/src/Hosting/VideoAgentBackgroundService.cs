/*
 * Hosted service that ties the agent's lifetime to the host. On start it registers the server
 * channel with the service channel factory and then starts the connection manager; on stop it
 * stops that manager. Both methods finish synchronously and return completed tasks, so the host
 * waits on nothing else.
 */
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Dratavo.MobiControl.DataTypes;
using Dratavo.DorriRo.VideoAgent.Comm.Client;
using Dratavo.DorriRo.VideoAgent.Configuration.Options;
using Dratavo.DorriRo.VideoAgent.Contracts.Comm;
using Microsoft.Extensions.Options;

namespace Dratavo.DorriRo.VideoAgent.Hosting;

public class VideoAgentBackgroundService : IHostedService
{
    private readonly ILogger<VideoAgentBackgroundService> _logger;
    private readonly IXvaServerChannel _xvaServerChannel;
    private readonly IXdsConnectionManager _xdsConnectionManager;

    public VideoAgentBackgroundService(
        ILogger<VideoAgentBackgroundService> logger,
        IXvaServerChannel xvaServerChannel,
        IXdsConnectionManager xdsConnectionManager)
    {
        _logger = logger;
        _xvaServerChannel = xvaServerChannel;
        _xdsConnectionManager = xdsConnectionManager;
    }

    public Task StartAsync(CancellationToken cancellationToken)
    {
        _logger.LogInformation("Starting Video Agent");

        // Register this server service channel so the incoming XDS can call into it
        ServiceChannelFactory.RegisterService(_xvaServerChannel, false);

        // Started only after the registration above, so the channel is already in place when the
        // connection manager starts.
        _xdsConnectionManager.Start();

        return Task.CompletedTask;
    }

    public Task StopAsync(CancellationToken cancellationToken)
    {
        _logger.LogInformation("Stopping Video Agent");
        _xdsConnectionManager.Stop();
        return Task.CompletedTask;
    }
}
