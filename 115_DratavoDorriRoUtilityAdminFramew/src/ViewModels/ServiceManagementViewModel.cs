using System.Collections.ObjectModel;
using System.Linq;
using Prism.Events;
using Dratavo.DorriRo.Utility.Admin.Framework.Data;
using Dratavo.DorriRo.Utility.Admin.Framework.Events;
using Dratavo.DorriRo.Utility.Admin.Framework.Properties;
using Dratavo.DorriRo.Utility.Admin.Framework.Services;

namespace Dratavo.DorriRo.Utility.Admin.Framework.ViewModels;

/// <summary>
/// Service management page: one ServiceViewModel per monitored service, refreshed whenever its
/// monitor publishes a state change.
/// </summary>
[ExportViewModel]
public class ServiceManagementViewModel : PageViewModel
{
    public ServiceManagementViewModel(
        IEventAggregator eventAggregator,
        IHelpDeskServiceMonitor helpDeskServiceMonitor,
        ITunnelServiceMonitor tunnelServiceMonitor,
        IAgentServiceMonitor agentServiceMonitor,
        ILocationServiceMonitor locationServiceMonitor)
        : base(eventAggregator)
    {
        Services = new ObservableCollection<ServiceViewModel>
        {
            new ServiceViewModel(helpDeskServiceMonitor, Resources.HelpDesk_Service_Display_Name),
            new ServiceViewModel(tunnelServiceMonitor, tunnelServiceMonitor.ServiceName),
            new ServiceViewModel(agentServiceMonitor, Resources.Agent_Service_Display_Name),
            new ServiceViewModel(locationServiceMonitor, Resources.Location_Service_Tab_Name)
        };

        eventAggregator.GetEvent<ServiceStateChangedEvent>().Subscribe(OnServiceStateChanged);
    }

    public ObservableCollection<ServiceViewModel> Services { get; }

    private void OnServiceStateChanged(ServiceStatusEvent evt)
    {
        foreach (var service in Services.Where(s => s.ServiceMonitor.ServiceName == evt.ServiceName))
        {
            service.Refresh();
        }
    }
}
