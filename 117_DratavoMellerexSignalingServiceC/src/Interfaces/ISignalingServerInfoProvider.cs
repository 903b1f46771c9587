/*
 * Reports this server's id and its SignalingServerType.
 */
using Dratavo.DorriRo.Chat.InterServerMessaging;

namespace Dratavo.Mellerex.SignalingService.Common.Interfaces;

public interface ISignalingServerInfoProvider
{
    SignalingServerType ServerType { get; }
    string GetServerId();
}
