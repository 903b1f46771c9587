using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using log4net;
using Dratavo.DorriRo.Framework.Configuration.Providers;
using Dratavo.DorriRo.Framework.MobiControl;
using Dratavo.DorriRo.Framework.MobiControl.Client;
using Dratavo.DorriRo.Framework.MobiControl.Client.Models;
using Dratavo.DorriRo.Service.Contracts.Device;
using Dratavo.DorriRo.Framework.Session.Services;

namespace Dratavo.DorriRo.Service.Device.RestApi.Providers
{
    /// <summary>
    /// The pieces of the provider read its logger under other names than DeviceProvider.McClients sets it
    /// (in some thirty lines), and one of them asks for a connection's client with a nullable id.
    /// </summary>
    public partial class DeviceProvider
    {
        private static ILog _log => Log;

        private static ILog Logger => Log;

        private IMcPublicService GetMcPublicServiceFromConnectionId(int? connectionId, string authToken = null) => GetPublicClientForConnectionId(connectionId.Value, authToken);
    }
}
