/*
 * Maps each integration type to its workbench integration class and resolves that class from the
 * Unity container, so each integration gets its dependencies from the container. Only ServiceNow
 * and Jira are mapped.
 */
using System;
using System.Collections.Generic;
using Unity;
using Dratavo.DorriRo.ExternalIncident.Model;
using Dratavo.DorriRo.ExternalIncident.Implementation.Jira;
using Dratavo.DorriRo.ExternalIncident.Implementation.ServiceNow;

namespace Dratavo.DorriRo.ExternalIncident.Implementation;

public class WorkbenchIntegrationFactory : IWorkbenchIntegrationFactory
{
    private readonly IUnityContainer container;

    private readonly IReadOnlyDictionary<IntegrationType, Type> integrationTypes;

    public WorkbenchIntegrationFactory(IUnityContainer container)
    {
        this.container = container;

        // The map is built once per factory, and adding an integration needs only an entry here.
        integrationTypes = new Dictionary<IntegrationType, Type>
        {
            { IntegrationType.ServiceNow, typeof(ServiceNowWorkbenchIntegration) },
            { IntegrationType.Jira, typeof(JiraWorkbenchIntegration) },
        };
    }

    public IWorkbenchIntegration Create(IntegrationType type)
    {
        if (!integrationTypes.TryGetValue(type, out var integrationType))
        {
            throw new InvalidOperationException($"No integration registered for {type}");
        }

        // The container builds a new instance or returns a registered one, depending on how that
        // type is registered.
        return (IWorkbenchIntegration)container.Resolve(integrationType);
    }
}
