/*
 * Configures the shared chat platform checker for Windows devices with one agent application name,
 * two accepted chat application names and a minimum version of 10.0. It identifies installed
 * applications by their display name.
 */
using Microsoft.Extensions.Logging;
using Dratavo.DorriRo.Framework.MobiControl.Client.Models;
using Dratavo.DorriRo.LiveSupport.Configuration.Abstractions.Interfaces;

namespace Dratavo.DorriRo.LiveSupport.Integration.Xds.Utils;

internal sealed class WindowsChatPlatformChecker : ChatPlatformChecker
{
    private const string AgentApplicationName = "DRATAVO DorriRo Agent";
    private const string NewDorriRoChatApplicationName = "DorriRo Chat";
    private const string OldDorriRoChatApplicationName = "DRATAVO DorriRo Chat";
    private const string MinVersion = "10.0";
    private static WindowsChatPlatformChecker instance;

    public WindowsChatPlatformChecker() : base(AgentApplicationName,
        new[] { NewDorriRoChatApplicationName, OldDorriRoChatApplicationName })
    {
    }

    protected override string GetApplicationId(McDeviceInstalledApplicationInfoContract program)
    {
        // A null application record gives a null identifier instead of throwing.
        return program?.Name;
    }

    protected override string GetMinAllowedVersion()
    {
        return MinVersion;
    }

    /// <summary>
    /// The instance is created on first access and the same one is returned afterwards.
    /// </summary>
    public static WindowsChatPlatformChecker Instance => instance ?? (instance = new WindowsChatPlatformChecker());
}
