using System.Diagnostics;
using System.Reflection;

namespace Infrastructure.Windows.Helpers;

public static class AgentHelper
{
    public static int GetDorriRoVersionCode()
    {
        var listDots = GetDorriRoFileVersion().Split(".").Select(it => Convert.ToInt32(it)).ToList();

        var majorVersion = listDots[0] % 100; // Remove hundreds and higher digits
        var minorVersion = listDots[1];
        var buildVersion = listDots[2];
        var revision = listDots[3];

        // Example: version 2024.3.1.7 keeps major 24 and gives 240000000 + 3000000 + 100000 + 7 =
        // 243100007.
        return majorVersion * 10000000 + minorVersion * 1000000 +
               buildVersion * 100000 + revision;
    }

    private static string GetDorriRoFileVersion() =>
        FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion ?? "0.0.0.0";
}
