using Application.Abstractions;
using Application.Features.OI.Collection.Abstractions;
using Domain.Entities;
using Domain.ValueObjects;

namespace Application.Features.OI.Collection.PeriodicCollectors;

/// <summary>
/// Stores one VPN status row for every item the API yields, keeping only the connect type and the
/// active flag.
/// </summary>
public sealed class VpnStatusCollector : ICollector<VpnStatusEntity>
{
    private readonly IGenericRepository<VpnStatusEntity> _repository;
    private readonly IExternalApi<VpnInfo> _api;

    public VpnStatusCollector(IGenericRepository<VpnStatusEntity> repository, IExternalApi<VpnInfo> api)
    {
        _repository = repository;
        _api = api;
    }

    public async Task Collect(CancellationToken token)
    {
        await foreach (var vpnInfo in _api.Fetch().WithCancellation(token))
        {
            var entity = new VpnStatusEntity
            {
                ConnectType = vpnInfo.ConnectType,
                IsVpnActive = vpnInfo.IsVpnActive
            };
            await _repository.Insert(entity, token);
        }
    }
}
