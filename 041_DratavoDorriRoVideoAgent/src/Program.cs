/*
 * Entry point for the agent running as a Windows service. Main configures log4net, moves any
 * legacy INI connection settings into the registry, and builds a generic host whose configuration
 * layers a JSON file, the pdb.ini found on disk and registry connection settings. It then checks
 * two connection values and runs until the host stops. Logging is set up first so later steps are
 * recorded. Migration runs before the host is built so the registry source sees the copied values.
 * Validation runs before RunAsync so bad settings end the process before any hosted service
 * starts.
 */
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Log4Net.AspNetCore;
using log4net;
using log4net.Core;
using log4net.Repository.Hierarchy;
using Microsoft.Win32;
using Dratavo.DorriRo.VideoAgent.Configuration.Registry;
using Dratavo.DorriRo.VideoAgent.Hosting;

namespace Dratavo.DorriRo.VideoAgent;

[ExcludeFromCodeCoverage]
public static class Program
{
    /// <summary>
    /// Created when the type initialises, before Main runs, so it already exists when
    /// WriteStartupLogs raises every current logger to Level.All.
    /// </summary>
    private static readonly ILog Log = LogManager.GetLogger(typeof(Program));

    private const string XvaConfigIni = @"C:\ProgramData\DRATAVO\DorriRo\XVA\config.ini";
    /// <summary>
    /// Starts with a backslash, which Path.Join keeps as is. Joining it to a Program Files folder
    /// gives that folder followed by this relative path, with no separator added or dropped.
    /// </summary>
    private const string MobiControlPdbConfigIniRelativePath = @"\DRATAVO\MobiControl\pdb.ini";
    private const string AppConfigJson = "appconfig.json";
    private const string Log4NetConfigXml = @"Config\logging.config";

    private const string AgentSubKey = @"SOFTWARE\DRATAVO\MobiControl";

    public static async Task Main(string[] args)
    {
        // Any exception here, including the validation errors below and a missing pdb.ini, is
        // logged and sets a failure exit code, so the process exits reporting the failure.
        try
        {
            var currentDomain = AppDomain.CurrentDomain;
            // Attached first so that unhandled exceptions on any thread, and the process exit
            // itself, are logged for the rest of the run.
            currentDomain.UnhandledException += UnhandledException;
            currentDomain.ProcessExit += ProcessExit;
            WriteStartupLogs(currentDomain);

            MigrateConfigIniToRegistry();
            StartupBanner.Write(Log);

            // CreateHostBuilder looks up pdb.ini immediately and throws FileNotFoundException when
            // the file is absent, which lands in the catch below.
            IHostBuilder hostBuilder = CreateHostBuilder(args);
            var host = hostBuilder.Build();
            var configuration = host.Services.GetRequiredService<IConfiguration>();

            ValidateConfigValues(configuration);

            await host.RunAsync();
        }
        catch (Exception ex)
        {
            Log.Error("Exception while running host", ex);
            // The exception is not rethrown; the non-zero exit code is what tells whoever started
            // the process that the run failed.
            Environment.ExitCode = 1;
        }
    }

    /// <summary>
    /// Reads the merged configuration, so a registry value overrides a JSON or pdb.ini value with
    /// the same key.
    /// </summary>
    private static void ValidateConfigValues(IConfiguration configuration)
    {
        var componentId = configuration["Connection:ComponentId"];
        // An absent or blank ComponentId is accepted; only a value that is present but not a GUID,
        // such as "abc", is rejected.
        if (!string.IsNullOrWhiteSpace(componentId) && !Guid.TryParse(componentId, out _))
        {
            throw new System.Configuration.ConfigurationErrorsException("Component ID is present in the registry but is not a valid GUID: " + componentId);
        }

        var serverAddresses = configuration["Connection:ServerAddresses"];
        // Unlike ComponentId, ServerAddresses is mandatory: a missing or whitespace-only value
        // fails startup.
        if (string.IsNullOrWhiteSpace(serverAddresses))
        {
            throw new System.Configuration.ConfigurationErrorsException(@"Unable to retrieve server addresses from the registry (HKLM\SOFTWARE\WOW6432Node\DRATAVO\DorriRo\VideoAgent\Connection)");
        }
    }

