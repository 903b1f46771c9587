/*
 * Streams app data-usage records from the external API and inserts each one as soon as it arrives,
 * handing the token to both the stream and every insert.
 */
using Application.Abstractions;
using Application.Features.OI.Collection.Abstractions;
using Domain.Entities;
using Domain.ValueObjects;

namespace Application.Features.OI.Collection.PeriodicCollectors;

public sealed class AppDataUsageCollector(IExternalApi<AppDataUsageInfo> api,
    IGenericRepository<AppDataUsageEntity> repository) : ICollector<AppDataUsageEntity>
{
    public async Task Collect(CancellationToken token)
    {
        await foreach (var info in api.Fetch().WithCancellation(token))
        {
            // State, DefaultNetworkStatus and Tag are not taken from the API and are always
            // written as 0, while NetworkType is stored as its integer cast.
            await repository.Insert(new AppDataUsageEntity
            {
                NetworkType = (int)info.NetworkType,
                AppId = info.AppId,
                StartTime = info.From,
                EndTime = info.To,
                Download = info.BytesReceived,
                Upload = info.BytesSent,
                IsRoaming = info.IsRoaming,
                State = 0,
                DefaultNetworkStatus = 0,
                Metered = info.Metered,
                Tag = 0
            }, token);
        }
    }
}
