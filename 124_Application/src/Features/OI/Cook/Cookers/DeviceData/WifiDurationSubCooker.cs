/*
 * Adds up the whole seconds within a period during which the device was connected to Wi-Fi. It
 * treats the period's readings as state changes and uses the last reading before the period to
 * find the starting state.
 */
using Application.Abstractions;
using Domain.Entities;
using Domain.ValueObjects;

namespace Application.Features.OI.Cook.Cookers.DeviceData;

public sealed class WifiDurationSubCooker(
    IGenericRepository<WifiEntity> repository)
{
    public async Task<int> GetAggregate(
        TimePeriod period)
    {
        var wifiSignals = await repository.GetByPeriod(period);
        if (wifiSignals.Count == 0)
            return 0;

        var wifiOnBefore = await repository.GetBefore(period.StartTime);

        var onWifi = false;
        DateTimeOffset currentStateStart;

        // A reading before the period with a non-empty Bssid means the device was already
        // connected, so counting starts at the period start.
        if (wifiOnBefore != null && wifiOnBefore.Bssid != Bssid.Empty.ToString())
        {
            onWifi = true;
            currentStateStart = period.StartTime;
        }
        else
        {
            currentStateStart = wifiSignals.First().CreatedAt;
        }

        var totalSeconds = TimeSpan.Zero;
        // Each reading closes the open interval, counting it only if connected, then opens a new
        // one. For example, connected before 10:00, disconnect at 10:20, reconnect at 10:40,
        // period end 11:00: 20 + 20 minutes = 2400 seconds.
        foreach (var signal in wifiSignals)
        {
            if (onWifi)
                totalSeconds = totalSeconds.Add(signal.CreatedAt - currentStateStart);

            onWifi = !signal.IsDisconnected();
            currentStateStart = signal.CreatedAt;
        }

        if (onWifi)
            totalSeconds = totalSeconds.Add(period.EndTime - currentStateStart);

        // The cast truncates fractional seconds.
        return (int)totalSeconds.TotalSeconds;
    }
}
