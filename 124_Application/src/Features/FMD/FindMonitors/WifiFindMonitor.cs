/*
 * Wi-Fi monitor that awaits the first reading from the Wi-Fi API and the first from the external
 * Wi-Fi API, then merges them into an FdWifiInfo. It returns an empty string only when the Wi-Fi
 * reading is missing.
 */
using Application.Abstractions;
using Application.Features.FMD.Interfaces;
using Application.Features.FMD.Models;
using Domain.ValueObjects;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Application.Features.FMD.FindMonitors;

internal class WifiFindMonitor(
    IExternalApi<WifiInfo> api,
    IExternalApi<WifiExternalInfo> externalApi) : IFindMonitor
{
    private readonly IExternalApi<WifiInfo> _wifiApi = api;
    private readonly IExternalApi<WifiExternalInfo> _wifiExternalApi = externalApi;

    public string GetMonitorType()
    {
        return "Wifi";
    }

    public async Task<object> Monitor()
    {
        var raw = await _wifiApi.Fetch().FirstOrDefaultAsync();
        var externalRaw = await _wifiExternalApi.Fetch().FirstOrDefaultAsync();
        if (raw is null) return string.Empty;
        // The external reading is optional: without it, the MAC becomes the text of Bssid.Empty
        // and both IPs are empty, while signal strength, SSID and BSSID still come from the Wi-Fi
        // reading.
        return new FdWifiInfo
        {
            SignalStrength = raw.SignalStrength,
            Ssid = raw.Ssid,
            Bssid = raw.Bssid.ToString(),
            Mac = externalRaw?.Mac.ToString() ?? Bssid.Empty.ToString(),
            InternalIp = externalRaw?.InternalIp ?? string.Empty,
            PublicIp = externalRaw?.PublicIp ?? string.Empty
        };
    }
}
