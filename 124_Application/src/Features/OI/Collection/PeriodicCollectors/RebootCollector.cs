using Application.Abstractions;
using Application.Features.OI.Collection.Abstractions;
using Domain.Entities;
using Domain.ValueObjects;
using System;

namespace Application.Features.OI.Collection.PeriodicCollectors;

/// <summary>
/// Stores reboot records fetched from the external API, comparing each against the latest stored
/// record.
/// </summary>
internal sealed class RebootCollector : ICollector<RebootEntity>
{
    private readonly IExternalApi<RebootInfo> _api;
    private readonly IGenericRepository<RebootEntity> _repository;

    public RebootCollector(IExternalApi<RebootInfo> api, IGenericRepository<RebootEntity> repository)
    {
        _api = api;
        _repository = repository;
    }

    public async Task Collect(CancellationToken token = default)
    {
        var logs = await _repository.GetAll(token);
        var prev = logs.LastOrDefault();
        await foreach (var log in _api.Fetch().WithCancellation(token))
        {
            // A reboot is inserted when nothing is stored yet, or when this reboot time is later
            // than the reboot time of the last stored record. Equal times are not inserted.
            if (prev is null || prev.RebootTime < log.RebootTime)
            {
                var entity = new RebootEntity { InstanceId = log.InstanceId, RebootTime = log.RebootTime };
                await _repository.Insert(entity, token);
            }
        }
    }
}
