/*
 * Passes the Windows service name from the LocationServiceName app setting, or a built-in default
 * when it is unset, to the base ServiceMonitor. LocationServiceTest also reads this static name.
 */
using System.Configuration;

using Prism.Events;

namespace Dratavo.DorriRo.Utility.Admin.Framework.Services
{
    public class LocationServiceMonitor : ServiceMonitor, ILocationServiceMonitor
    {
        public static string LocationServiceName
        {
            get
            {
                return ConfigurationManager.AppSettings["LocationServiceName"] ?? "SOTIXSightLocationService";
            }
        }

        public LocationServiceMonitor(IEventAggregator eventAggregator) : base(LocationServiceName, eventAggregator)
        {
        }
    }
}
