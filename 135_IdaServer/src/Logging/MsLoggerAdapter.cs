using Microsoft.Extensions.Logging;
using Ida.Server.Utils;
using static Dratavo.Comm.Log;
using LogLevel = Microsoft.Extensions.Logging.LogLevel;

namespace Ida.Server.Logging;

/// <summary>
/// Simple implementation of the .Net Core ILogger interface
/// </summary>
/// <param name="categoryName">ModuleName</param>
/// <param name="scopeProvider">Manages stack of scopes</param>
/// <param name="minimumLevel">Completely skip lower levels without a need to write at all</param>
/// <param name="jsonFormat">Log content formatting - legacy or new improved</param>
public sealed class MsLoggerAdapter(
    string categoryName,
    IExternalScopeProvider scopeProvider,
    LogLevel minimumLevel,
    bool jsonFormat) : ILogger {
    private readonly string categoryName = categoryName;
    private readonly LogLevel minimumLevel = minimumLevel;
    private readonly bool jsonFormat = jsonFormat;
    private readonly IExternalScopeProvider? scopeProvider = scopeProvider;

    public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception, Func<TState, Exception?, string> formatter) {
        if (!IsEnabled(logLevel))
            return;

        if (jsonFormat) {
            // The innermost LogInfo scope wins, because the loop keeps overwriting with later
            // scopes.
            LogInfo? logInfo = TryFindLogInfoInScope<LogInfo, string>();
            string jsonLogString = new InternalLogInfo {
                Date = DateTime.UtcNow,
                Cid = logInfo?.Cid,
                App = "ida",
                Ctx = categoryName,
                Type = logInfo?.Type,
                Level = logLevel,
                Tenant = logInfo?.Tenant,
                User = logInfo?.User,
                Msg = MessageText(state, exception, formatter), // yes, the message is mandatory since logger has no control over the context
                Data = exception != null ? new { Exception = exception, Data = logInfo?.Data } : logInfo?.Data
            }.ToJson();

            // Nothing is written when no file writer was configured.
            FileLogWriter.Instance?.WriteLogEntry(jsonLogString);
        }
        else {
            if (FileLogWriter.Instance != null) {
                // Performance is used only for levels that no case matches, such as None.
                LogType logType = LogType.Performance;

                switch (logLevel) {
                case LogLevel.Trace:
                case LogLevel.Debug:
                    logType = LogType.Debug;
                    break;
                case LogLevel.Information:
                    logType = LogType.Event;
                    break;
                case LogLevel.Warning:
                    logType = LogType.Unexpected;
                    break;
                case LogLevel.Error:
                case LogLevel.Critical:
                    logType = LogType.Error;
                    break;
                    // skipped - None
                }
                // Plain-text lines use local time, while JSON lines use UTC.
                FileLogWriter.Instance.WriteLogEntry(logType, MessageText(state, exception, formatter), DateTime.Now, categoryName);
            }
        }
    }

    private T? TryFindLogInfoInScope<T, TScopeObject>() where T : LogInfo {
        T? logInfo = null;
        scopeProvider?.ForEachScope((scope, s) => {
            if (scope is T store)
                logInfo = store;
        }, string.Empty);
        return logInfo;
    }

    /// <summary>
    /// The minimum comes from the per-category configuration lookup, so levels below it are dropped
    /// before any formatting.
    /// </summary>
    public bool IsEnabled(LogLevel logLevel) => logLevel >= minimumLevel;

    public IDisposable? BeginScope<TState>(TState state) => scopeProvider?.Push(state);

    /// <summary>
    /// Exceptions are appended to the message
    /// </summary>
    /// <param name="logEntry">Most descriptive entry of what happened</param>
    /// <param name="ex">More details on the problems - stack, inner, message - all useful</param>
    /// <param name="formatter">Callback to combine entry and exception</param>
    /// <returns>Full log entry</returns>
    private static string MessageText<TState>(TState logEntry, Exception? ex, Func<TState, Exception?, string> formatter) {
        // The exception text is appended after the formatted message, so the exception shows in
        // the output even if the formatter leaves it out.
        return ex != null ? $"{formatter(logEntry, ex)} {ex}" : formatter(logEntry, ex);
    }
}
