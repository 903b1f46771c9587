/*
 * Connects the tunnel config model to a log4net logger named for this class and to the injected
 * tunnel service monitor.
 */
using log4net;

using Dratavo.DorriRo.Utility.Admin.Framework.Services;

namespace Dratavo.DorriRo.Utility.Admin.Framework.Config
{
    public class LiveTunnelConfig : TunnelConfigModel, ILiveTunnelConfig
    {
        public LiveTunnelConfig(
            ITunnelServiceMonitor serviceMonitor)
            : base(LogManager.GetLogger(typeof(LiveTunnelConfig)), serviceMonitor)
        {
        }
    }
}
