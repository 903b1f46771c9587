using System.Configuration;

namespace Dratavo.DorriRo.Utility.Admin.Framework.Utilities;

/// <summary>
/// A developer machine: the appSettings name the locally built service executables.
/// </summary>
public static class DevEnvironment
{
    public static string ServiceExePath => ConfigurationManager.AppSettings["DevServiceExePath"];

    public static string AgentServiceExePath => ConfigurationManager.AppSettings["DevAgentServiceExePath"];

    public static string ScPath => ConfigurationManager.AppSettings["DevScPath"] ?? Path.Combine(Environment.SystemDirectory, "sc.exe");

    /// <summary>True when the DorriRo service executable of a developer build exists.</summary>
    public static bool VerifyDevEnvironment()
    {
        return !string.IsNullOrEmpty(ServiceExePath) && File.Exists(ServiceExePath);
    }
}
