/*
 * Translates between Serilog level names and localized display strings using one static table for
 * both directions, and falls back to the "Error" level when the input on either side is unknown.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Dratavo.DorriRo.Utility.Admin.Framework.Properties;

namespace Dratavo.DorriRo.Utility.Admin.Framework.Config
{
    public static class LocationConfig
    {
        // 6 is added to the dictionary to imitate Log4Net OFF, which should be at the top of the list
        private static readonly Dictionary<string, string> SeriLogLevels = new Dictionary<string, string>
        {
            { "6", Resources.LogLevel_OFF },
            { "Fatal", Resources.LogLevel_FATAL },
            { "Error", Resources.LogLevel_ERROR },
            { "Warning", Resources.LogLevel_WARNING },
            { "Information", Resources.LogLevel_INFO },
            { "Debug", Resources.LogLevel_DEBUG },
            { "Verbose", Resources.LogLevel_ALL }
        };

        /// <summary>
        /// Must remain a key of SeriLogLevels, because GetDisplayLogLevel indexes the table with it
        /// directly.
        /// </summary>
        private const string DefaultLogLevel = "Error";

        public static IEnumerable<string> GetDisplayLogLevels() => SeriLogLevels.Values;

        /// <summary>
        /// For example, "Trace" is not a key, so the display string for "Error" is returned, while
        /// a null argument makes TryGetValue throw.
        /// </summary>
        public static string GetDisplayLogLevel(string logLevel)
        {
            if (!SeriLogLevels.TryGetValue(logLevel, out var logLevelKey))
            {
                return SeriLogLevels[DefaultLogLevel];
            }

            return logLevelKey;
        }

        public static string GetSerilogLogLevel(string displayLogLevel)
        {
            var logLevel = SeriLogLevels.FirstOrDefault(l => l.Value == displayLogLevel);
            // When no entry has the given display text, FirstOrDefault yields the default pair and
            // "Error" is returned; passing the OFF text returns "6".
            return !logLevel.Equals(default(KeyValuePair<string, string>)) ? logLevel.Key : DefaultLogLevel;
        }
    }
}
