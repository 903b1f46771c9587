/*
 * Turns each location fix from the external API into a LocationEntity row, splitting the
 * coordinate into separate latitude and longitude fields and inserting as the stream yields.
 */
using Application.Abstractions;
using Application.Features.OI.Collection.Abstractions;
using Domain.Entities;
using Domain.ValueObjects;

namespace Application.Features.OI.Collection.PeriodicCollectors;

public sealed class LocationCollector(
    IExternalApi<LocationInfo> api,
    IGenericRepository<LocationEntity> repository)
    : ICollector<LocationEntity>
{
    public async Task Collect(CancellationToken token)
    {
        await foreach (var info in api.Fetch().WithCancellation(token))
        {
            // Accuracy and Provider are copied as given, and no fix is filtered out here.
            await repository.Insert(new LocationEntity
            {
                Latitude = info.Coordinate.Latitude,
                Longitude = info.Coordinate.Longitude,
                Accuracy = info.Accuracy,
                Provider = info.Provider
            }, token);
        }
    }
}
