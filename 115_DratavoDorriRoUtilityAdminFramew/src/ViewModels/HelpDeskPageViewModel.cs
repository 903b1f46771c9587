using Prism.Events;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Utility.Admin.Framework.Config;
using Dratavo.DorriRo.Utility.Admin.Framework.Data;
using Dratavo.DorriRo.Utility.Admin.Framework.Events;
using Dratavo.DorriRo.Utility.Admin.Framework.Services;

namespace Dratavo.DorriRo.Utility.Admin.Framework.ViewModels;

/// <summary>
/// Base of the pages that edit the services' configuration; hears when a requested service
/// start/stop/restart has finished.
/// </summary>
public abstract class HelpDeskPageViewModel : PageViewModel
{
    protected HelpDeskPageViewModel(
        IEventAggregator eventAggregator,
        IMutableHelpDeskConfig mutableConfig,
        IMutableTunnelConfig mutableTunnelConfig = null,
        IMutableAgentServiceConfig mutableAgentServiceConfig = null,
        IMutableLocationServiceConfig mutableLocationServiceConfig = null,
        IHelpDeskServiceMonitor helpDeskServiceMonitor = null,
        IAgentServiceMonitor agentServiceMonitor = null,
        ILocationServiceMonitor locationServiceMonitor = null,
        ITunnelServiceMonitor tunnelServiceMonitor = null)
        : base(eventAggregator)
    {
        MutableConfig = mutableConfig;
        MutableTunnelConfig = mutableTunnelConfig;
        MutableAgentServiceConfig = mutableAgentServiceConfig;
        MutableLocationServiceConfig = mutableLocationServiceConfig;
        HelpDeskServiceMonitor = helpDeskServiceMonitor;
        AgentServiceMonitor = agentServiceMonitor;
        TunnelServiceMonitor = tunnelServiceMonitor;
        LocationServiceMonitor = locationServiceMonitor;
        eventAggregator.GetEvent<ServiceStateChangeCompletedEvent>().Subscribe(OnServiceStateChangeCompleted);
    }

    protected IMutableHelpDeskConfig MutableConfig { get; }
    protected IMutableTunnelConfig MutableTunnelConfig { get; }
    protected IMutableAgentServiceConfig MutableAgentServiceConfig { get; }
    protected IMutableLocationServiceConfig MutableLocationServiceConfig { get; }
    protected IHelpDeskServiceMonitor HelpDeskServiceMonitor { get; }
    protected IAgentServiceMonitor AgentServiceMonitor { get; }
    protected ITunnelServiceMonitor TunnelServiceMonitor { get; }
    protected ILocationServiceMonitor LocationServiceMonitor { get; }

    public bool AgentServiceToggle => FeatureToggles.IsEnabled("AgentService");

    public bool LocationServiceToggle => FeatureToggles.IsEnabled("LocationService");

    protected virtual void OnServiceStateChangeCompleted(ServiceStatusEvent statusEvent)
    {
    }
}
