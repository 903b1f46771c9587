using Dratavo.DorriRo.ExternalIncident.Model;

namespace Dratavo.DorriRo.ExternalIncident.Implementation;

/// <summary>
/// Defines the interface for the workbench integration factory
/// </summary>
public interface IWorkbenchIntegrationFactory
{
    /// <summary>
    /// Creates an instance of IWorkbenchIntegration
    /// </summary>
    /// <param name="type">The integration type</param>
    IWorkbenchIntegration? Create(IntegrationType type);
}
