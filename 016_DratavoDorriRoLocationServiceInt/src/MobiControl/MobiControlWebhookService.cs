/*
 * Runs a hosted background loop that triggers the webhook generator and then waits for the
 * configured check interval, until the service stops. A pass runs only when the location service
 * client reports an available server. An error from a pass is logged and the loop continues.
 */
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Dratavo.DorriRo.LocationService.Framework.Contracts.Comm;
using Dratavo.DorriRo.LocationService.Framework.Contracts.MobiControl;

namespace Dratavo.DorriRo.LocationService.Integration.ManagementService.MobiControl;

public class MobiControlWebhookService : BackgroundService
{
    private readonly IMobiControlWebhookGenerator _generator;
    private readonly ILocationServiceClient _client;
    private readonly ILogger<MobiControlWebhookService> _logger;
    private MobiControlLocationWebhookConfig _config;

    public MobiControlWebhookService(
        IMobiControlWebhookGenerator generator,
        ILocationServiceClient client,
        IOptionsMonitor<MobiControlLocationWebhookConfig> config,
        ILogger<MobiControlWebhookService> logger)
    {
        ArgumentNullException.ThrowIfNull(config);

        _generator = generator;
        _client = client;
        _config = config.CurrentValue;
        // The whole config object is replaced on change, so the next wait uses the new interval
        // without a restart.
        config.OnChange(s => _config = s);
        _logger = logger;
    }

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        while (!stoppingToken.IsCancellationRequested)
        {
            try
            {
                if (_client.GetAvailableServer() is not null)
                {
                    await _generator.CheckAndUpdateWebhooks(stoppingToken);
                }
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Encountered error checking and updating MobiControl webhooks.");
            }

            await WaitForNextCheck(stoppingToken);
        }
    }

    private async Task WaitForNextCheck(CancellationToken stoppingToken)
    {
        // Seconds become milliseconds, so the default 3600 gives a 3,600,000 ms wait. On stop the
        // delay throws, and because this call is outside the try block, that ends the loop.
        await Task.Delay(_config.WebhookCheckIntervalSeconds * 1000, stoppingToken);
    }
}
