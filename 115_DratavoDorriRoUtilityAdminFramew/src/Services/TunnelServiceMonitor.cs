/*
 * Binds the service monitor to a tunnel service named by the TunnelServiceName app setting,
 * falling back to a fixed default name when that setting is absent.
 */
using System.Configuration;
using Prism.Events;

namespace Dratavo.DorriRo.Utility.Admin.Framework.Services;

public class TunnelServiceMonitor : ServiceMonitor, ITunnelServiceMonitor
{
    public TunnelServiceMonitor(IEventAggregator eventAggregator) : base(TunnelServiceName, eventAggregator)
    {
    }

    public static string TunnelServiceName => ConfigurationManager.AppSettings["TunnelServiceName"] ?? "DRATAVOTunnelService";
}
