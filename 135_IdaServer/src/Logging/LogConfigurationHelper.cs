using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

namespace Ida.Server.Logging;

/// <summary>
/// Extensions for registrations and configurations
/// </summary>
internal static class LogConfigurationHelper {
    private const string IgnoreNamespacesCategoryNode = "CustomLoggingProvider:IgnoreNamespaces";
    private const string LogLevelCategoryNode = "Logging:LogLevel";

    /// <summary>
    /// .Net Core Logging API compatible: https://learn.microsoft.com/en-us/dotnet/core/extensions/logging
    /// But instead of auto generated name categories we implement much consistent approach
    /// </summary>
    /// <param name="configuration">Configuration</param>
    /// <param name="categoryName">The name of the category to convert to LogLevel</param>
    /// <returns>Log level to use by this category</returns>
    public static LogLevel IdentifyLogLevel(this IConfiguration configuration, string categoryName) {
        // First check whether the full namespace - like "Ida.Server.Network" is ignored by the writer
        if (configuration.IsAnyIgnored(categoryName))
            return LogLevel.None;

        // At least ignore microsoft logger categories like "Microsoft.Extensions.Hosting.Internal.Application".
        var logLevelSection = configuration.GetSection(LogLevelCategoryNode);

        // dirty simplified way to map likes of Microsoft.Something from the settings file
        string key = logLevelSection.GetChildren().Where(section => categoryName.StartsWith(section.Key)).OrderByDescending(section => section.Key.Length).FirstOrDefault()?.Key ?? "Default";

        // Information is used when the chosen key has no value or "Default" is absent.
        return logLevelSection.GetValue(key, LogLevel.Information);
    }

    /// <summary>
    /// Prefix match is case-insensitive here, unlike the LogLevel lookup.
    /// </summary>
    private static bool IsAnyIgnored(this IConfiguration configuration, string categoryName) => configuration
      .GetSection(IgnoreNamespacesCategoryNode)
      .GetChildren()
      .FirstOrDefault(namespaceEntry => categoryName.StartsWith(namespaceEntry.Value, StringComparison.OrdinalIgnoreCase)) is not null;
}
