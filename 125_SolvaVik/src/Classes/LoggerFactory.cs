/*
 * Converts log levels into log4net levels and applies them at runtime. HandleLogLevelChange maps
 * the app's LogEventLevel onto a Microsoft.Extensions.Logging level and passes it to SetLogLevel.
 * SetLogLevel maps that onto a log4net Level and writes it to every repository. For example, Fatal
 * becomes Critical, which becomes Level.Fatal.
 */
using System;
using log4net;
using log4net.Core;
using log4net.Repository;
using log4net.Repository.Hierarchy;
using Microsoft.Extensions.Logging;
using SolvaVik.Enums;
using LogLevel = Microsoft.Extensions.Logging.LogLevel;

namespace SolvaVik.Classes;

public static class LoggerFactory
{
    public static void SetLogLevel(LogLevel logLevel)
    {
        // Convert ILogger level to log4net level
        Level? log4netLevel;
#pragma warning disable CA1866
        switch (logLevel)
        {
            case LogLevel.Trace:
                log4netLevel = Level.Trace;
                break;
            case LogLevel.Debug:
                log4netLevel = Level.Debug;
                break;
            case LogLevel.Information:
                log4netLevel = Level.Info;
                break;
            case LogLevel.Warning:
                log4netLevel = Level.Warn;
                break;
            case LogLevel.Error:
                log4netLevel = Level.Error;
                break;
            case LogLevel.Critical:
                log4netLevel = Level.Fatal;
                break;
            // None, and any unnamed value, turns logging off.
            default:
                // For None/Off, set to OFF to disable logging
                log4netLevel = Level.Off;
                break;
        }
#pragma warning restore CA1866

        // Update all repositories
        foreach (var repository in LogManager.GetAllRepositories())
        {
            // This direct cast requires every repository to be a log4net Hierarchy; any other type
            // throws InvalidCastException.
            var hierarchy = (Hierarchy)repository;

            // Update root logger
            hierarchy.Root.Level = log4netLevel;
            // Threshold filters the whole repository, so it is set too. Otherwise a stricter
            // threshold from configuration would still drop events the new level allows.
            hierarchy.Threshold = log4netLevel;

            // Update all existing loggers
            foreach (Logger logger in hierarchy.GetCurrentLoggers())
            {
                // A logger's own level overrides the root level, so loggers that already exist are
                // reset one by one. Loggers created later inherit the root level.
                logger.Level = log4netLevel;
            }

            // Tells listeners on the hierarchy that its configuration changed.
            hierarchy.RaiseConfigurationChanged(EventArgs.Empty);
        }
    }

    public static void HandleLogLevelChange(LogEventLevel logEventLevel)
    {
        // Map LogLevel to Extensions.Logging.LogLevel
        LogLevel extensionLogLevel;
        switch (logEventLevel)
        {
            case LogEventLevel.Verbose:
                extensionLogLevel = LogLevel.Trace;
                break;
            case LogEventLevel.Debug:
                extensionLogLevel = LogLevel.Debug;
                break;
            case LogEventLevel.Information:
                extensionLogLevel = LogLevel.Information;
                break;
            case LogEventLevel.Warning:
                extensionLogLevel = LogLevel.Warning;
                break;
            case LogEventLevel.Error:
                extensionLogLevel = LogLevel.Error;
                break;
            case LogEventLevel.Fatal:
                extensionLogLevel = LogLevel.Critical;
                break;
            // Unknown values map to None, which SetLogLevel turns into log4net Off.
            default:
                extensionLogLevel = LogLevel.None;
                break;
        }

        SetLogLevel(extensionLogLevel);
    }
}
