/*
 * Edits the tunnel port settings. On Save it writes the port and reloads both this copy and the
 * live tunnel copy, but only while the tunnel service is installed.
 */
using log4net;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Framework.SelfHost.Configuration;
using Dratavo.DorriRo.Utility.Admin.Framework.Services;
using System;

namespace Dratavo.DorriRo.Utility.Admin.Framework.Config
{
    public class MutableTunnelConfig : TunnelConfigModel, IMutableTunnelConfig
    {
        public MutableTunnelConfig(ILiveTunnelConfig liveTunnelConfig, ITunnelServiceMonitor tunnelServiceMonitor)
            : base(LogManager.GetLogger(typeof(MutableTunnelConfig)), tunnelServiceMonitor)
        {
            // Only a LiveTunnelConfig is accepted; any other implementation fails the cast and is
            // reported as a null argument.
            LiveConfig = liveTunnelConfig as LiveTunnelConfig ?? throw new ArgumentNullException(nameof(liveTunnelConfig));
        }

        private LiveTunnelConfig LiveConfig { get; }

        public void Save()
        {
            if (IsServiceInstalled)
            {
                SavePortNumber();
                Load();
                LiveConfig.Load();
            }
        }
    }
}
