/*
 * Reports this server as an XDS signaling server and identifies it by the current host's public
 * id. The id is read once in the constructor and the same string is returned on every GetServerId
 * call.
 */
using Dratavo.HelpDesk.Framework.Client.Providers;
using Dratavo.Mellerex.SignalingService.Common.Interfaces;
using Dratavo.DorriRo.Chat.InterServerMessaging;

namespace Dratavo.Mellerex.Integration.Xds.Services
{
    public class SignalingServerIdProvider: ISignalingServerInfoProvider
    {
        private readonly string _serverId;

        public SignalingServerIdProvider(IReadOnlyHostProvider hostProvider)
        {
            _serverId = hostProvider.CurrentHost.HostPublicId.ToString();
        }

        public SignalingServerType ServerType => SignalingServerType.XDS;

        public string GetServerId()
        {
            return _serverId;
        }
    }
}
