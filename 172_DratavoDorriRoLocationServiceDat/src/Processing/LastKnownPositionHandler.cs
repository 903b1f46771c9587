/*
 * Turns a batch of processed-device events into at most one last-known-position row per device and
 * stores them with a single repository call. Events for unmanaged devices are dropped. The
 * remaining events are grouped by McDeviceId, and only the newest position in each group is kept.
 * Storage failures are logged, not thrown. A single event goes through the same batch path.
 */
using Microsoft.Extensions.Logging;
using Dratavo.DorriRo.LocationService.Database.Access.RawData;
using Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Devices;
using Dratavo.DorriRo.LocationService.Framework.Contracts.EventProcessing;

namespace Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Processing;

/// <summary>
/// Handler which stores device last known position updates
/// in the database from device held by the device store.
/// </summary>
internal sealed class LastKnownPositionHandler(
    ILastKnownPositionRepository repository,
    ILogger<LastKnownPositionHandler> logger)
    : IEventHandler<DeviceProcessedEvent>
{
    /// <inheritdoc />
    public async Task HandleBatch(IEnumerable<DeviceProcessedEvent> eventsToHandle, CancellationToken cancellationToken)
    {
        // Example: managed events for "A" at 10:00, 10:05 and 10:02 give one row for "A" at 10:05.
        // Events with a null McDeviceId share one group and are stored with an empty McDeviceId.
        // Missing coordinates become NaN, and an empty floor Guid becomes a null LocationId.
        var items = eventsToHandle
            .Where(eventToHandle => eventToHandle.Device.IsManaged)
            .GroupBy(eventToHandle => eventToHandle.Device.McDeviceId)
            .Select(group => group.OrderByDescending(item => item.Device.Position.TimedPosition.DateTime).First())
            .Select(eventToHandle => new LastKnownPosition
            {
                TimeStamp = eventToHandle.Device.Position.TimedPosition.DateTime,
                Latitude = eventToHandle.Device.Position.GeoCoordinate?.Latitude ?? double.NaN,
                Longitude = eventToHandle.Device.Position.GeoCoordinate?.Longitude ?? double.NaN,
                LocationId = eventToHandle.Floor?.Id is { } id && id != Guid.Empty
                    ? id
                    : null,
                DataProviderType = eventToHandle.Device.DataProviderType,
                DeviceId = eventToHandle.Device.DeviceId,
                McDeviceId = eventToHandle.Device.McDeviceId ?? "",
                McInstanceId = eventToHandle.Device.McConnectionId,
            })
            .ToList();

        // Only the repository call is guarded, so exceptions raised while building the rows still
        // reach the caller.
        try
        {
            await repository
                .ProcessNewData(items, cancellationToken)
                .ConfigureAwait(false);
        }
        catch (Exception e)
        {
            // The error is swallowed and the batch is not retried here.
            logger.LogError(e, "Error while storing device last known position updates to the database.");
        }
    }

    /// <inheritdoc />
    public Task Handle(DeviceProcessedEvent eventToHandle, CancellationToken cancellationToken) =>
        HandleBatch(new[] { eventToHandle }, cancellationToken);
}
