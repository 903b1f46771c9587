/*
 * Declares version reads, a migration-version write and a permission lookup for a database;
 * DatabaseCommonProvider stores these versions as database extended properties.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Dratavo.DorriRo.Framework.Configuration.Database.Interface
{
    public interface IDatabaseCommonProvider
    {
        string GetDatabaseVersion(string versionFieldName = null);

        Task<string> GetDatabaseVersionAsync();

        string GetMigrationVersion();

        void SetMigrationVersion(string version);

        IReadOnlyDictionary<string, bool> GetPermissions();
    }
}
