using System.Net.Http;
using System.Net.NetworkInformation;
using Application.Abstractions;
using Domain.ValueObjects;
using Microsoft.Extensions.Logging;
using Windows.Networking;
using Windows.Networking.Connectivity;

namespace Infrastructure.Windows.Api;

/// <summary>
/// Addresses of the connected WLAN link: its IPv4 host name, adapter MAC and the public address
/// the internet sees. Yields nothing when no Wi-Fi is connected.
/// </summary>
internal sealed class WindowsWifiExternalApi(ILogger<WindowsWifiExternalApi> logger, IHttpClientFactory httpClientFactory)
    : IExternalApi<WifiExternalInfo>
{
    public async IAsyncEnumerable<WifiExternalInfo> Fetch()
    {
        var profiles = await NetworkInformation.FindConnectionProfilesAsync(new ConnectionProfileFilter
        {
            IsWlanConnectionProfile = true,
            IsConnected = true
        });
        var profile = profiles.FirstOrDefault();
        if (profile is null) yield break;

        var adapterId = profile.NetworkAdapter.NetworkAdapterId;
        var internalIp = NetworkInformation.GetHostNames()
            .FirstOrDefault(h => h.IPInformation?.NetworkAdapter?.NetworkAdapterId == adapterId && h.Type == HostNameType.Ipv4)
            ?.CanonicalName;
        var mac = NetworkInterface.GetAllNetworkInterfaces()
            .FirstOrDefault(n => n.Id.Equals(adapterId.ToString("B"), StringComparison.OrdinalIgnoreCase))
            ?.GetPhysicalAddress().GetAddressBytes();

        yield return new WifiExternalInfo
        {
            PublicIp = await GetPublicIpAsync(),
            InternalIp = internalIp ?? "",
            Mac = mac is { Length: 6 } ? new Bssid(string.Join(":", mac.Select(b => b.ToString("X2")))) : Bssid.Empty
        };
    }

    private async Task<string> GetPublicIpAsync()
    {
        try
        {
            return await httpClientFactory.CreateClient().GetStringAsync("https://api.ipify.org");
        }
        catch (Exception e)
        {
            logger.LogError("Fetching the public IP failed: {Message}", e.Message);
            return string.Empty;
        }
    }
}
