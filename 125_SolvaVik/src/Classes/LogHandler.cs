/*
 * Forwards LogMessage records into a Microsoft.Extensions.Logging logger, picking the ILogger
 * method that matches each record's level.
 */
using Microsoft.Extensions.Logging;
using SolvaVik.Enums;
using SolvaVik.Interfaces;
using SolvaVik.Models;
using LogLevel = SolvaVik.Enums.LogLevel;

namespace SolvaVik.Classes;

public class LogHandler : ILogHandler
{
    private readonly ILogger Logger;

    public LogHandler(ILogger logger)
    {
        Logger = logger;
    }

    public void LogMessage(LogMessage? logMessage)
    {
        // Null records are dropped without logging anything.
        if (logMessage == null)
        {
            return;
        }
        switch (logMessage.Level)
        {
            case LogLevel.Trace:
                // The text goes in as an argument to the "{}" template, not as the template
                // itself, so braces inside a message are not read as placeholders.
                Logger.LogTrace("{}", logMessage.Message);
                break;
            case LogLevel.Debug:
                Logger.LogDebug("{}", logMessage.Message);
                break;
            case LogLevel.Info:
                Logger.LogInformation("{}", logMessage.Message);
                break;
            case LogLevel.Warn:
                Logger.LogWarning("{}", logMessage.Message);
                break;
            case LogLevel.Error:
                Logger.LogError("{}", logMessage.Message);
                break;
            // Any value outside the five named levels is logged as information.
            default:
                Logger.LogInformation("{}", logMessage.Message);
                break;
        }
    }
}
