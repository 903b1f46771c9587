/*
 * Supplies the Windows service name to watch to the base ServiceMonitor, along with Prism's event
 * aggregator. The name comes from the AgentServiceName app setting, or a built-in default when
 * that key is absent.
 */
using System.Configuration;

using Prism.Events;

using Dratavo.DorriRo.Utility.Admin.Framework.Config;

namespace Dratavo.DorriRo.Utility.Admin.Framework.Services
{
    public class AgentServiceMonitor : ServiceMonitor, IAgentServiceMonitor
    {
        public static string AgentServiceName
        {
            get
            {
                return ConfigurationManager.AppSettings["AgentServiceName"] ?? "SOTIXSightAgentService";
            }
        }

        public AgentServiceMonitor(IEventAggregator eventAggregator) : base(AgentServiceName, eventAggregator)
        {

        }
    }
}
