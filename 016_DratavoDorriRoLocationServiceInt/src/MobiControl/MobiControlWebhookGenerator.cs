/*
 * Makes sure every MobiControl connection has a data provider and processed webhooks. The public
 * entry reads the MobiControl public URL, and the private step stops with an error log if that URL
 * is blank. Otherwise it loads all connections and all MobiControl providers once. For each
 * connection it asks the provider manager for a matching or new provider, then hands that
 * provider, the connection id and the URL to the webhook processor.
 */
using Microsoft.Extensions.Logging;
using Dratavo.DorriRo.LocationService.Database.Access.DataProviders;
using Dratavo.DorriRo.LocationService.Database.Access.DeviceInfo;
using Dratavo.DorriRo.LocationService.Framework.Contracts.DataProviders;
using Dratavo.DorriRo.LocationService.Framework.Contracts.MobiControl;

namespace Dratavo.DorriRo.LocationService.Integration.ManagementService.MobiControl;

internal class MobiControlWebhookGenerator : IMobiControlWebhookGenerator
{
    private readonly ILogger<MobiControlWebhookGenerator> _logger;
    private readonly IDataProviderEndpointsRepository _providerTypeRepository;
    private readonly IWebhookDataProviderManager _dataProviderManager;
    private readonly IWebhookProcessor _webhookProcessor;
    private readonly IDataProviderRepository _providerRepository;
    private readonly IXSightCookRepository _connectionsRepository;

    public MobiControlWebhookGenerator(
        IXSightCookRepository connectionsRepository,
        IDataProviderRepository providerRepository,
        IDataProviderEndpointsRepository providerTypeRepository,
        IWebhookDataProviderManager dataProviderManager,
        IWebhookProcessor webhookProcessor,
        ILogger<MobiControlWebhookGenerator> logger)
    {
        _connectionsRepository = connectionsRepository;
        _providerRepository = providerRepository;
        _providerTypeRepository = providerTypeRepository;
        _logger = logger;
        _webhookProcessor = webhookProcessor;
        _dataProviderManager = dataProviderManager;
    }

    public async Task CheckAndUpdateWebhooks(CancellationToken cancellationToken)
    {
        var mobiControlUrl = await _providerTypeRepository.GetPublicUrl(DataProviderType.MobiControl, cancellationToken);

        await UpdateWebhooks(mobiControlUrl, cancellationToken);
    }

    private async Task UpdateWebhooks(string mobiControlUrl, CancellationToken cancellationToken)
    {
        if (string.IsNullOrWhiteSpace(mobiControlUrl))
        {
            _logger.LogError("MobiControl service url has not been set in Location Service. Unable to generate webhooks");
            return;
        }

        var mcConnections = await _connectionsRepository.GetAllMcConnections(cancellationToken);

        // Providers are fetched once before the loop, and the same list goes to every
        // GetOrCreateProvider call. A provider created for one connection is therefore not in the
        // list seen by later connections in this pass.
        var mcProviders = await _providerRepository.GetByProviderType(DataProviderType.MobiControl, cancellationToken);

        foreach (var mcConnection in mcConnections)
        {
            // Each connection has its own try block, so a failure for one installation is logged
            // and the loop moves on to the next.
            try
            {
                var provider = await _dataProviderManager.GetOrCreateProvider(mcConnection.McInstallationId, mcProviders, cancellationToken);
                if (provider == null)
                {
                    _logger.LogError("Data provider was created for the connection {McInstallationId} but could not be found.", mcConnection.McInstallationId);
                    continue;
                }

                // The processor receives the connection id, while the provider was looked up by
                // the installation id.
                await _webhookProcessor.ProcessProvider(mcConnection.McConnectionId, provider, mobiControlUrl, cancellationToken);

                _logger.LogDebug("MobiControl installation {McInstallationId} webhook processing complete", mcConnection.McInstallationId);
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Error while creating DataProvider for MobiControl installation {McInstallationId}", mcConnection.McInstallationId);
            }
        }
    }
}