    private static void WriteStartupLogs(AppDomain currentDomain)
    {
        var log4NetConfigFilePath = Path.Join(currentDomain.BaseDirectory, Log4NetConfigXml);
        var currentRepository = LogManager.GetRepository(Assembly.GetExecutingAssembly());
        var configurationFile = new FileInfo(log4NetConfigFilePath);
        // ConfigureAndWatch also reloads the logging configuration whenever the file changes while
        // the process runs.
        log4net.Config.XmlConfigurator.ConfigureAndWatch(currentRepository, configurationFile);

        // Only loggers that already exist at this point are raised to Level.All; loggers created
        // later take their level from the hierarchy set by the configuration file.
        foreach (log4net.Core.ILogger logger in currentRepository.GetCurrentLoggers())
        {
            if (logger is Logger logerImpl)
            {
                logerImpl.Level = Level.All;
            }
        }

        StartupBanner.Write(Log);
    }

    /// <summary>
    /// One-time migration of the legacy C:\ProgramData\DRATAVO\DorriRo\XVA\config.ini file into
    /// the registry, then deletes the INI file once every value has been copied. This makes
    /// the INI deprecated across upgrades without forcing a manual update.
    /// </summary>
    private static void MigrateConfigIniToRegistry()
    {
        try
        {
            Log.InfoFormat("Migrating connection settings from {0} to registry key {1}",
                XvaConfigIni, @"HKLM\SOFTWARE\WOW6432Node\DRATAVO\DorriRo\VideoAgent\Connection");
            // A missing file is the normal case after a successful migration, because the file is
            // deleted below.
            if (!File.Exists(XvaConfigIni))
            {
                Log.DebugFormat("Legacy config file {0} not found, skipping migration", XvaConfigIni);
                return;
            }

            // Read the INI with the same prefix scheme the app uses at runtime so existing
            // values land under the keys the rest of the service reads from.
            IConfigurationRoot iniConfig = new ConfigurationBuilder()
                .AddIniFile(XvaConfigIni, optional: true)
                .Build();

            // Created directly rather than resolved from the container, because the host has not
            // been built yet.
            var settingsStore = new ConnectionSettingsStore();

            MigrateValue(iniConfig, settingsStore, "ServerAddresses");
            MigrateValue(iniConfig, settingsStore, "ComponentId");
            MigrateValue(iniConfig, settingsStore, "Token");

            // Only retire the legacy file once every value has been copied into the registry.
            File.Delete(XvaConfigIni);
            Log.InfoFormat("Deleted legacy config file {0} after migration", XvaConfigIni);
        }
        catch (Exception ex)
        {
            // Any failure, including a SetValue that throws, skips the delete above. The INI file
            // then stays and the migration runs again on the next start. Startup continues either
            // way.
            Log.Error("Failed to migrate config.ini connection settings to the registry", ex);
        }
    }

    private static void MigrateValue(IConfiguration iniConfig, ConnectionSettingsStore settingsStore, string valueName)
    {
        Log.InfoFormat("Migrating {0} from config.ini to the registry", valueName);
        // The INI's [Connection] section is exposed as keys prefixed with "Connection:", so
        // ServerAddresses under that section is read as "Connection:ServerAddresses".
        var iniValue = iniConfig[$"Connection:{valueName}"];
        // A missing or whitespace-only value leaves any existing registry value untouched. The INI
        // file is still deleted afterwards if the other steps succeed.
        if (string.IsNullOrWhiteSpace(iniValue))
        {
            Log.DebugFormat("Registry value {0} not found in config.ini, skipping migration for it", valueName);
            return;
        }

        Log.DebugFormat("Found {0} in config.ini, migrating to registry", valueName);
        settingsStore.SetValue(valueName, iniValue);
        Log.InfoFormat("Successfully migrated {0} from config.ini to the registry", valueName);
    }

    private static void UnhandledException(object sender, UnhandledExceptionEventArgs args)
    {
        Log.ErrorFormat("XVA encountered an unhandled exception: IsTerminating: {0}, Exception: {1}",
                        args.IsTerminating, args.ExceptionObject as Exception);
    }

    private static void ProcessExit(object? sender, EventArgs e)
    {
        Log.Info("XVA process is exiting");
    }

