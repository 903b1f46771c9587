using System.Configuration;
using log4net;
using Dratavo.DorriRo.Utility.Admin.Framework.Services;

namespace Dratavo.DorriRo.Utility.Admin.Framework.Config;

/// <summary>
/// appSettings of a Windows service's own config file, found from the service's executable.
/// </summary>
public abstract class ServiceExeConfigModel
{
    protected ServiceExeConfigModel(ILog log, IServiceMonitor serviceMonitor)
    {
        Log = log;
        ServiceMonitor = serviceMonitor;
    }

    protected ILog Log { get; }

    protected IServiceMonitor ServiceMonitor { get; }

    public bool IsServiceInstalled => ServiceMonitor?.IsInstalled == true;

    /// <summary>Null when the service is not installed.</summary>
    protected System.Configuration.Configuration OpenServiceConfig()
    {
        var exePath = ServiceMonitor?.ServiceExePath;
        if (string.IsNullOrEmpty(exePath))
        {
            return null;
        }

        var fileMap = new ExeConfigurationFileMap { ExeConfigFilename = ConfigFileFinder.GetConfigPath(exePath) };
        return ConfigurationManager.OpenMappedExeConfiguration(fileMap, ConfigurationUserLevel.None);
    }

    protected static int ReadInt(System.Configuration.Configuration config, string key)
    {
        return int.TryParse(config?.AppSettings.Settings[key]?.Value, out var value) ? value : 0;
    }

    protected static void Write(System.Configuration.Configuration config, string key, string value)
    {
        var settings = config.AppSettings.Settings;
        if (settings[key] == null)
        {
            settings.Add(key, value);
        }
        else
        {
            settings[key].Value = value;
        }
    }
}
