/*
 * Registers the external incident services in a Unity container as container-wide singletons. The
 * authorization servers provider, workbench provider and distributed cache are built by factories
 * instead, because each needs the ticket database connection string. That string is read from the
 * resolved configuration manager only when the object is first resolved. All three factories share
 * GetConnectionString, so they all point at the same database.
 */
using Microsoft.Extensions.Caching.Distributed;
using Microsoft.Extensions.Caching.SqlServer;
using Microsoft.Extensions.Options;
using Dratavo.DorriRo.ExternalIncident.Implementation.Providers;
using Dratavo.DorriRo.ExternalIncident.Implementation.ServiceNow;
using Dratavo.DorriRo.Framework.Core.Configuration;
using Dratavo.DorriRo.Framework.Core.Cryptography;
using Unity;
using Unity.Lifetime;

namespace Dratavo.DorriRo.ExternalIncident.Implementation;

/// <summary>
/// Provides a mechanism to inject external incident implementations into the container.
/// </summary>
public static class DependencyInjection
{
    /// <summary>
    /// Register external incident implementations.
    /// </summary>
    public static void AddExternalIncident(this IUnityContainer container)
    {
        container.RegisterSingleton<IServiceNowService, ServiceNowService>();
        container.RegisterSingleton<IServiceNowClient, ServiceNowClient>();
        container.RegisterSingleton<IExternalIncidentConfigurationService, ExternalIncidentConfigurationService>();
        container.RegisterSingleton<IWorkbenchIntegration, ServiceNowWorkbenchIntegration>();
        container.RegisterSingleton<IWorkbenchIntegration, Jira.JiraWorkbenchIntegration>();
        container.RegisterSingleton<IWorkbenchIntegrationFactory, WorkbenchIntegrationFactory>();
        container.RegisterSingleton<IWorkbenchService, WorkbenchService>();
        container.RegisterSingleton<IPublicWorkbenchService, PublicWorkbenchService>();
        container.RegisterSingleton<IWorkbenchHelpers, WorkbenchHelpers>();

        // ContainerControlledLifetimeManager runs the factory once on first resolution and then
        // reuses the instance, so the connection string is read only at that moment. The
        // encryption manager is resolved from the captured outer container, while the connection
        // string comes from the factory's container argument.
        container.RegisterFactory<IAuthorizationServersProvider>(
            unityContainer => new AuthorizationServersProvider(
                GetConnectionString(unityContainer),
                container.Resolve<IEncryptionManager>()
            ),
            new ContainerControlledLifetimeManager()
        );

        container.RegisterFactory<IWorkbenchProvider>(
            unityContainer => new WorkbenchProvider(
                GetConnectionString(unityContainer)
            ),
            new ContainerControlledLifetimeManager()
        );

        // Backs IDistributedCache with the dbo.im_GlobalCache table in the ticket database. The
        // GetClassAsync and SetClassAsync helpers store their JSON entries through whatever cache
        // this factory produces.
        container.RegisterFactory<IDistributedCache>(
            unityContainer => new SqlServerCache(
                Options.Create(
                    new SqlServerCacheOptions
                    {
                        ConnectionString = GetConnectionString(unityContainer),
                        SchemaName = "dbo",
                        TableName = "im_GlobalCache"
                    })
            ), new ContainerControlledLifetimeManager()
       );
    }

    /// <summary>
    /// IConfigurationManager must be registered by the time any factory above first runs. The order
    /// of registration does not matter, only that it exists at resolution time.
    /// </summary>
    private static string GetConnectionString(IUnityContainer unityContainer)
    {
        var configurationManager = unityContainer.Resolve<IConfigurationManager>();
        return configurationManager.ConnectionStrings["TicketDatabaseConnection"].ConnectionString;
    }
}