    private static IHostBuilder CreateHostBuilder(string[] args)
    {
        string mobiControlPdbPath = GetMobiControlPdbIniPath();
        // Sources added later override earlier ones for the same key. Registry connection settings
        // therefore win over pdb.ini, which wins over the JSON file and the default builder's own
        // sources.
        return Host.CreateDefaultBuilder(args)
            .ConfigureAppConfiguration((_, configurationBuilder) =>
            {
                configurationBuilder.AddJsonFile(AppConfigJson)
                                    .AddIniFile(mobiControlPdbPath)
                                    .AddRegistryConnectionSettings(null);
            })
            .ConfigureLogging((_, loggingBuilder) =>
            {
                // With the default providers cleared, log4net is the only logging provider, so
                // ILogger output from the host and the services goes to the same appenders as the
                // static Log.
                loggingBuilder.ClearProviders();
                loggingBuilder.AddLog4Net(Log4NetConfigXml);
            })
            .UseWindowsService()
            .ConfigureServices((hostContext, services) =>
                               {
                                   services.Register(hostContext.Configuration);
                                   services.AddHostedService<VideoAgentBackgroundService>();
                               });
    }

    private static string GetMobiControlPdbIniPath()
    {
        var mobiControlPdbPath = GetMobiControlPdbIniPathFromRegistry();
        // An empty result means a missing key, a missing file or an error. In that case the
        // Program Files folders are searched, and that search throws if neither folder holds the
        // file.
        if (string.IsNullOrEmpty(mobiControlPdbPath))
        {
            mobiControlPdbPath = GetMobiControlPdbIniPathFromProgramFiles();
        }

        Log.InfoFormat("Found pdb.ini: {0}", mobiControlPdbPath);
        return mobiControlPdbPath;
    }

    private static string GetMobiControlPdbIniPathFromRegistry()
    {
        try
        {
            // The registry view matches the process bitness, so a 32-bit process reads the 32-bit
            // view and a 64-bit process reads the 64-bit view.
            using var baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, Environment.Is64BitProcess ? RegistryView.Registry64 : RegistryView.Registry32);
            using var agentKey = baseKey.OpenSubKey(AgentSubKey);

            var pdbDir = agentKey?.GetValue("PdbDir", string.Empty)?.ToString();
            var mobiControlPdbPath = Path.Join(pdbDir, "pdb.ini");
            if (string.IsNullOrEmpty(mobiControlPdbPath) || !File.Exists(mobiControlPdbPath))
            {
                Log.Debug("Couldn't find PdbDir using Registry");
                return string.Empty;
            }
            
            Log.DebugFormat("Found PdbDir using Registry: {0}", pdbDir);
            return mobiControlPdbPath;
        }
        catch (Exception ex)
        {
            // Logged only at debug level, because the caller always falls back to the Program
            // Files search.
            Log.Debug("Error reading PdbDir from Registry", ex);
            return string.Empty;
        }
    }

    private static string GetMobiControlPdbIniPathFromProgramFiles()
    {
        // The 32-bit Program Files folder is checked before the native one, and the first folder
        // that contains the file wins.
        var programFilesDirX86 = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);
        Log.DebugFormat("Looking for pdb.ini in {0}", programFilesDirX86);
        var mobiControlPdbPathX86 = Path.Join(programFilesDirX86, MobiControlPdbConfigIniRelativePath);
        if (File.Exists(mobiControlPdbPathX86))
        {
            Log.InfoFormat("Found pdb.ini file at {0}", mobiControlPdbPathX86);
            return mobiControlPdbPathX86;
        }

        Log.InfoFormat("MobiControl pdb.ini was not found at {0}", mobiControlPdbPathX86);

        var programFilesDir = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
        Log.DebugFormat("Looking for pdb.ini file in {0}", programFilesDir);
        var mobiControlPdbPath = Path.Join(programFilesDir, MobiControlPdbConfigIniRelativePath);
        if (File.Exists(mobiControlPdbPath))
        {
            Log.InfoFormat("Found pdb.ini file at {0}", mobiControlPdbPath);
            return mobiControlPdbPath;
        }

        Log.InfoFormat("MobiControl pdb.ini file was not found at {0}", mobiControlPdbPath);
        // This exception reaches Main through CreateHostBuilder, and the process then exits with
        // code 1.
        throw new FileNotFoundException("Could not find MobiControl pdb.ini");
    }
}
