/*
 * Gives DbUp the migration scripts it should run. These are embedded SQL resources under the
 * versioned Scripts namespace, plus code-based migrations taken from the service provider. Both
 * kinds are named "Migrations/" plus the path after the prefix, share the same RunGroupOrder, and
 * are merged and sorted by name so SQL files and code migrations interleave by version. SQL
 * resources are read through DbUp's managed connection command factory. Code-based scripts are
 * lazy, so ProvideScript runs only when DbUp needs the script body.
 */
using System.Data;
using DbUp.Engine;
using DbUp.Engine.Transactions;
using Microsoft.Extensions.DependencyInjection;

namespace Dratavo.DorriRo.LocationService.Database.Migration.Engine;

internal class MigrationScriptProvider(int runOrder, IServiceProvider serviceProvider) : IScriptProvider
{
    /// <summary>
    /// For a resource "&lt;namespace&gt;.Scripts.v1.Create.sql", CreateScript strips this prefix
    /// and the extension, giving the name "Migrations/1.Create".
    /// </summary>
    private readonly string _prefix = typeof(DeploymentEngine).Namespace + ".Scripts.v";

    /// <summary>
    /// Gets all scripts that should be executed.
    /// </summary>
    public virtual IEnumerable<SqlScript> GetScripts(IConnectionManager connectionManager)
    {
        return connectionManager.ExecuteCommandsWithManagedConnection(SearchForSqlScripts);
    }

    protected IOrderedEnumerable<SqlScript> SearchForSqlScripts(Func<IDbCommand> dbCommandFactory)
    {
        return GetType()
            .Assembly
            .GetManifestResourceNames()
            .Where(name => name.StartsWith(_prefix))
            .WithoutConditions()
            .Select(name => CreateScript(name, dbCommandFactory))
            .Union(SearchForCodeBasedScripts(dbCommandFactory))
            .OrderBy(script => script.Name);
    }

    protected SqlScript CreateScript(string resource, Func<IDbCommand> commandFactory)
    {
        var nameWithoutExtension = Path.GetFileNameWithoutExtension(resource.Substring(_prefix.Length));

        return new SqlScript(
            FormatName(nameWithoutExtension),
            ScriptReader.ReadConditionalResource(resource, commandFactory),
            new SqlScriptOptions
            {
                RunGroupOrder = runOrder,
            });
    }

    private IEnumerable<SqlScript> SearchForCodeBasedScripts(Func<IDbCommand> dbCommandFactory)
    {
        return serviceProvider.GetServices<ICodeBasedMigration>()
            .Select(codeBasedMigration => new LazySqlScript(
                FormatName(GetCodeBaseMigrationName(codeBasedMigration)),
                new SqlScriptOptions
                {
                    RunGroupOrder = runOrder,
                },
                () => codeBasedMigration.ProvideScript(dbCommandFactory)));
    }

    /// <summary>
    /// Uses the migration type's namespace after the prefix plus its Name, so code migrations sort
    /// beside SQL files of the same version.
    /// </summary>
    private string GetCodeBaseMigrationName(ICodeBasedMigration migration) => migration.GetType().Namespace!.Substring(_prefix.Length) + "." + migration.Name;

    private static string FormatName(string name) => $"Migrations/{name}";
}
