using System.ServiceProcess;

namespace Dratavo.DorriRo.Utility.Admin.Framework.Services;

/// <summary>Watches one Windows service and starts, stops or restarts it on request.</summary>
public interface IServiceMonitor
{
    string ServiceName { get; }
    string ServiceExePath { get; }
    bool IsInstalled { get; }
    ServiceControllerStatus? Status { get; }
    bool CanStartService { get; }
    bool CanStopService { get; }
    bool CanRestartService { get; }
    void StartService(object token);
    void StopService(object token);
    void RestartService(object token);
    void Refresh();
}

public interface IHelpDeskServiceMonitor : IServiceMonitor { }

public interface IAgentServiceMonitor : IServiceMonitor { }

public interface ITunnelServiceMonitor : IServiceMonitor { }

public interface ILocationServiceMonitor : IServiceMonitor { }
