/*
 * Gives the base ServiceMonitor the Windows service name from the SAServiceName app setting, or a
 * built-in default when the key is missing. The static name is also read directly by
 * DorriRoServiceTest.
 */
using System.Configuration;

using Prism.Events;

using Dratavo.DorriRo.Utility.Admin.Framework.Config;

namespace Dratavo.DorriRo.Utility.Admin.Framework.Services
{
    public class HelpDeskServiceMonitor : ServiceMonitor, IHelpDeskServiceMonitor
    {
        public static string HelpDeskServiceName
        {
            get
            {
                return ConfigurationManager.AppSettings["SAServiceName"] ?? "SOTIXSightService";
            }
        }

        public HelpDeskServiceMonitor(IEventAggregator eventAggregator) : base(HelpDeskServiceName, eventAggregator)
        {
        }
    }
}
