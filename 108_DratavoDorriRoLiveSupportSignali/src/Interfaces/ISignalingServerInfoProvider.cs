/*
 * Declares how a component gets this signaling server's type and string identifier.
 */
using Dratavo.DorriRo.LiveSupport.InterServerMessaging;

namespace Dratavo.DorriRo.LiveSupport.SignalingService.Common.Interfaces;

public interface ISignalingServerInfoProvider
{
    SignalingServerType ServerType { get; }

    string GetServerId();
}
