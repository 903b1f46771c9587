/*
 * Registers one container-owned DiagnosticsDatabase as the IDatabase implementation, built through
 * its string constructor from the given connection string, so resolved consumers receive commands
 * that log their duration.
 */
using Dratavo.Data.SqlClient;
using Dratavo.DorriRo.Service.Insight.TlaInfrastructure.SqlClient;
using Unity;
using Unity.Injection;
using Unity.Lifetime;

namespace Dratavo.DorriRo.Service.Insight.TlaInfrastructure
{
    public static class DependencyInjection
    {
        public static void ConfigureServices(this IUnityContainer container, string databaseConnectionString)
        {
            container.RegisterType<IDatabase, DiagnosticsDatabase>(new ContainerControlledLifetimeManager(),
                new InjectionConstructor(databaseConnectionString));
        }
    }
}
