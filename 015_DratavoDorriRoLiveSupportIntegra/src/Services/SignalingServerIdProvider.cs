/*
 * Identifies this signaling server as the XDS type and uses the current host's public id as its
 * server id. The id is captured once, as a string, when the object is constructed.
 */
using Dratavo.DorriRo.Framework.Client.Providers;
using Dratavo.DorriRo.LiveSupport.InterServerMessaging;
using Dratavo.DorriRo.LiveSupport.SignalingService.Common.Interfaces;


namespace Dratavo.DorriRo.LiveSupport.Integration.Xds.Services
{
    public class SignalingServerIdProvider : ISignalingServerInfoProvider
    {
        private readonly string _instanceId;

        public SignalingServerIdProvider(IReadOnlyHostProvider hostProvider)
        {
            _instanceId = hostProvider.CurrentHost.HostPublicId.ToString();
        }


        public SignalingServerType ServerType => SignalingServerType.XDS;

        public string GetServerId()
        {
            return _instanceId;
        }
    }
}
