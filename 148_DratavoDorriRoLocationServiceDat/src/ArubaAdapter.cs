/*
 * Serves the location service as its data adapter for Aruba providers. Each public operation asks
 * the factory for a new client built from the provider configuration, makes one call on it, and
 * disposes the client when that call ends. Cancellation exceptions from any step are rethrown as a
 * timeout business exception, and all other exceptions pass through unchanged. Testing a
 * connection first checks the REST connection and then asks a resolved connection checker for the
 * streaming status.
 */
using Microsoft.Extensions.Logging;

using Dratavo.DorriRo.LocationService.DataAdapters.Aruba.Location.Client;
using Dratavo.DorriRo.LocationService.DataAdapters.Aruba.Location.Connections;
using Dratavo.DorriRo.LocationService.DataAdapters.Aruba.Location.Exceptions;
using Dratavo.DorriRo.LocationService.Framework.Contracts.AccessPoints;
using Dratavo.DorriRo.LocationService.Framework.Contracts.Comm;
using Dratavo.DorriRo.LocationService.Framework.Contracts.DataProviders;
using Dratavo.DorriRo.LocationService.Framework.Contracts.Locations;

namespace Dratavo.DorriRo.LocationService.DataAdapters.Aruba.Location;

internal class ArubaAdapter(IArubaClientFactory arubaClientFactory, ILocationServiceClient locationServiceClient, ILogger<ArubaAdapter> logger) : ILocationDataAdapterInternal
{
    private readonly IArubaClientFactory _arubaClientFactory = arubaClientFactory;
    private readonly ILocationServiceClient _locationServiceClient = locationServiceClient;
    private readonly ILogger<ArubaAdapter> _logger = logger;

    public async Task<byte[]> GetFloorImage(FloorReference floorReference, Framework.Contracts.DataProviders.DataProvider configuration, CancellationToken cancellationToken)
    {
        // A null reference or an empty outgoing id leaves nothing to ask Aruba for, so this fails
        // before any client is created.
        if (floorReference == null || string.IsNullOrEmpty(floorReference.OutgoingId))
        {
            throw ArubaBusinessLogicException.ArubaFloorImageUnavailable();
        }

        try
        {
            // The using declaration disposes the client when the try block exits, including when
            // the call throws.
            using var client = await _arubaClientFactory.CreateClient(configuration, cancellationToken);
            return await client.GetFloorImage(floorReference.OutgoingId!, cancellationToken);
        }
        catch (Exception ex) when (ex is TaskCanceledException or OperationCanceledException)
        {
            // A cancelled token is reported as a timeout the same way as a real timeout, and the
            // original exception is kept as the cause.
            throw ArubaBusinessLogicException.Timeout(ex);
        }
    }

    public async Task<Map> GetMapHierarchy(Framework.Contracts.DataProviders.DataProvider configuration, CancellationToken cancellationToken)
    {
        try
        {
            using var client = await _arubaClientFactory.CreateClient(configuration, cancellationToken);
            return await client.GetMapHierarchy(cancellationToken);
        }
        catch (Exception ex) when (ex is TaskCanceledException or OperationCanceledException)
        {
            throw ArubaBusinessLogicException.Timeout(ex);
        }
    }

    public async Task<ConnectionStatus> TestConnection(Framework.Contracts.DataProviders.DataProvider configuration, CancellationToken cancellationToken)
    {
        // Of all these operations, only this one rejects a null configuration up front, with an
        // ArgumentNullException.
        VerifyConfiguration(configuration);

        try
        {
            using var client = await _arubaClientFactory.CreateClient(configuration, cancellationToken);
            var isConnected = await client.TestConnection(cancellationToken);

            // When the REST check fails, the streaming check is skipped and the status carries the
            // localization key for an invalid REST API URL.
            if (!isConnected)
                return ConnectionStatus.Disconnected(configuration.Id, "ls_Aruba_InvalidRestApiUrl");

            // The streaming status comes from a connection checker resolved through the location
            // service client.
            var connectionChecker = await _locationServiceClient.GetService<IConnectionChecker>(Guid.Empty);

            if (connectionChecker != null)
                return connectionChecker.CheckConnection(configuration.Id);

            // With no checker available, the method logs an error and returns a generic
            // disconnected status instead of throwing.
            _logger.LogError("There is no LocationService instance available to check the Streaming Connection status for DataProviderId: {Id}", configuration.Id);
            return ConnectionStatus.Disconnected(configuration.Id, "ls_Grid_Data_Providers_Status_Disconnected");
        }
        catch (Exception ex) when (ex is TaskCanceledException or OperationCanceledException)
        {
            throw ArubaBusinessLogicException.Timeout(ex);
        }
    }

    public async Task<List<AccessPoint>> GetAccessPoints(Framework.Contracts.DataProviders.DataProvider configuration, FloorReference floorReference, Guid floorImageId, CancellationToken cancellationToken)
    {
        // Only a null id is rejected here; an empty string is still passed on to the client.
        if (floorReference.OutgoingId == null)
            throw ArubaBusinessLogicException.ArubaAccessPointsUnavailable("OutgoingId is null, unable to get Access Points");

        try
        {
            using var client = await _arubaClientFactory.CreateClient(configuration, cancellationToken);
            return await client.GetAccessPoints(floorReference.OutgoingId, floorImageId, cancellationToken);
        }
        catch (Exception ex) when (ex is TaskCanceledException or OperationCanceledException)
        {
            throw ArubaBusinessLogicException.Timeout(ex);
        }
    }

    /// <summary>
    /// Identifies the provider type that this adapter serves.
    /// </summary>
    public DataProviderType DataProviderType => DataProviderType.Aruba;

    private static void VerifyConfiguration(Framework.Contracts.DataProviders.DataProvider configuration)
    {
        ArgumentNullException.ThrowIfNull(configuration, nameof(configuration));
    }
}
