using System.Text;

namespace Dratavo.DorriRo.Service.Insight.PcgGenerator.Server.Core;

/// <summary>
/// Utility class to generate the Windows chat agent installation script.
/// </summary>
internal static class WindowsChatScripts
{
    private const string _chatInstallFailure = @"Chat installation failed. Check Agent logs.";
    private const string _osVersionInfo = @"Chat agent requires Windows 10 version 1809 or later.";
    private const string _taskEngineVersionSplit = @"10.0.17763";

    /// <summary>
    /// Generates the installation script for the chat agent.
    /// </summary>
    /// <param name="installFilePath">The installer path.</param>
    /// <returns>The formatted installation script.</returns>
    public static string GetChatInstallScript(string installFilePath)
    {
        var builder = new StringBuilder();
        builder.AppendLine(@"set output=0");
        builder.AppendLine($@"set isVersionNotGood=STDOUT://powershell -command [System.Environment]::OSVersion.Version -lt [System.Version]'{_taskEngineVersionSplit}'");
        builder.AppendLine($@"if %isVersionNotGood% == True Log -w "" {_osVersionInfo}""");
        builder.AppendLine($@"if not %isVersionNotGood% == True set output=EXE://{installFilePath} /q /a /install");
        builder.AppendLine($@"if not %output% == 0  Log -e ""{_chatInstallFailure}""");
        return builder.ToString();
    }
}
