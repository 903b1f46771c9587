using System.Configuration;
using System.Data;
using System.Globalization;
using System.Text.Json.Nodes;
using Microsoft.Data.SqlClient;
using Dratavo.DorriRo.Framework.CommConnections.Common.Tracer;

namespace Dratavo.DorriRo.Utility.Admin.Framework.DataProvider;

/// <summary>
/// The agents' comm tracer settings in the database the DorriRo host reads them from
/// (InsightCookDatabaseConnection): one JSON value, read with CommTracerSettingsProvider and written
/// in the same shape.
/// </summary>
public static class DorriroAgentCommTracerConfigDataProvider
{
    private const string ConnectionStringName = "InsightCookDatabaseConnection";

    /// <summary>An empty passcode keeps the stored one.</summary>
    public static void SetCommTracerConfig(DateTime validFrom, DateTime validTo, string passcode, bool landanixSelected, bool xdsSelected)
    {
        if (string.IsNullOrEmpty(passcode))
        {
            var stored = new CommTracerSettingsProvider(ConnectionString);
            stored.Reload();
            passcode = stored.Current.Passcode;
        }

        var config = new JsonObject
        {
            ["valid_from"] = validFrom.ToUniversalTime().ToString("o", CultureInfo.InvariantCulture),
            ["valid_to"] = validTo.ToUniversalTime().ToString("o", CultureInfo.InvariantCulture),
            ["passcode"] = passcode,
            ["landanix_enabled"] = landanixSelected,
            ["xds_enabled"] = xdsSelected
        };

        using var connection = new SqlConnection(ConnectionString);
        using var command = new SqlCommand("landanix_SetCommTracerConfig", connection) { CommandType = CommandType.StoredProcedure };
        command.Parameters.Add("@config", SqlDbType.NVarChar, -1).Value = config.ToJsonString();
        connection.Open();
        command.ExecuteNonQuery();
    }

    public static DorriroCommTracerSettings GetCommTracerConfig()
    {
        var provider = new CommTracerSettingsProvider(ConnectionString);
        provider.Reload();
        return provider.Current;
    }

    private static string ConnectionString =>
        ConfigurationManager.ConnectionStrings[ConnectionStringName]?.ConnectionString
        ?? throw new ConfigurationErrorsException($"Connection string {ConnectionStringName} is missing.");
}
