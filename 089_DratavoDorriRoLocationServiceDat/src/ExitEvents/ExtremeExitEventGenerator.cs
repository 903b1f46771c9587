/*
 * Builds, for one Extreme XIQ data provider, a map from floor location ids to the MAC addresses of
 * clients active on each floor, as the provider-specific step of BaseExitEventGenerator. A service
 * client is created from the provider, and floors with an outgoing id are mapped to XIQ location
 * ids. Active clients for those ids are paged in from XIQ, filtered by the cut-off time, and
 * grouped by floor.
 */
using System.Globalization;
using System.Runtime.CompilerServices;
using Microsoft.Extensions.Logging;
using Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client;
using Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions;
using Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Caching;
using Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Devices;
using Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Generators;
using Dratavo.DorriRo.LocationService.Database.Access.DataProviders;
using Dratavo.DorriRo.LocationService.Database.Access.Locations;
using Dratavo.DorriRo.LocationService.Framework.Contracts.DataProviders;
using Dratavo.DorriRo.LocationService.Framework.Contracts.EventProcessing;
using Dratavo.DorriRo.LocationService.Framework.Contracts.Locations;

namespace Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Position.ExitEvents;

/// <summary>
/// Generates exit events via Extreme XIQ.
/// </summary>
/// <param name="extremeServiceClientFactory">The Extreme service client factory.</param>
/// <param name="eventPublisher">The event publisher.</param>
/// <param name="devicePositionCache">The device position cache.</param>
/// <param name="dataProviderRepository">The data provider repository.</param>
/// <param name="locationRepository">The location repository.</param>
/// <param name="timeProvider">The time provider.</param>
/// <param name="logger">The logger.</param>
internal class ExtremeExitEventGenerator(
    IExtremeServiceClientFactory extremeServiceClientFactory,
    IEventPublisher<DeviceProcessedEvent> eventPublisher,
    IDevicePositionCache devicePositionCache,
    IDataProviderRepository dataProviderRepository,
    ILocationRepository locationRepository,
    TimeProvider timeProvider,
    ILogger<ExtremeExitEventGenerator> logger)
    : BaseExitEventGenerator(
        eventPublisher,
        devicePositionCache,
        dataProviderRepository,
        locationRepository,
        timeProvider,
        logger)
{
    private readonly IExtremeServiceClientFactory _extremeServiceClientFactory = extremeServiceClientFactory;

    /// <inheritdoc />
    protected override DataProviderType ExitEventDataProviderType => DataProviderType.ExtremeXiq;

    /// <inheritdoc />
    protected override async Task<Dictionary<Guid, HashSet<string>>> GetActiveMacAddresses(
        DataProvider dataProvider,
        IList<Floor> floors,
        DateTime cutOffTime,
        CancellationToken cancellationToken)
    {
        var extremeClient = await _extremeServiceClientFactory.CreateClient(dataProvider, cancellationToken);

        // Generate dictionary of extreme ids to location ids.
        var idMapping = new Dictionary<long, Guid>();
        // Floors with a blank OutgoingId are skipped. A non-numeric id makes long.Parse throw,
        // which ends the whole call. If two floors share an id, the later floor wins.
        foreach (var floor in floors.Where(f => !string.IsNullOrWhiteSpace(f.FloorReference.OutgoingId)))
        {
            idMapping[long.Parse(floor.FloorReference.OutgoingId, CultureInfo.InvariantCulture)] = floor.Id;
        }

        var result = new Dictionary<Guid, HashSet<string>>();
        await foreach (var client in
                       GetActiveClients(extremeClient, idMapping.Keys, cancellationToken))
        {
            // Clients last online before the cut-off are dropped. So are clients whose Location_id
            // is not a mapped floor.
            if (client.Online_time < cutOffTime || !idMapping.TryGetValue(client.Location_id, out var locationId))
            {
                continue;
            }

            // A floor gets a set only when its first active client appears, so floors with no
            // clients have no entry in the result.
            if (!result.TryGetValue(locationId, out var addresses))
            {
                // Comparison ignores case, so the same MAC written in upper and lower case is
                // counted once.
                addresses = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                result[locationId] = addresses;
            }

            addresses.Add(client.Mac_address);
        }

        return result;

        // A local iterator streams clients page by page, so callers can stop early and
        // cancellation flows through EnumeratorCancellation.
        async static IAsyncEnumerable<XiqClient> GetActiveClients(
            IExtremeServiceClient extremeClient,
            ICollection<long> floorIds,
            [EnumeratorCancellation] CancellationToken cancellationToken)
        {
            // Pages are numbered from 1 with at most 100 clients each; the loop ends only through
            // the breaks below.
            for (var page = 1; ; page++)
            {
                var results = await extremeClient.ListActiveClientsAsync(
                    location_id: floorIds,
                    page: page,
                    limit: 100,
                    view:
                    [
                        XiqClientView.BASIC
                    ],
                    cancellationToken: cancellationToken);
                // A null response, null Data or an empty page ends the paging.
                if (!(results?.Data?.Count > 0))
                {
                    break;
                }

                foreach (var client in results.Data)
                {
                    yield return client;
                }

                // Stops once the current page reaches Total_pages. For example, Total_pages = 3
                // fetches pages 1, 2 and 3, then breaks.
                if (!(results.Page < results.Total_pages))
                {
                    break;
                }
            }
        }
    }
}
