#pragma warning disable IDE0058
using Dratavo.DorriRo.ModelContextProtocol.Implementation.Tools.Workbench;
using Unity;

namespace Dratavo.DorriRo.ModelContextProtocol.Implementation;

public static class DependencyInjection
{
    /// <summary>
    /// Adds the Model Context Protocol (MCP) registrations to the Unity container.
    /// </summary>
    /// <param name="container">The Unity container.</param>
    public static void AddModelContextProtocol(this IUnityContainer container)
    {
        // Named registrations let all nine tools share the IMcpTool interface without replacing
        // one another, while a repeated name would keep only the last one. Each instance lives as
        // long as the container, so a tool must not keep per-call state in fields.
        container.RegisterSingleton<IMcpTool, GetWorkbenchLaunchTool>(nameof(GetWorkbenchLaunchTool));

        container.RegisterSingleton<IMcpTool, GetWorkbenchTool>(nameof(GetWorkbenchTool));
        container.RegisterSingleton<IMcpTool, GetActivitiesTool>(nameof(GetActivitiesTool));
        container.RegisterSingleton<IMcpTool, UpsertActivitiesTools>(nameof(UpsertActivitiesTools));
        container.RegisterSingleton<IMcpTool, DeleteActivitiesTool>(nameof(DeleteActivitiesTool));
        container.RegisterSingleton<IMcpTool, GetAssociatedDevicesTool>(nameof(GetAssociatedDevicesTool));
        container.RegisterSingleton<IMcpTool, AssociateDevicesTool>(nameof(AssociateDevicesTool));
        container.RegisterSingleton<IMcpTool, DisassociateDevicesTool>(nameof(DisassociateDevicesTool));
        container.RegisterSingleton<IMcpTool, ExportTool>(nameof(ExportTool));
    }
}
