/*
 * Cellular monitor that awaits the first reading from the cellular API and maps signal strength,
 * network type, cell id, MAC and the internal and public IPs onto an anonymous object whose
 * property names become the serialized keys.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Domain.ValueObjects;
using Application.Features.FMD.Interfaces;
using Application.Abstractions;

namespace Application.Features.FMD.FindMonitors;

internal class CellularFindMonitor(
    IExternalApi<CellularInfo> api) : IFindMonitor
{
    private readonly IExternalApi<CellularInfo> _api = api;

    public string GetMonitorType()
    {
        return " Cellular";
    }

    public async Task<object> Monitor()
    {
        var raw = await _api.Fetch().FirstOrDefaultAsync();
        // With no reading, the method returns an empty string in place of the object.
        if (raw is null) return string.Empty;
        return new
        {
            cellRssi = raw.SignalStrength,
            cellType = raw.DataNetworkType,
            cellId = raw.CellId,
            cellMac = raw.Mac,
            cellLclIp = raw.InternalIp,
            cellPublicIp = raw.PublicIp
        };
    }

}
