/*
 * Reports this server to the signaling service as a LANDANIX-type server whose id is the
 * landanix_instance_id configuration value.
 */
using Ida.Server.Common;
using Dratavo.DorriRo.LiveSupport.InterServerMessaging;
using Dratavo.DorriRo.LiveSupport.SignalingService.Common.Interfaces;

namespace Ida.Server.Chat;

internal class SignalingServerInfoProvider : ISignalingServerInfoProvider
{
    private readonly string _landanixInstanceId;

    public SignalingServerInfoProvider(IConfigurationService configurationService)
    {
        var landanixConfiguration = configurationService.Get();
        // Read once at construction, so later configuration changes are not seen by GetServerId.
        _landanixInstanceId = landanixConfiguration.AppConfiguration["landanix_instance_id"];
    }

    public SignalingServerType ServerType => SignalingServerType.LANDANIX;

    public string GetServerId()
    {
        return _landanixInstanceId;
    }
}
