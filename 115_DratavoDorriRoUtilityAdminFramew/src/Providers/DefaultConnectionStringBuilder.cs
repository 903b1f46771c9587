using System.Configuration;
using Microsoft.Data.SqlClient;
using Dratavo.DorriRo.Utility.Admin.Framework.Models;

namespace Dratavo.DorriRo.Utility.Admin.Framework.Providers;

/// <summary>
/// Builds a DorriRo connection string from the database settings: in single-database mode every
/// connection uses the database named by the prefix, otherwise prefix + the connection's own
/// database name.
/// </summary>
public class DefaultConnectionStringBuilder
{
    public static IReadOnlyDictionary<string, string> ConnectionStringNameToDatabaseMap { get; } = new Dictionary<string, string>
    {
        { "SystemDatabaseConnection", "System" },
        { "AccountDatabaseConnection", "Account" },
        { "TicketDatabaseConnection", "Ticket" },
        { "DeviceDatabaseConnection", "Device" },
        { "UserInfoDatabaseConnection", "Reporter" },
    };

    public static IReadOnlyDictionary<string, string> AnalyticsConnectionStringNameToDatabaseMap { get; } = new Dictionary<string, string>
    {
        { "InsightDwDatabaseConnection", "DataWarehouse" },
        { "InsightCookDatabaseConnection", "Cook" },
        { "InsightLvDatabaseConnection", "LiveView" },
    };

    public static IReadOnlyDictionary<string, string> LocationServiceConnectionStringNameToDatabaseMap { get; } = new Dictionary<string, string>
    {
        { "LocationService", "LocationService" },
        { "InsightCookDatabaseConnection", "Cook" },
    };

    private readonly string _databaseName;

    public DefaultConnectionStringBuilder(string databaseName)
    {
        _databaseName = databaseName;
    }

    /// <summary>
    /// The database's name under these settings; ArgumentException when that is no valid SQL
    /// Server database name (empty or longer than 128 characters).
    /// </summary>
    public string BuildDatabaseName(DatabaseSettingsModel settings)
    {
        var name = settings.UseSingleDatabase ? settings.Prefix : (settings.Prefix ?? string.Empty) + _databaseName;
        if (string.IsNullOrWhiteSpace(name) || name.Length > 128)
        {
            throw new ArgumentException("Invalid database name: '" + name + "'", nameof(settings));
        }

        return name;
    }

    /// <summary>ArgumentException when the server name or the database name is missing.</summary>
    public string BuildConnectionString(DatabaseSettingsModel settings)
    {
        if (string.IsNullOrWhiteSpace(settings.ServerName))
        {
            throw new ArgumentException("The database server name is missing.", nameof(settings));
        }

        var builder = new SqlConnectionStringBuilder
        {
            DataSource = settings.ServerName,
            InitialCatalog = BuildDatabaseName(settings),
            IntegratedSecurity = settings.UseWindowsAuthentication,
            TrustServerCertificate = true
        };
        if (!settings.UseWindowsAuthentication)
        {
            builder.UserID = settings.Username ?? string.Empty;
            builder.Password = settings.Password ?? string.Empty;
        }

        return builder.ConnectionString;
    }

    /// <summary>True when the connection string points where these settings would.</summary>
    public bool AreEquivalent(string connectionString, DatabaseSettingsModel settings)
    {
        if (settings == null)
        {
            return true;
        }

        var actual = new SqlConnectionStringBuilder(connectionString);
        var expected = new SqlConnectionStringBuilder(BuildConnectionString(settings));
        return string.Equals(actual.DataSource, expected.DataSource, StringComparison.OrdinalIgnoreCase) &&
               string.Equals(actual.InitialCatalog, expected.InitialCatalog, StringComparison.OrdinalIgnoreCase) &&
               actual.IntegratedSecurity == expected.IntegratedSecurity &&
               (actual.IntegratedSecurity || string.Equals(actual.UserID, expected.UserID, StringComparison.Ordinal));
    }

    /// <summary>True when the connections of both databases name the same database.</summary>
    public static bool IsSingleDatabase(ConnectionStringSettingsCollection connectionStrings, string firstDatabase, string secondDatabase)
    {
        var first = FindByDatabase(connectionStrings, ConnectionStringNameToDatabaseMap, firstDatabase);
        var second = FindByDatabase(connectionStrings, ConnectionStringNameToDatabaseMap, secondDatabase);
        return first != null && second != null &&
               string.Equals(new SqlConnectionStringBuilder(first.ConnectionString).InitialCatalog,
                   new SqlConnectionStringBuilder(second.ConnectionString).InitialCatalog, StringComparison.OrdinalIgnoreCase);
    }

    public static bool TryReadConfigDatabaseSettings(ConnectionStringSettingsCollection connectionStrings, IReadOnlyDictionary<string, string> map,
        string databaseName, bool singleDatabase, out DatabaseSettingsModel settings)
    {
        settings = null;
        try
        {
            settings = ReadConfigDatabaseSettings(connectionStrings, map, databaseName, singleDatabase);
        }
        catch (Exception e) when (e is ArgumentException || e is InvalidOperationException || e is FormatException)
        {
        }

        return settings != null;
    }

    /// <summary>
    /// Reads the settings back from the connection string of the named database; the prefix is
    /// the database name without that name (or the whole name in single-database mode).
    /// </summary>
    public static DatabaseSettingsModel ReadConfigDatabaseSettings(ConnectionStringSettingsCollection connectionStrings, IReadOnlyDictionary<string, string> map,
        string databaseName, bool singleDatabase)
    {
        var connectionString = FindByDatabase(connectionStrings, map, databaseName)
            ?? throw new InvalidOperationException("No connection string for database " + databaseName);
        var builder = new SqlConnectionStringBuilder(connectionString.ConnectionString);
        var catalog = builder.InitialCatalog ?? string.Empty;
        var prefix = singleDatabase || !catalog.EndsWith(databaseName, StringComparison.OrdinalIgnoreCase)
            ? catalog
            : catalog[..^databaseName.Length];
        return new DatabaseSettingsModel
        {
            ServerName = builder.DataSource,
            UseWindowsAuthentication = builder.IntegratedSecurity,
            Username = builder.UserID,
            Password = builder.Password,
            UseSingleDatabase = singleDatabase,
            Prefix = prefix
        };
    }

    private static ConnectionStringSettings FindByDatabase(ConnectionStringSettingsCollection connectionStrings, IReadOnlyDictionary<string, string> map, string databaseName)
    {
        var name = map.FirstOrDefault(p => p.Value == databaseName).Key;
        return name == null ? null : connectionStrings[name];
    }
}
