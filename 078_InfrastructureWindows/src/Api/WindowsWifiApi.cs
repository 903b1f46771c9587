using System.Net.NetworkInformation;
using System.Net.Sockets;
using Application.Abstractions;
using Domain.ValueObjects;
using Microsoft.Extensions.Logging;
using Windows.Devices.WiFi;
using Windows.Networking.Connectivity;

namespace Infrastructure.Windows.Api;

/// <summary>
/// The connected WLAN profile and the access points its adapter last saw. Yields nothing when no
/// Wi-Fi is connected or the lookup fails.
/// </summary>
internal sealed class WindowsWifiApi(ILogger<WindowsWifiApi> logger) : IExternalApi<WifiInfo>
{
    public async IAsyncEnumerable<WifiInfo> Fetch()
    {
        if (await GetWifiInfo() is { } info)
            yield return info;
    }

    private async Task<WifiInfo?> GetWifiInfo()
    {
        try
        {
            var profiles = await NetworkInformation.FindConnectionProfilesAsync(new ConnectionProfileFilter
            {
                IsWlanConnectionProfile = true,
                IsConnected = true
            });
            var profile = profiles.FirstOrDefault();
            if (profile is null) return null;

            var adapterId = profile.NetworkAdapter.NetworkAdapterId;
            var adapter = (await WiFiAdapter.FindAllAdaptersAsync())
                .FirstOrDefault(a => a.NetworkAdapter.NetworkAdapterId == adapterId);
            var networks = adapter?.NetworkReport.AvailableNetworks.ToList() ?? [];
            var ssid = profile.WlanConnectionProfileDetails.GetConnectedSsid();
            // The report marks no network as connected: the strongest access point of the
            // connected SSID stands for it.
            var connected = networks.Where(n => n.Ssid == ssid).MaxBy(n => n.NetworkRssiInDecibelMilliwatts);

            var nic = NetworkInterface.GetAllNetworkInterfaces()
                .FirstOrDefault(n => n.Id.Equals(adapterId.ToString("B"), StringComparison.OrdinalIgnoreCase));
            var ipProperties = nic?.GetIPProperties();

            return new WifiInfo
            {
                Ssid = ssid,
                SignalStrength = profile.GetSignalBars() ?? 0,
                Bssid = connected is null ? Bssid.Empty : new Bssid(connected.Bssid),
                Frequency = connected?.ChannelCenterFrequencyInKilohertz ?? 0, // kHz, as the Wi-Fi band lookup reads it
                IsMetered = profile.GetConnectionCost().NetworkCostType != NetworkCostType.Unrestricted,
                Dns = ipProperties?.DnsAddresses.FirstOrDefault()?.ToString() ?? "",
                SubnetMask = ipProperties?.UnicastAddresses
                    .FirstOrDefault(a => a.Address.AddressFamily == AddressFamily.InterNetwork)?.IPv4Mask.ToString() ?? "",
                AvailableAccessPoints = networks.Select(n => new BssidData
                {
                    Bssid = n.Bssid,
                    Level = (int)n.NetworkRssiInDecibelMilliwatts,
                    Connected = n == connected ? 1 : 0
                }).ToList(),
                Channel = 0 // Not used
            };
        }
        catch (Exception e)
        {
            logger.LogError("Reading Wi-Fi failed: {Message}", e.Message);
            return null;
        }
    }
}
