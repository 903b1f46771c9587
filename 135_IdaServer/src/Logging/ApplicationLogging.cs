/*
 * Holds one shared logger factory that callers assign; both helpers return null until
 * LoggerFactory is set, because of the null-conditional call.
 */
using Microsoft.Extensions.Logging;

namespace Ida.Server.Logging
{
    internal static class ApplicationLogging
    {
        public static ILoggerFactory LoggerFactory { get; set; }

        public static ILogger CreateLogger<T>() => LoggerFactory?.CreateLogger<T>();

        public static ILogger CreateLogger(string categoryName) => LoggerFactory?.CreateLogger(categoryName);
    }
}
