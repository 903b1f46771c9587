/*
 * Sums the seconds spent on Wi-Fi in a period by walking its samples and adding each interval that
 * began while connected.
 */
using Application.Abstractions;
using Domain.Entities;
using Domain.ValueObjects;

namespace Application.Features.OI.Cook.Cookers.DeviceData;

public sealed class WifiDurationSubCooker
{
    private const string NO_WIFI = "NO_WIFI";
    private readonly IGenericRepository<WifiEntity> _repository;

    public WifiDurationSubCooker(IGenericRepository<WifiEntity> repository)
    {
        _repository = repository;
    }

    public async Task<int> GetAggregate(TimePeriod period)
    {
        var wifiSignals = await _repository.GetByPeriod(period);

        if (wifiSignals.Count == 0)
        {
            return 0;
        }

        var beforeWifi = await _repository.GetBefore(period.StartTime);

        var isConnected = false;
        DateTimeOffset connectedSince;
        // A connected row before the period makes the first interval start at that row's
        // timestamp.
        if (beforeWifi != null && beforeWifi.Bssid != Bssid.Empty.ToString())
        {
            isConnected = true;
            connectedSince = beforeWifi.CreatedAt;
        }
        else
        {
            connectedSince = wifiSignals.First().CreatedAt;
        }

        var total = TimeSpan.Zero;
        // For example, samples at 0s (connected), 60s (NO_WIFI) and 100s (connected), with no
        // earlier row, give 60. Time after the last sample isn't counted.
        foreach (var t in wifiSignals)
        {
            if (isConnected)
            {
                total += t.CreatedAt - connectedSince;
            }

            isConnected = t.Bssid != NO_WIFI;
            connectedSince = t.CreatedAt;
        }

        return (int)total.TotalSeconds;
    }
}
