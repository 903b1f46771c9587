/*
 * A logger that drops everything: IsEnabled answers false, Log does nothing, and BeginScope hands
 * back one shared NullScope whose Dispose is empty.
 */
using Microsoft.Extensions.Logging;

namespace Ida.Server.Logging;

/// <summary>
/// Adapted from https://github.com/dotnet/extensions/blob/main/src/Logging/Logging/src/Internal/NullLogger.cs
/// </summary>
internal sealed class NullLogger : ILogger {
    /// <summary>
    /// Single shared instance; the private constructor keeps it the only one.
    /// </summary>
    public static readonly NullLogger Instance = new();

    private NullLogger() { }

    public IDisposable BeginScope<TState>(TState state) => NullScope.Instance;

    /// <summary>
    /// Reporting false lets callers that check IsEnabled skip building messages.
    /// </summary>
    public bool IsEnabled(Microsoft.Extensions.Logging.LogLevel logLevel) => false;

    public void Log<TState>(Microsoft.Extensions.Logging.LogLevel logLevel, EventId eventId, TState state, Exception? exception, Func<TState, Exception?, string> formatter) { }
}

/// <summary>
/// Adapted from https://github.com/dotnet/extensions/blob/main/src/Shared/src/DisposableScopes/NullScope.cs
/// </summary>
internal sealed class NullScope : IDisposable {
    /// <summary>A static instance to be used as a disposable.</summary>
    public static readonly NullScope Instance = new();

    public void Dispose() { }

    /// <summary>
    /// Private, so Instance is the only NullScope.
    /// </summary>
    private NullScope() { }
}
