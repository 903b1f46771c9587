/*
 * Binds the agent-service config model to a log4net logger named for this class and to the
 * injected agent service monitor.
 */
using log4net;

using Dratavo.DorriRo.Utility.Admin.Framework.Services;

namespace Dratavo.DorriRo.Utility.Admin.Framework.Config
{
    public class LiveAgentServiceConfig : AgentServiceConfigModel, ILiveAgentServiceConfig
    {
        public LiveAgentServiceConfig(
            IAgentServiceMonitor serviceMonitor)
            : base(LogManager.GetLogger(typeof(LiveAgentServiceConfig)), serviceMonitor)
        {
        }
    }
}
