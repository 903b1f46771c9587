/*
 * Exposes admin settings read from the application config's appSettings section on every access.
 */
using System;
using System.Configuration;

namespace Dratavo.DorriRo.Utility.Admin.Framework.Config;

public static class AppSettings
{
    public const string Log4NetConfigFile = "config\\loggingAdmin.config";

    public static int HealthCheckTimeout
    {
        // A missing or non-integer value falls back to 30000.
        get { return Int32.TryParse(ConfigurationManager.AppSettings["HealthCheckTimeout"], out var res) ? res : 30000; }
    }

    /// <summary>
    /// Only the exact, case-sensitive string "true" enables this; any other value or no value gives
    /// false.
    /// </summary>
    public static bool CommTracer { get { return ConfigurationManager.AppSettings["CommTracer"] == "true"; } }
}
