/*
 * Copies each cellular signal sample from the external API into a new CellularSignalEntity row,
 * inserting items as they arrive instead of gathering them first.
 */
using Application.Abstractions;
using Application.Features.OI.Collection.Abstractions;
using Domain.Entities;
using Domain.ValueObjects;

namespace Application.Features.OI.Collection.PeriodicCollectors;

public sealed class CellularSignalCollector(
    IExternalApi<CellularInfo> api, 
    IGenericRepository<CellularSignalEntity> repository) 
    : ICollector<CellularSignalEntity>
{
    public async Task Collect(CancellationToken token)
    {
        await foreach (var info in api.Fetch().WithCancellation(token))
        {
            // Every field is copied unchanged, with no filtering or deduplication, so repeated
            // samples become repeated rows.
            await repository.Insert(new CellularSignalEntity
            {
                SignalStrength = info.SignalStrength,
                Carrier = info.Carrier,
                DataNetworkType = info.DataNetworkType,
                VoiceNetworkType = info.VoiceNetworkType,
                OverrideNetworkType = info.OverrideNetworkType,
                IsRoaming = info.IsRoaming
            }, token);
        }
    }
}
