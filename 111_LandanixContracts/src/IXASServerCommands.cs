using System.Collections.Generic;
using System.Threading.Tasks;
using Dratavo.MobiControl.DataTypes;

namespace Landanix.Contracts;

/// <summary>
/// Commands an XDS sends to a LANDANIX server over its comm channel.
/// </summary>
public interface IXASServerCommands
{
    /// <summary>
    /// Registers the calling XDS with its host id, system tick and server-to-server token.
    /// </summary>
    /// <returns>The LANDANIX server's own token, or empty when the registration is refused.</returns>
    [AllowAnonymous]
    Task<string> RegisterClient(string serverId, uint serverTick, string signature);

    Task<GetConnectedDeviceCountResponse> GetConnectedDeviceCount();

    bool ReconnectDeviceToChatService(string deviceId);

    Task ReconnectDeviceToLandanix(string deviceId, string server, string[] otherServers);

    Task RunDeviceConnectionRebalancing(int devicesToDisconnect, Dictionary<string, string[]> priorities);

    /// <summary>
    /// A null profile id asks for a global refresh.
    /// </summary>
    Task NotifyProfileChanged(int? profileId);

    void OnConnectNotifyLiveViewService();
}
