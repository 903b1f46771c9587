using System.Configuration;
using System.Text;
using System.Text.Json;
using log4net;

namespace Dratavo.DorriRo.Utility.Admin.Framework.Helpers;

/// <summary>
/// The "-connStrings" commands on this utility's own config file. Each returns the process exit
/// code: 0 on success, -1 on failure.
/// </summary>
public static class ConnectionStringsHelper
{
    private const string SectionName = "connectionStrings";
    private const string ProtectionProvider = "DataProtectionConfigurationProvider";

    /// <summary>Writes each connection string as "name=value" to the console.</summary>
    public static int PrintConnectionStrings(ILog log)
    {
        var config = OpenConfig();
        foreach (ConnectionStringSettings settings in config.ConnectionStrings.ConnectionStrings)
        {
            Console.WriteLine("{0}={1}", settings.Name, settings.ConnectionString);
        }

        log.Info("Connection strings printed");
        return 0;
    }

    /// <summary>Encrypts the connectionStrings section (Windows data protection).</summary>
    public static int EncryptConnectionStrings(ILog log)
    {
        var config = OpenConfig();
        var section = config.GetSection(SectionName);
        if (!section.SectionInformation.IsProtected)
        {
            section.SectionInformation.ProtectSection(ProtectionProvider);
            section.SectionInformation.ForceSave = true;
            config.Save(ConfigurationSaveMode.Modified);
        }

        log.Info("Connection strings encrypted");
        return 0;
    }

    public static int DecryptConnectionStrings(ILog log)
    {
        var config = OpenConfig();
        var section = config.GetSection(SectionName);
        if (section.SectionInformation.IsProtected)
        {
            section.SectionInformation.UnprotectSection();
            section.SectionInformation.ForceSave = true;
            config.Save(ConfigurationSaveMode.Modified);
        }

        log.Info("Connection strings decrypted");
        return 0;
    }

    /// <summary>
    /// Sets connection strings from a base64-encoded JSON object of name to connection string;
    /// names not yet in the file are added, the others replaced.
    /// </summary>
    public static int SetConnectionStrings(ILog log, string encodedConnectionStrings)
    {
        Dictionary<string, string> connectionStrings;
        try
        {
            var json = Encoding.UTF8.GetString(Convert.FromBase64String(encodedConnectionStrings));
            connectionStrings = JsonSerializer.Deserialize<Dictionary<string, string>>(json);
        }
        catch (Exception e) when (e is FormatException || e is JsonException)
        {
            log.Error("Connection strings must be a base64-encoded JSON object of name to connection string", e);
            return -1;
        }

        if (connectionStrings == null || connectionStrings.Count == 0)
        {
            log.Error("No connection strings given");
            return -1;
        }

        var config = OpenConfig();
        var settings = config.ConnectionStrings.ConnectionStrings;
        foreach (var (name, connectionString) in connectionStrings)
        {
            if (settings[name] == null)
            {
                settings.Add(new ConnectionStringSettings(name, connectionString));
            }
            else
            {
                settings[name].ConnectionString = connectionString;
            }
        }

        config.Save(ConfigurationSaveMode.Modified);
        log.InfoFormat("{0} connection string(s) set", connectionStrings.Count);
        return 0;
    }

    private static System.Configuration.Configuration OpenConfig()
    {
        return ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
    }
}
