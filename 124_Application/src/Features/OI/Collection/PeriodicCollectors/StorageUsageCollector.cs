using Application.Abstractions;
using Application.Features.OI.Collection.Abstractions;
using Domain.Entities;
using Domain.ValueObjects;

namespace Application.Features.OI.Collection.PeriodicCollectors;

/// <summary>
/// Copies each internal and external storage reading into its own entity, one row per item the API
/// yields.
/// </summary>
public sealed class StorageUsageCollector : ICollector<StorageUsageEntity>
{
    private readonly IExternalApi<StorageInfo> _api;
    private readonly IGenericRepository<StorageUsageEntity> _repository;

    public StorageUsageCollector(IExternalApi<StorageInfo> api,
        IGenericRepository<StorageUsageEntity> repository)
    {
        _api = api;
        _repository = repository;
    }

    /// <summary>
    /// There is no deduplication, so each call stores whatever the API yields, even when it matches
    /// a previous reading.
    /// </summary>
    public async Task Collect(CancellationToken token)
    {
        await foreach (var storageInfo in _api.Fetch().WithCancellation(token))
        {
            var entity = new StorageUsageEntity
            {
                InternalTotal = storageInfo.InternalTotal,
                InternalFree = storageInfo.InternalFree,
                ExternalTotal = storageInfo.ExternalTotal,
                ExternalFree = storageInfo.ExternalFree
            };

            await _repository.Insert(entity, token);
        }
    }
}
