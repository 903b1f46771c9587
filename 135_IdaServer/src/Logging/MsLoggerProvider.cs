using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

namespace Ida.Server.Logging;

/// <summary>
/// Log provider for .Net Core logging infrastructure.
/// </summary>
public sealed class MsLoggerProvider : ILoggerProvider {
    /// <summary>
    /// One scope provider is shared by every logger from this provider, so scopes pushed through
    /// any of them are seen by all.
    /// </summary>
    private readonly IExternalScopeProvider scopeProvider = new LoggerExternalScopeProvider();
    private readonly IConfiguration configuration;
    private readonly bool jsonFormat;

    public MsLoggerProvider(IConfiguration configuration) {
        this.configuration = configuration;
        // JSON output only when "Logging:writer" equals "json", ignoring case; a missing value
        // gives the plain or CSV format.
        jsonFormat = configuration.GetSection("Logging").GetSection("writer").Value?.Equals("json", StringComparison.OrdinalIgnoreCase) ?? false;
    }

    public void Dispose() { }

    public ILogger CreateLogger(string categoryName) {
        LogLevel level = configuration.IdentifyLogLevel(categoryName);

        // This API is different from provider configuration that sets lowest threshold for the log writes, one may switch off all writing if needed
        return (level == LogLevel.None) ? NullLogger.Instance : new MsLoggerAdapter(categoryName, scopeProvider, level, jsonFormat);
    }
}
