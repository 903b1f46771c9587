using Microsoft.Data.SqlClient;
using Dratavo.DorriRo.Framework.MobiControl.Model;

namespace Dratavo.DorriRo.Utility.Admin.Framework.DataProvider;

/// <summary>
/// DorriRo values kept in a MobiControl database.
/// </summary>
public static class MobiControlDorriroDataProvider
{
    public static string GetDbServer(string connectionString)
    {
        return new SqlConnectionStringBuilder(connectionString).DataSource;
    }

    /// <summary>
    /// Connection string of a MobiControl database; a connection without its own server uses the
    /// DorriRo database server.
    /// </summary>
    public static string BuildMcDbConnectionString(McConnectionsData mcConnection, string xsDbServer)
    {
        var builder = new SqlConnectionStringBuilder
        {
            DataSource = string.IsNullOrEmpty(mcConnection.DbServer) ? xsDbServer : mcConnection.DbServer,
            InitialCatalog = mcConnection.DbName,
            UserID = mcConnection.DbUser,
            Password = mcConnection.DbPwd,
            Encrypt = SqlConnectionEncryptOption.Mandatory,
            TrustServerCertificate = true
        };
        return builder.ConnectionString;
    }

    /// <summary>The MobiControl database's tables are not part of this code base.</summary>
    public static void SetApiClientRedirectUriPort(string connectionString, string clientId, int port)
    {
        throw new NotSupportedException("Updating the MobiControl API client redirect URI needs the MobiControl database schema.");
    }

    /// <summary>The MobiControl database's tables are not part of this code base.</summary>
    public static void SetHelpDeskUrlPort(string connectionString, int port)
    {
        throw new NotSupportedException("Updating the DorriRo URL in MobiControl needs the MobiControl database schema.");
    }
}
