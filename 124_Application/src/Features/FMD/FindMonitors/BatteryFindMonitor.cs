/*
 * Battery monitor that awaits the first reading from the battery API and returns an anonymous
 * object with level and temperature, or an empty string when no reading arrives.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Domain.ValueObjects;
using Application.Features.FMD.Interfaces;
using Application.Abstractions;

namespace Application.Features.FMD.FindMonitors;

internal class BatteryFindMonitor(
    IExternalApi<BatteryInfo> api) : IFindMonitor
{
    private readonly IExternalApi<BatteryInfo> _api = api;

    public string GetMonitorType()
    {
        return "Battery";
    }

    public async Task<object> Monitor()
    {
        var raw = await _api.Fetch().FirstOrDefaultAsync();
        if (raw is null) return string.Empty;
        // The temperature is scaled by ten and rounded to an int; for example, 36.57 C becomes
        // 365.7, which rounds to 366.
        return new
        {
            batteryLevel = raw.Level,
            batteryTemp = (int)Math.Round(raw.TemperatureC * 10)
        };
    }

}
