using Application.Abstractions;
using Application.Features.OI.Collection.Abstractions;
using Domain.Entities;
using Domain.Enums;
using Domain.ValueObjects;

namespace Application.Features.OI.Collection.PeriodicCollectors;

/// <summary>
/// Stores one Wi-Fi reading per item yielded, along with a hash that identifies the network.
/// </summary>
public sealed class WifiSignalCollector : ICollector<WifiEntity>
{
    private readonly IExternalApi<WifiInfo> _api;
    private readonly IGenericRepository<WifiEntity> _wifiRepository;


    public WifiSignalCollector(IExternalApi<WifiInfo> api, IGenericRepository<WifiEntity> wifiRepository)
    {
        _api = api;
        _wifiRepository = wifiRepository;
    }

    public async Task Collect(CancellationToken token)
    {
        await foreach (var wifiInfo in _api.Fetch().WithCancellation(token))
        {
            var entity = new WifiEntity
            {
                Dns = wifiInfo.Dns,
                Ssid = wifiInfo.Ssid,
                Bssid = wifiInfo.Bssid.ToString(),
                Frequency = wifiInfo.Frequency,
                IsMetered = wifiInfo.IsMetered,
                SignalStrength = wifiInfo.SignalStrength,
                SubnetMask = wifiInfo.SubnetMask,
                Hash = (wifiInfo.Ssid + wifiInfo.Bssid + wifiInfo.Frequency.GetWifiFrequency() + wifiInfo.IsMetered)
                    .Aggregate(0, (hash, x) => hash * 31 + x) % 32768
            };

            await _wifiRepository.Insert(entity, token);
        }
    }
}
