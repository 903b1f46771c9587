/*
 * Location monitor that returns the coordinate from the first location reading, or an empty string
 * when the API yields nothing, so callers receive an object in either case.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Domain.ValueObjects;
using Application.Features.FMD.Interfaces;
using Application.Abstractions;

namespace Application.Features.FMD.FindMonitors;

internal class LocationFindMonitor(
    IExternalApi<LocationInfo> api) : IFindMonitor
{
    private readonly IExternalApi<LocationInfo> _api = api;

    public string GetMonitorType()
    {
        return "Location";
    }

    public async Task<object> Monitor()
    {
        var raw = await _api.Fetch().FirstOrDefaultAsync();
        return raw != null ? raw.Coordinate : string.Empty;
    }

}
