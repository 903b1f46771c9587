/*
 * Yields one VpnInfo that combines two independent checks. The first reports a VPN as active when
 * any network interface that is up has type PPP. The second gives a code from the connected
 * connection profiles: 1 for WWAN, 2 for WLAN, otherwise -1.
 */
using System.Net.NetworkInformation;
using Application.Abstractions;
using Domain.ValueObjects;
using Windows.Networking.Connectivity;

namespace Infrastructure.Windows.Api;

public sealed class WindowsVpnStatusApi : IExternalApi<VpnInfo>
{
    public async IAsyncEnumerable<VpnInfo> Fetch()
    {
        yield return await GetVpnStatus();
    }

    private async Task<VpnInfo> GetVpnStatus()
    {
        var connectionType = await GetConnectionProfile();
        var isVpn = false;

        var networkInterfaces = NetworkInterface.GetAllNetworkInterfaces();
        // Only the first up PPP interface matters, and VPN adapters of any other interface type
        // are not counted.
        foreach (var item in networkInterfaces)
        {
            if (item.OperationalStatus == OperationalStatus.Up &&
                item.NetworkInterfaceType == NetworkInterfaceType.Ppp)
            {
                isVpn = true;
                break;
            }
        }

        return new VpnInfo
        {
            IsVpnActive = isVpn,
            ConnectType = connectionType
        };
    }

    private async Task<int> GetConnectionProfile()
    {
        var connectionProfiles =
            await NetworkInformation.FindConnectionProfilesAsync(new ConnectionProfileFilter
            {
                IsConnected = true
            });
        // Profiles are checked in the order returned, so an earlier WLAN profile wins over a later
        // WWAN one.
        foreach (var profile in connectionProfiles)
        {
            if (profile.IsWwanConnectionProfile)
            {
                return 1;
            }

            if (profile.IsWlanConnectionProfile)
            {
                return 2;
            }
        }

        // Reached when no connected profile is WWAN or WLAN, including when none is connected.
        return -1;
    }
}
